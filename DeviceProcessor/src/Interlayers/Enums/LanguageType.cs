/*
 * Language codes; lacking StringEnumConverter, Newtonsoft JSON writes them as their
 * declaration-order numbers by default.
 */
namespace DeviceProcessor.Interlayers.Enums
{
    /// <summary>
    /// 语言类型
    /// </summary>
    public enum LanguageType
    {
        ar,
        de,
        en,
        es,
        fr,
        it,
        ja,
        ko,
        nl,
        pt,
        ru,
        th,
        zhcn,
        zhtw
    }
}
