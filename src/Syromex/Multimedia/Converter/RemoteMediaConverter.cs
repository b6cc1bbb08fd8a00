using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Syromex.Multimedia.Converter.MediaBox;
using Syromex.Multimedia.Interfaces;

#if false // A.AssemblyInfoAttribute stands in src/A/AssemblyInfoAttribute.cs too, in the same assembly: that copy is built (README).
namespace A
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(String str)
        {
        }
    }
}
#endif

namespace Syromex.Multimedia.Converter
{
    public struct EncodeClipTime
    {
        public EncodeClipTime(double start, double length)
        {
            Start = start;
            Length = length;
        }
        public double Start;
        public double Length;
    }

    public class RemoteMediaConverter : IRemoteMediaConverter, IMediaConvertControl
    {
        #region IMediaConvertControl

        private const int E_FAIL = unchecked((int)0x80004005);

        private string m_outputFile;
        private MediaEncodeParams m_EncodeParams;
        private EncodeClipTime m_ClipTime;
        private SplitParams m_SplitParams;
        private ConvertSourceList m_Sources;
        private ConvertProgress m_Progress;
        private bool ifCancel;

        ConvertNotificationCallback UpdateProgress;

        public RemoteMediaConverter()
        {
            m_EncodeParams = new MediaEncodeParams(this);
            m_ClipTime = new EncodeClipTime();
            m_SplitParams = new SplitParams(this);
            m_Sources = new ConvertSourceList(this);
            m_Progress = new ConvertProgress();
            ifCancel = false;

            UpdateProgress = new ConvertNotificationCallback(ConvertNotification);

        }
        public string OutputFile
        {
            get { return m_outputFile; }
            set { m_outputFile = value; }
        }

        public IMediaEncodeParams EncodeParams
        {
            get { return m_EncodeParams; }
        }

        public EncodeClipTime ClipTime
        {
            get { return m_ClipTime; }
            set { m_ClipTime = value; }
        }

        public ISplitParams SplitParams
        {
            get { return m_SplitParams; }
        }

        public IConvertSourceList Sources
        {
            get { return m_Sources; }
        }

        public IMediaConvertProgress Progress
        {
            get { return m_Progress.m_progress; }
            set { m_Progress.m_progress = value; }
        }

        public Size OutputVideoSize
        {
            get { return new Size(m_EncodeParams.VideoEncodeParams.Width, m_EncodeParams.VideoEncodeParams.Height);}
        }

