namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// Why a file dropped or added for conversion was refused (the codes ConvertListVM.AddToList
    /// returns); Noerror when it was taken.
    /// </summary>
    public enum DropErrorType
    {
        Noerror = 0,
        NotCorrect = 2,
        SizeZero = 4,
        SameRecord = 8,
        NoPermission = 16,
        Unknow = 32
    }
}
