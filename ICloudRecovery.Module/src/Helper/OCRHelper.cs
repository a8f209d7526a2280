/*
 * Sends an image to a remote OCR service and polls it for the recognized text. GetOcrStringAsync
 * uploads the file as a multipart form and reads a task id from the JSON reply. It then queries
 * the task's status until the result is completed and successful or ten polls have passed. The
 * classes above OcrHelper mirror the JSON of the submit reply (OcrTaskInfo) and of the status
 * reply (OcrResult, Result, Data). The caller gets a code and the text, and the text is empty on
 * any failure or timeout.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// Submit reply; only task_id is read here, and it decides whether polling happens.
    /// </summary>
    public class OcrTaskInfo//异步
    {
        /// <summary>
        /// 预计等待时间(秒)
        /// </summary>
        public int estimated_wait { get; set; }
        /// <summary>
        /// 队列位置
        /// </summary>
        public int queue_position { get; set; }
        /// <summary>
        ///  任务状态
        /// </summary>
        public string status { get; set; }

        public string task_id { get; set; }

        public string message { get; set; }

 
    }


    public class Paragraphs_resultItem
    {
        public List<int> words_result_idx { get; set; }
    }

    public class Words_resultItem
    {
        public string words { get; set; }
    }

    public class Raw_result
    {
        public int direction { get; set; }
        public int log_id { get; set; }
        public List<Paragraphs_resultItem> paragraphs_result { get; set; }
        public int paragraphs_result_num { get; set; }
        public List<Words_resultItem> words_result { get; set; }
        public int words_result_num { get; set; }
    }

    /// <summary>
    /// The strings in words are joined with newlines to form the returned text.
    /// </summary>
    public class Data
    {
        public double execution_time { get; set; }
        public string status { get; set; }
        public int total_characters { get; set; }
        public int word_count { get; set; }
        public List<string> words { get; set; }
    }

    public class Result
    {
        public Data data { get; set; }
        public bool success { get; set; }
    }

    /// <summary>
    /// status must equal completed and result.success must be true before data is read.
    /// </summary>
    public class OcrResult
    {
        public Result result { get; set; }
        public string status { get; set; }
    }


    public class OcrHelper
    {
        /// <summary>
        /// Created on the first call and reused by later calls on the same OcrHelper.
        /// </summary>
        private HttpClient _httpClient;


        private const string serverUrlTest = "https://ocr-test-api.example/api/ocr";
        private const string serverUrlNormal = "https://ocr-api.example/api/ocr";

        private ILog _logger = LogManager.GetLogger("OcrHelper");//这里对日志对象进行初始化

        /// <summary>
        /// Set to serverUrlNormal at the start of every GetOcrStringAsync; both the submit and the
        /// status requests build on it.
        /// </summary>
        private string serverUrlUse = "";
        public OcrHelper()
        {
            _httpClient = null;
        }

        /// <summary>
        /// Returns (code, text): code is the last HTTP status received, as an int, or -2 after any
        /// exception; text is empty unless a poll reported a successful completion.
        /// </summary>
        public async Task<(int,string)> GetOcrStringAsync(string imagePath, string language = "CHN_ENG")
        {
            string ocrText = string.Empty;

            int code = 0;
            try
            {
                serverUrlUse = serverUrlNormal;

                if(_httpClient==null)
                {
                    _httpClient=new HttpClient();
                }

                _logger.Info("OCR submit start: " + imagePath + ", " + language);
                var ret = await SubmitOcrTaskAsync(imagePath, language);
                
                // Parsed before the status check, so an error body with a task id still leads to
                // polling; a body that parses to null makes the next line throw, giving -2.
                OcrTaskInfo oti = JsonConvert.DeserializeObject<OcrTaskInfo>(ret.Item1);

                _logger.Info($"OCR submit end: {oti.task_id}, {ret.Item1.Length}, {ret.Item2}");

                // A non-OK status is only logged.
                if (ret.Item2 != System.Net.HttpStatusCode.OK)
                {
                    _logger.Info($"OCR submit error: {oti.task_id}, { ret.Item1}, { ret.Item2}");
                }

                code = (int)ret.Item2;

                if (!string.IsNullOrEmpty(oti.task_id))
                {//查询任务状态
                    // At most 10 polls, with a 3-second wait after each unfinished one, which is
                    // about 30 seconds of waiting before giving up with empty text.
                    for (int i = 0; i < 10; i++)
                    {
                       _logger.Info($"OCR query start: {i}");
                        var result = await CheckTaskStatusAsync(oti.task_id);
                        var ocrResult = JsonConvert.DeserializeObject<OcrResult>(result.Item1);

                        _logger.Info($"OCR query end: {i}, {ocrResult.status}, {result.Item1.Length}, {result.Item2}");

                        if (result.Item2 != System.Net.HttpStatusCode.OK)
                        {
                            _logger.Info($"OCR query error: {i}, {ocrResult.status}, {result.Item1}, {result.Item2}");
                        }

                        // Overwritten on each poll, so code reflects the last status query.
                        code = (int)result.Item2;

                        // The status match ignores case; a completed task with success false keeps
                        // polling.
                        if (ocrResult.status.Equals("completed", StringComparison.CurrentCultureIgnoreCase) && ocrResult.result.success)
                        {
                            _logger.Info($"OCR ok: {ocrResult.result.data.status}, { ocrResult.result.data.total_characters}, {ocrResult.result.data.execution_time}");

                            // For example, words ["a","b"] gives "a", a newline, then "b".
                            ocrText = string.Join(Environment.NewLine, ocrResult.result.data.words); ;

                            break;
                        }
                        else
                        {
                            await Task.Delay(3000); // 等待3秒
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"OCR ex: {imagePath}, {language}, {ex.ToString()}");

                // Any exception, such as a missing image file or a failed parse, returns -2 with
                // empty text.
                code = -2;
            }

            return (code, ocrText);
        }
        /// <summary>
        /// Streams the file under form field file with its file name, plus the language under
        /// langu; the file stays open until the response body has been read.
        /// </summary>
        private async Task<(string, System.Net.HttpStatusCode)> SubmitOcrTaskAsync(string imagePath, string language = "CHN_ENG")
        {
            using (var fileStream = System.IO.File.OpenRead(imagePath))
            {
                using (var content = new MultipartFormDataContent())
                {
                    content.Add(new StreamContent(fileStream), "file", Path.GetFileName(imagePath));

                    content.Add(new StringContent(language), "langu");

                    var response = await _httpClient.PostAsync(serverUrlUse, content);

                    var responseString = await response.Content.ReadAsStringAsync();

                    return (responseString, response.StatusCode);
                }
            }
        }

        private async Task<(string, System.Net.HttpStatusCode)> CheckTaskStatusAsync(string taskId)
        {
            // The status URL is the submit URL followed by /status/ and the task id.
            HttpResponseMessage response = await _httpClient.GetAsync(serverUrlUse + "/status/"+ taskId);

            var  responseString = await response.Content.ReadAsStringAsync();

            return (responseString, response.StatusCode);
        }
    }
}