        /// <summary>
        /// Stops the engine and waits one second before releasing the sources, so conversion is
        /// halted before their streams are freed.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            Console.WriteLine("===================dispose==========");
            int stop = Stop();
            System.Threading.Thread.Sleep(1000);
            DisposeManagedResources();
            m_Progress = null;
            foreach (ConvertSource convertSource in m_Sources)
            {
                convertSource.Dispose();
            }
        }
        private void DisposeManagedResources()
        {
        }
        /// <summary>
        /// Copies settings into a parameter that is passed by value, so the caller's struct is not
        /// changed by these assignments unless StructMediaEncodeParam is a reference type. Unlike
        /// Start, the bitrate is copied without dividing by 1000 and autoBitrate is not set.
        /// </summary>
        public int setStructMediaEncodeParam(StructMediaEncodeParam param, MediaEncodeParams copyEncodeParam)
        {
            param.FourCC = copyEncodeParam.FileFourCC;
            param.audioFourCC = copyEncodeParam.AudioEncodeParams.FourCC;

            param.nSampleRate = copyEncodeParam.AudioEncodeParams.SampleRate;
            param.nChannels = copyEncodeParam.AudioEncodeParams.Channels;
            param.nBitsPerSample = copyEncodeParam.AudioEncodeParams.BitsPerSample;
            param.bFieldEnc = copyEncodeParam.VideoEncodeParams.FieldEnc ? 1 : 0;
            param.bIsVBR = copyEncodeParam.VideoEncodeParams.UseVBR ? 1 : 0;
            param.dFrameRate = (ulong)copyEncodeParam.VideoEncodeParams.FrameRate;
            param.nBitrate = copyEncodeParam.VideoEncodeParams.Bitrate;
            param.nWidth = copyEncodeParam.VideoEncodeParams.Width;
            param.nHeight = copyEncodeParam.VideoEncodeParams.Height;

            param.nMaxBitrate = copyEncodeParam.VideoEncodeParams.MaxBitrate;

            param.nResizeStyle = (uint)copyEncodeParam.VideoEncodeParams.ZoomMode;
            param.nInterpolation = (uint)copyEncodeParam.VideoEncodeParams.InterpolationMode;
            param.dwCompression = copyEncodeParam.VideoEncodeParams.Compression;
            param.nBitsDepth = copyEncodeParam.VideoEncodeParams.BitsDepth;
            param.dwFormat = (uint)copyEncodeParam.VideoEncodeParams.MpegFormat;
            param.dwNorm = (uint)copyEncodeParam.VideoEncodeParams.Norm;
            param.dwAspect = (uint)copyEncodeParam.VideoEncodeParams.Aspect;
            param.videoFourCC = copyEncodeParam.VideoEncodeParams.FourCC;
            return 0;
        }
        public int Start()
        {
            Console.WriteLine("===================start==========");
            // Each source is queued separately with its own copy of the parameter struct, all
            // targeting the same OutputFile.
            foreach (ConvertSource convertSource in m_Sources)
            {
                StructMediaEncodeParam param = new StructMediaEncodeParam();

                param.FourCC = m_EncodeParams.FileFourCC;
                param.audioFourCC = m_EncodeParams.AudioEncodeParams.FourCC;
                param.nSampleRate = m_EncodeParams.AudioEncodeParams.SampleRate;
                param.nChannels = m_EncodeParams.AudioEncodeParams.Channels;
                param.nBitsPerSample = m_EncodeParams.AudioEncodeParams.BitsPerSample;
                // Audio bitrate is divided by 1000 before queuing, so 128000 becomes 128; the
                // engine takes this field in thousands.
                param.autoBitrate = (int)m_EncodeParams.AudioEncodeParams.Bitrate/1000;
                param.bFieldEnc = m_EncodeParams.VideoEncodeParams.FieldEnc ? 1 : 0;
                param.bIsVBR = m_EncodeParams.VideoEncodeParams.UseVBR ? 1 : 0;
                // Casting the frame rate to ulong drops the fraction, so 29.97 reaches the engine
                // as 29.
                param.dFrameRate =(ulong) m_EncodeParams.VideoEncodeParams.FrameRate;
                // Video bitrate is also divided by 1000 here, e.g. 2000000 becomes 2000, but
                // nMaxBitrate below is passed through unscaled.
                param.nBitrate = m_EncodeParams.VideoEncodeParams.Bitrate/1000;
                param.nWidth = m_EncodeParams.VideoEncodeParams.Width;
                param.nHeight = m_EncodeParams.VideoEncodeParams.Height;

                param.nMaxBitrate = m_EncodeParams.VideoEncodeParams.MaxBitrate;

                param.nResizeStyle = (uint)m_EncodeParams.VideoEncodeParams.ZoomMode;
                param.nInterpolation = (uint)m_EncodeParams.VideoEncodeParams.InterpolationMode;
                param.dwCompression = m_EncodeParams.VideoEncodeParams.Compression;
                param.nBitsDepth = m_EncodeParams.VideoEncodeParams.BitsDepth;
                param.dwFormat = (uint)m_EncodeParams.VideoEncodeParams.MpegFormat;
                param.dwNorm = (uint)m_EncodeParams.VideoEncodeParams.Norm;
                param.dwAspect = (uint)m_EncodeParams.VideoEncodeParams.Aspect;
                param.videoFourCC = m_EncodeParams.VideoEncodeParams.FourCC;
                Console.WriteLine("WsConverter outputFile" + OutputFile);

                // The same delegate instance is handed to the engine for every source; keeping it
                // in a field holds it alive for as long as this converter lives, so the engine can
                // keep calling back.
                WSMediaConverterLib.addConvertFile(UpdateProgress, convertSource.FileName, param, OutputFile);
            }
            WSMediaConverterLib.start();
            return 0;
        }

        public int Pause()
        {
            WSMediaConverterLib.pause();
            return 0;
        }

        public int Resume()
        {
            WSMediaConverterLib.resume();
            return 0;
        }

        public int Stop()
        {
            WSMediaConverterLib.stop();
            return 0;
        }

