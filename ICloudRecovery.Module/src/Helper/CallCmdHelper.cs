/*
 * Starts external programs without a window and with their output redirected. CallCmd runs a
 * command line through cmd.exe /C. CallEpub2Pdf runs epub2pdf.exe from the application's base
 * directory on one input and one output file, collects both output streams, waits for the process
 * to end and returns its exit code, or -1 when the executable is absent.
 */
using System.Diagnostics;
using System.IO;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// 转换格式的类
    /// </summary>
    internal class CallCmdHelper
    {
        /// <summary>
        /// 调用cmd
        /// </summary>
        /// <param name="strCmd">命令</param>
        /// <param name="strOutput">命令请求的结果字符</param>
        /// <param name="strError">命令请求的错误字符</param>
        /// <returns></returns>
        public static int CallCmd(string strCmd, out string strOutput, out string strError)
        {
            strOutput = "";
            strError = "";
            Process pro = new Process()
            {
                StartInfo =
                {
                    FileName = "cmd.exe",
                    Arguments = "/C " + strCmd,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            pro.Start();
            // Returns 0 right after Start. It does not wait for the command or read its redirected
            // output, so strOutput and strError stay empty.
            return 0;
        }

        public static int CallEpub2Pdf(string inputFile, string outputFile, out string strOutput, out string strError)
        {
            strOutput = "";
            strError = "";

            string exePath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "epub2pdf.exe");
            if (!File.Exists(exePath)) {
                return -1;
            }

            Process process = new Process();
            process.StartInfo.FileName = exePath;
            // Both paths are wrapped in quotes so spaces survive, e.g. "a b.epub" -o "c.pdf".
            process.StartInfo.Arguments = "\"" + inputFile + "\" -o \"" + outputFile + "\"";
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.Start();

            // Standard error is read asynchronously while standard output is read synchronously.
            // This way a full pipe on either stream cannot block the child while this thread waits
            // on the other. WaitForExit then ensures ExitCode is available.
            var errorTask = process.StandardError.ReadToEndAsync();
            strOutput = process.StandardOutput.ReadToEnd();
            strError = errorTask.Result;

            process.WaitForExit();
            return process.ExitCode;
        }
    }
}
