using System.Threading.Tasks;
using libts.common;

namespace CYSAREX.Implement
{
    public partial class MediaConverterImpl
    {
        /// <summary>
        /// Loads the converter engine; 0 means ready.
        /// </summary>
        public virtual int Init(string converterPath)
        {
            return Module1.initconver(converterPath);
        }

        /// <summary>
        /// Converts an HEVC video to H.264, reporting progress while the engine runs.
        /// </summary>
        public virtual int HEVC2H264(string sourcePath, string targetPath, long duration)
        {
            stopFlag = false;
            progressTask = Task.Run(() => OnProgress());
            int result = Module1.hevc2h264(sourcePath, targetPath, duration);
            stopFlag = true;
            progressTask.Wait();
            return result;
        }
    }
}
