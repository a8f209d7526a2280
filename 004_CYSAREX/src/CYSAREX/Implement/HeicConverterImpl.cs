using TS.Foundation;

namespace CYSAREX.Implement
{
    public class HeicConverterImpl : IHeicConverter
    {
        /// <summary>
        /// Converts a HEIC image to JPEG at the given quality; 0 means success. The native HEIC
        /// decoder is not part of this build, so every conversion fails with -1.
        /// </summary>
        public virtual int Heic2Jpg(string heicPath, string jpgPath, int quality)
        {
            return -1;
        }
    }
}
