// Stand-in for TS.Document.NamedPipeDoc, the client of a separate document-rendering program (Office/HWP pages
// to images) reached over a named pipe. That program is not rebuilt: no format is supported and no page is rendered.
namespace TS.Document
{
    public class NamedPipeDoc
    {
        public static NamedPipeDoc Instance { get; } = new NamedPipeDoc();

        public bool IsSupportHwp()
        {
            return false;
        }

        public bool IsSupportOffice()
        {
            return false;
        }

        public void Cancel()
        {
        }

        public bool SaveAsImage(string path, string extension, ref string outFile, int timeOut)
        {
            return false;
        }
    }
}
