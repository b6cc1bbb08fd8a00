using System;
using ZALRELIN.Device;

namespace ZALRELIN.Conversion
{
    public interface IConvertSettings
    {
        IEncodeParams EncodeParams { get; }

        /// <summary>
        /// The folder the converted file is written to.
        /// </summary>
        string OutputLocation { get; set; }
    }

    /// <summary>
    /// What a conversion makes (the target device's encode parameters) and where it puts it.
    /// </summary>
    public class ConvertSettings : IConvertSettings
    {
        private IEncodeParams encodeParams;

        public ConvertSettings(IEncodeParams encodeParams)
        {
            this.encodeParams = encodeParams;
        }

        public IEncodeParams EncodeParams
        {
            get { return this.encodeParams; }
        }

        public string OutputLocation { get; set; }
    }
}
