/*
 * Contract for recovering chat data of one RecoverDataType: callers set output paths, HTML text
 * and the chat and media lists, then call StartRecover.
 */
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Models.Converts;
using System;
using System.Collections.Generic;

namespace DeviceProcessor.Interfaces
{
    public interface IRecover
    {
        RecoverDataType Type { get; }
        string ChatFileName { get; set; }
        string ChatPath { get; set; }
        string VideoPath { get; set; }
        string ImagePath { get; set; }
        string AudioPath { get; set; }
        string FilePath { get; set; }
        string HtmlTitle { get; set; }
        string HtmlTip { get; set; }
        List<AnalysisChatInfo> ChatDatas { get; set; }
        List<AnalysisMediaInfo> MediaDatas { get; set; }
        /// <summary>
        /// writeHtml is optional and defaults to null, so callers may omit it.
        /// </summary>
        void StartRecover(Action writeHtml = null);
    }
}
