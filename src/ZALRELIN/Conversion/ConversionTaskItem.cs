using System;
using System.IO;
using System.Threading;
using Syromex.Multimedia.Converter;
using Syromex.Multimedia.Interfaces;
using ZALRELIN.Device;

namespace ZALRELIN.Conversion
{
    /// <summary>
    /// Converts one file with RemoteMediaConverter into the settings' OutputLocation, named after
    /// the title with the target's extension. The engine's stage reports become StateText and
    /// ProgressChanged; the task succeeds when the engine ends the job and the output file exists.
    /// </summary>
    public class ConversionTaskItem : AsyncTask, IMediaConvertProgress
    {
        /// <summary>
        /// The UI's text for a file that could not be copied; the caller shows StateText on failure.
        /// </summary>
        private const string FailedText = "INF_Transfer_Error_File";

        private string sourceFile;
        private string outputFileName;
        private IConvertSettings settings;
        private RemoteMediaConverter converter;
        private ManualResetEvent ended = new ManualResetEvent(false);
        private string stateText = MediaEncodingStep.Waiting.ToString();

        public ConversionTaskItem(string title, string sourceFile, object userState, IConvertSettings settings)
            : base(false, userState)
        {
            this.sourceFile = sourceFile;
            this.settings = settings;
            string name = String.IsNullOrEmpty(title) ? Path.GetFileNameWithoutExtension(sourceFile) : title;
            if (String.Equals(Path.GetExtension(name), Path.GetExtension(sourceFile), StringComparison.OrdinalIgnoreCase))
                name = Path.GetFileNameWithoutExtension(name);
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            this.outputFileName = Path.Combine(settings.OutputLocation, name + "." + settings.EncodeParams.FormatExt.TrimStart('.'));
        }

        public string OutputFileName
        {
            get { return this.outputFileName; }
        }

        public string StateText
        {
            get { return this.stateText; }
        }

        protected override bool Work()
        {
            bool succeeded = false;
            try
            {
                IEncodeParams p = settings.EncodeParams;
                converter = new RemoteMediaConverter();
                converter.OutputFile = outputFileName;
                converter.EncodeParams.FileFourCC = p.FileFourCC;
                IVideoEncodeParams video = converter.EncodeParams.VideoEncodeParams;
                video.FourCC = p.VideoEncoder;
                if (!p.KeepOriginalResolution)
                {
                    video.Width = p.VideoWidth;
                    video.Height = p.VideoHeight;
                }
                video.FrameRate = p.FrameRate;
                video.Bitrate = p.VideoBitrate;
                video.UseVBR = p.VideoVBR;
                video.ZoomMode = (VideoZoomMode)p.ResizeStyle;
                video.InterpolationMode = (VideoInterpolationMode)p.Interpolation;
                video.MpegFormat = (MPEGFormat)p.MPEGFormat;
                video.Norm = (TVNorm)p.TVNorm;
                IAudioEncodeParams audio = converter.EncodeParams.AudioEncodeParams;
                audio.FourCC = p.AudioEncoder;
                audio.Bitrate = p.AudioBitrate;
                audio.SampleRate = p.SampleRate;
                audio.Channels = p.Channel;
                audio.UseVBR = p.AudioVBR;
                converter.Sources.Add(sourceFile, DEC_MODEL.Default, 0);
                converter.Progress = this;

                File.Delete(outputFileName);
                converter.Start();
                ended.WaitOne();
                succeeded = !IsCancelled && File.Exists(outputFileName) && new FileInfo(outputFileName).Length > 0;
            }
            finally
            {
                if (!succeeded)
                    stateText = FailedText;
            }
            return succeeded;
        }

        /// <summary>
        /// Called on the engine's thread. Complete ends the job whether it made a file or not; the
        /// final 100% is reported by AsyncTask once the file is checked. Reports after a cancel
        /// are dropped.
        /// </summary>
        int IMediaConvertProgress.OnProgress(MediaEncodingStep step, int progress, int progressMax)
        {
            if (IsCompleted)
                return 1;
            stateText = step.ToString();
            if (step == MediaEncodingStep.Complete)
                ended.Set();
            else
                SetProgress(progressMax > 0 ? progress * 100 / progressMax : progress);
            return IsCancelled ? 1 : 0;
        }

        public override void Cancel()
        {
            base.Cancel();
            if (converter != null)
                converter.Stop();
            ended.Set();
        }
    }
}
