/*
 * Two click function kinds: Menu is 0 and Public follows as 1.
 */
using System;

namespace ICloudRecovery.Module.Enum
{
   public enum ClickFunctionType
   {
       Menu=0,//1.购买授权高级菜单
       Public//2.专业版升级授权
   }
}