        public void ConvertNotification(int index, int progressVal, int lparam)
        {
            Console.WriteLine("ConvertNotification begin");
            int pos = progressVal;
            MediaEncodingStep step = MediaEncodingStep.Complete;
            // Maps the engine's stage code to a step; an unknown code keeps the Complete default
            // but leaves the reported position as given.
            switch (lparam)
            {
                case 1:
                    step = MediaEncodingStep.Waiting;
                    break;
                case 2:
                    step = MediaEncodingStep.Finished;
                    break;
                case 3:    // FF_PR_ENCODING
                    step = MediaEncodingStep.Encoding;
                    break;
                case 4:    // FF_PR_REARRANGE
                    step = MediaEncodingStep.ReArrange;
                    break;
                case 5:    // FF_PR_BACKUP
                    step = MediaEncodingStep.Backup;
                    break;
                case 6:    // FF_PR_RENAME
                    step = MediaEncodingStep.Rename;
                    break;
                case 7:    // FF_PR_END
                    step = MediaEncodingStep.Complete;
                    // The final stage always reports 100 percent, whatever value the engine sent.
                    pos = 100;
                    break;
            }
            // Exceptions from the progress sink are caught and logged so they never propagate back
            // into the engine's callback.
            try
            {
                if (Progress != null)
                {
                    // A sink reply of 1 requests a cancel and stops the engine conversion.
                    int action = this.Progress.OnProgress(step, pos, 100);
                    if (action == 1)
                    {
                        ifCancel = true;
                        Stop();
                    }
                }
            }
            catch (Exception)
            {
                Console.WriteLine("ConvertNotification Exception");
            }
            Console.WriteLine("ConvertNotification end");
        }

        /// <summary>
        /// Forwards encode events to the caller's progress sink and turns a sink reply of 1 into a
        /// cancel request.
        /// </summary>
        private class ConvertProgress
        {
            public IMediaConvertProgress m_progress;
            public bool m_stepReported;
            private int m_lastTick;
            private int m_lastPercent;

            public ConvertProgress()
            {
            }

