/*
 * Implements IMediaAnalysizer with three virtual methods whose results do not depend on the file
 * name passed in: a duration of 0, a format string converted from a null pointer using the UTF-8
 * code page, and a newly constructed DeviceMediaItem. The methods share no state, so they can be
 * called in any order, and GetMediaInfo returns a new item on every call.
 */
using TS.Foundation;
using TS.Foundation.UtilityClasses;
using libts.common;
using System.ComponentModel.Composition;
using TS.Foundation.Data.Media;
using iosslc.falcon.@interface;
using TS.Framework.Patterns.Events;
namespace CYSAREX.Implement
{
    public class MediaAnalysizerImpl : IMediaAnalysizer
    {
        public MediaAnalysizerImpl()
        {
        }

        /// <summary>
        /// Returns 0 for every input, including a null or empty name.
        /// </summary>
        public virtual long GetMediaDuration(string fileName)
        {
            long result;
            long ret = 0;
            result = ret;
            return result;
        }

        public virtual unsafe string GetMediaFormat(string fileName)
        {
            string result;
            sbyte* mediaFormat = (sbyte*)0;
            result = StringConverter.ToCSharpString(mediaFormat,SystemCodePageInfo.CP_UTF8);
            return result;
        }

        public virtual DeviceMediaItem GetMediaInfo(string fileName)
        {
            DeviceMediaItem result;
            DeviceMediaItem item = new DeviceMediaItem();
            DeviceMediaItem ret = item;
            result = ret;
            return result;
        }
    }
}
