using TS.Foundation;
using libts.common;

namespace CYSAREX.Implement
{
    public class HeicConverterImpl : IHeicConverter
    {
        /// <summary>
        /// Converts a HEIC image to JPEG at the given quality through the native decoder; 0 means success.
        /// </summary>
        public virtual int Heic2Jpg(string heicPath, string jpgPath, int quality)
        {
            return Module1.heic2jpg(heicPath, jpgPath, quality);
        }
    }
}
