using System;

namespace DeviceProcessor.Bases
{
    /// <summary>
    /// 工厂基类
    /// </summary>
    public abstract class FactoryBase
    {
        /// <summary>
        /// Whether parent is a base class of test, at any depth; a type is not its own parent.
        /// </summary>
        protected static bool IsParent(Type test, Type parent)
        {
            var baseType = test?.BaseType;
            while (baseType != null)
            {
                if (baseType == parent)
                {
                    return true;
                }
                baseType = baseType.BaseType;
            }
            return false;
        }
    }
}
