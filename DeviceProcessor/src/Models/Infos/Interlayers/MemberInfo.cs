/*
 * A member's display name and avatar value.
 */
namespace DeviceProcessor.Models.Infos.Interlayers
{
    /// <summary>
    /// 成员信息
    /// </summary>
    public class MemberInfo
    {
        public string Name { get; set; }
        public string HeadImg { get; set; }
    }
}
