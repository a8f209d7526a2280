/*
 * Translates a DataManageType into the GAShowDataType used for analytics reporting, through a
 * fixed lookup table.
 */
using DeviceProcessor.Enums.Interlayers;
using System.Collections.Generic;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.Manager.Calculator;

namespace ICloudRecovery.Module.Helper
{
    public static class ICR_DataTypeMapHelper
    {
        /// <summary>
        /// Holds nine mappings; any DataManageType not listed maps to GAShowDataType.None through
        /// ToGAShowDataType. PhotoVideo maps to Videos.
        /// </summary>
        public static readonly Dictionary<DataManageType, GAShowDataType> _gaShowDataTypes = new Dictionary<DataManageType, GAShowDataType>
        {
            {DataManageType.PhotoVideo, GAShowDataType.Videos},
            {DataManageType.Bookmarks, GAShowDataType.SafariBookmarks},
            { DataManageType.Calculator, GAShowDataType.CalculatorHistory},
            { DataManageType.CalculatorMathNotes, GAShowDataType.CalculatorNote},
            { DataManageType.AppPhotos, GAShowDataType.OthersAppsPhotos},
            { DataManageType.AppVideos, GAShowDataType.OthersAppsVideos},
            { DataManageType.AppAudios, GAShowDataType.OthersAppsAudio},
            { DataManageType.AppDocuments, GAShowDataType.OthersAppsDoc},
            {DataManageType.ViberCall, GAShowDataType.ViberCallHistory }
        };

        /// <summary>
        /// TryGetValue avoids a KeyNotFoundException for unmapped types, e.g. Calculator gives
        /// CalculatorHistory while a type absent from the table gives None.
        /// </summary>
        public static GAShowDataType ToGAShowDataType(this DataManageType sources)
        {
            if (_gaShowDataTypes.TryGetValue(sources, out GAShowDataType result))
            {
                return result;
            }
            else
            {
                return GAShowDataType.None;
            }
        }
    }
}