            public void OnEncodeProgress(object sender, MediaEncodeProgressEventArgs e)
            {
                if (m_progress != null)
                {
                    try
                    {
                        int action = 0;
                        switch (e.Step)
                        {
                            case MediaEncodingStep.Complete:
                            case MediaEncodingStep.ReArrange:
                            case MediaEncodingStep.Backup:
                            case MediaEncodingStep.Rename:
                                action = m_progress.OnProgress(e.Step, e.Percent, 100);
                                m_stepReported = true;
                                break;
                            case MediaEncodingStep.Encoding:
                            case MediaEncodingStep.SecondPass:
                                // Encoding progress is throttled: it is reported only when the
                                // percent changes or more than 500 ms have passed since the last
                                // report. Subtracting tick counts stays correct across the
                                // TickCount wraparound.
                                int tick = Environment.TickCount;
                                if (e.Percent != m_lastPercent || tick - m_lastTick > 500)
                                {
                                    action = m_progress.OnProgress(e.Step, e.Percent, 100);
                                    m_lastPercent = e.Percent;
                                    m_lastTick = tick;
                                }
                                break;
                        }
                        if (action == 1)
                        {
                            e.Cancel = true;
                        }
                    }
                    catch (COMException)
                    {
                        e.Cancel = true;
                        m_stepReported = true;
                        m_progress = null;
                    }
                }
            }
        }
        #endregion
    }

    public class MediaEncodeParams : IMediaEncodeParams
    {
        private RemoteMediaConverter m_converter;
        private uint m_FileFourCC;
        private bool m_bUseTwoPass;
        private bool m_bDisableVideo;
        private bool m_bDisableAudio;
        private VideoEncodeParams m_video;
        private AudioEncodeParams m_audio;
        private MediaMetaInfo m_metaInfo;

        public MediaEncodeParams(RemoteMediaConverter converter)
        {
            m_converter = converter;
            m_video = new VideoEncodeParams();
            m_audio = new AudioEncodeParams();
            m_metaInfo = new MediaMetaInfo();
        }

        public uint FileFourCC
        {
            get { return m_FileFourCC; }
            set { m_FileFourCC = value; }
        }

        public bool UseTwoPass
        {
            get { return m_bUseTwoPass; }
            set { m_bUseTwoPass = value; }
        }

        /// <summary>
        /// Always reports zero; no disk space estimate is made.
        /// </summary>
        public long EstimateDiskSpace
        {
            get 
            {
                return 0;
            }
        }

        public bool DisableVideo
        {
            get 
            { 
                return m_bDisableVideo; 
            }
            set 
            { 
                m_bDisableVideo = value; 
            }
        }

        public bool DisableAudio
        {
            get 
            {
                return m_bDisableAudio; 
            }
            set 
            {
                m_bDisableAudio = value;
            }
        }

        public IVideoEncodeParams VideoEncodeParams
        {
            get { return m_video; }
        }

        public IAudioEncodeParams AudioEncodeParams
        {
            get { return m_audio; }
        }

        public IMediaMetaInfo MetaInfo
        {
            get { return m_metaInfo; }
        }

        /// <summary>
        /// Builds the engine's parameter struct; video, audio and metadata settings fill their
        /// sub-structs through ref so they are written in place.
        /// </summary>
        public EncodeParam ToEncodeParam()
        {
            EncodeParam ep = new EncodeParam();
            ep.FourCC = m_FileFourCC;
            ep.VideoDisable = m_bDisableVideo;
            ep.AudioDisable = m_bDisableAudio;
            m_video.AssignTo(ref ep.Video);
            m_audio.AssignTo(ref ep.Audio);
            m_metaInfo.AssignTo(ref ep.metaDataInfo);
            return ep;
        }
    }

    public class SplitParams : ISplitParams
    {
        private RemoteMediaConverter m_converter;
        private SplitStyle m_style;
        private uint m_Limit;

        public SplitParams(RemoteMediaConverter converter)
        {
            m_converter = converter;
        }

        public SplitStyle Style
        {
            get { return m_style; }
            set { m_style = value; }
        }

        public uint Limit
        {
            get { return m_Limit; }
            set { m_Limit = value; }
        }

        /// <summary>
        /// Always reports no split targets, and the indexer below always returns an empty string,
        /// whatever Style and Limit hold.
        /// </summary>
        public int TargetCount
        {
            get { return 0; }
        }

        public string this[int index]
        {
            get { return String.Empty; }
        }
    }

    public class ConvertSourceList : IConvertSourceList, System.Collections.IEnumerable
    {
        private RemoteMediaConverter m_converter;
        private List<ConvertSource> m_sources = new List<ConvertSource>();

        public ConvertSourceList(RemoteMediaConverter converter)
        {
            m_converter = converter;
        }

        IConvertSource IConvertSourceList.this[int index]
        {
            get { return m_sources[index]; }
        }

        public int Count
        {
            get
            {
                return m_sources.Count;
            }
        }
        public ConvertSource this[int index]
        {
            get
            {
                return m_sources[index];
            }
        }

        /// <summary>
        /// Sources are appended in call order, and duplicate file names are allowed; Start queues
        /// them in that same order.
        /// </summary>
        public IConvertSource Add(String fileName, DEC_MODEL decodeModel, double timeStart)
        {
            ConvertSource source = new ConvertSource(m_converter, fileName, decodeModel, timeStart);
            m_sources.Add(source);
            return source;
        }
        public void RemoveAt(int index)
        {
            m_sources.RemoveAt(index);
        }
        public void Clear()
        {
            m_sources.Clear();
        }
        public System.Collections.IEnumerator GetEnumerator()
        {
            return m_sources.GetEnumerator();
        }
    }

    public class ConvertSource : DisposableObject, IConvertSource
    {
        private string m_fileName;
        private DEC_MODEL m_decodeModel;
        private VideoDecodeParams m_video = new VideoDecodeParams();
        private AudioDecodeParams m_audio = new AudioDecodeParams();
        private double m_timeStart;
        private double m_timeLength;

        private IMediaFileInfo m_mediaInfo;
        private IMediaVideoInfo m_mediaVideoInfo;
        private IMediaAudioInfo m_mediaAudioInfo;

        private IMediaStream m_videoStream;
        private IMediaStream m_audioStream;

        private RemoteMediaConverter m_converter;

        public ConvertSource(RemoteMediaConverter converter, String fileName, DEC_MODEL decodeModel, double timeStart)
        {
            m_converter = converter;
            FileName = fileName;
            m_decodeModel = decodeModel;
            this.TimeStart = timeStart;
        }
        public string FileName 
        {
            get
            {
                return m_fileName;
            }
            private set
            {
                m_fileName = value;
            }
        }
        /// <summary>
        /// Changing the decode model frees any cached streams, because they depend on how the file
        /// is decoded. Setting the same value does nothing.
        /// </summary>
        public DEC_MODEL DecodeModel
        {
            get 
            { 
                return this.m_decodeModel; 
            }
            set
            {
                if (value != m_decodeModel)
                {
                    m_decodeModel = value;
                    FreeStreams();
                }
            }
        }

        public double TimeStart
        {
            get 
            {
                return m_timeStart; 
            }
            set 
            {
                this.m_timeStart = value;  
            }
        }

        /// <summary>
        /// Reading the length first loads media info, which overwrites a value set earlier whenever
        /// stream info is loaded for the first time.
        /// </summary>
        public double TimeLength
        {
            get
            {
                GetMediaInfo();
                return m_timeLength;
            }
            set
            {
                m_timeLength = value;
            }
        }

        public IVideoDecodeParams VideoDecodeParams
        {
            get { return m_video; }
        }

        public IAudioDecodeParams AudioDecodeParams
        {
            get { return m_audio; }
        }

        public IMediaStream VideoStream
        {
            get 
            {
                GetStreams();
                return null;
            }
        }

        public IMediaStream AudioStream
        {
            get
            {
                GetStreams();
                return null;
            }
        }

        public IMediaFileInfo MediaInfo
        {
            get 
            {
                GetMediaInfo();
                return m_mediaInfo;
            }
        }

        public IMediaVideoInfo VideoInfo
        {
            get
            {
                GetMediaInfo();
                return m_mediaVideoInfo;
            }
        }

        public IMediaAudioInfo AudioInfo
        {
            get
            {
                GetMediaInfo();
                return m_mediaAudioInfo;
            }
        }
        protected override void Dispose(bool disposing)
        {
            FreeStreams();
            base.Dispose(disposing);
        }
        private IMediaInfo getMediaInfo(DEC_MODEL decodeModel)
        {
            return null;
        }
        /// <summary>
        /// Loads file info lazily and picks the first video and audio stream that match the
        /// requested program and stream IDs. An ID of 0 means any. Returns true only if the file
        /// info was loaded and at least one stream was found.
        /// </summary>
        private bool GetMediaInfo()
        {
            if (m_mediaInfo == null)
            {
                IMediaInfo objectMediaInfo =  getMediaInfo(this.DecodeModel);
                if (objectMediaInfo != null)
                    m_mediaInfo = new MediaFileInfo(objectMediaInfo, FileName);
            }

            // Stream selection runs only while neither stream has been found, so once one is
            // cached, the search is not repeated.
            if (m_mediaInfo != null && m_mediaVideoInfo == null && m_mediaAudioInfo == null)
            {
                m_timeLength = m_mediaInfo.Length;
                IMediaProgramInfos infos = m_mediaInfo.Programs;
                for (int i = 0; i < infos.Count; i++)
                {
                    IMediaProgramInfo info = infos[i];
                    int programID = info.ID;
                    // A failure reading one program's streams is traced and skipped, so the
                    // remaining programs are still searched.
                    if (m_video.ProgramID == 0 || m_video.ProgramID == programID)
                    {
                        try
                        {
                            IMediaVideoInfos vis = info.VideoStreams;
                            if (vis != null)
                            {
                                for (int j = 0; j < vis.Count; j++)
                                {
                                    IMediaVideoInfo vi = vis[j];
                                    // With a StreamID of 0 the first stream of the first matching
                                    // program is taken; otherwise only the stream with that exact
                                    // Id is taken.
                                    if (m_video.StreamID != 0 && m_video.StreamID != vi.Id)
                                        continue;
                                    this.m_mediaVideoInfo = vi;
                                    break;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("GetVideoStreamInfos Failed, " + e);
                        }
                    }

                    if (m_audio.ProgramID == 0 || m_audio.ProgramID == programID)
                    {
                        try
                        {
                            IMediaAudioInfos ais = info.AudioStreams;
                            if (ais != null)
                            {
                                for (int j = 0; j < ais.Count; j++)
                                {
                                    IMediaAudioInfo ai = ais[j];
                                    if (m_audio.StreamID != 0 && m_audio.StreamID != ai.Id)
                                        continue;
                                    m_mediaAudioInfo = ai;
                                    break;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("GetAudioStreamInfos Failed, " + e);
                        }
                    }
                }
            }
            return m_mediaInfo != null && (m_mediaVideoInfo != null || m_mediaAudioInfo != null);
        }
        private void GetStreams()
        {
            bool bValid = GetMediaInfo();
            IMediaEncodeParams iEncodeParams = m_converter.EncodeParams;
        }
        private void FreeStreams()
        {
           
        }
        /// <summary>
        /// With the default usage, the streams are loaded. Any other usage releases the cached COM
        /// stream of the given type and frees everything once both are gone. It always returns
        /// null.
        /// </summary>
        private IMediaStream FindStream(MediaType type, SlideClipFlags usage)
        {
            switch (usage)
            {
                case SlideClipFlags.Default:
                    GetStreams();
                    break;
                default:
                    switch (type)
                    {
                        case MediaType.Video:
                            if (m_videoStream != null)
                                Marshal.FinalReleaseComObject(m_videoStream);
                            m_videoStream = null;
                            break;
                        case MediaType.Audio:
                            if (m_audioStream != null)
                                Marshal.FinalReleaseComObject(m_audioStream);
                            m_audioStream = null;
                            break;
                    }
                    if (m_audioStream == null && m_videoStream == null)
                        FreeStreams();
                    break;
            }
            return null;
        }
    };
}
