/*
 * Maps each RecoverDataType to a RecoverBase subclass by scanning the assembly that defines
 * RecoverBase. The scan runs once, in the static constructor, and each call hands out a new
 * instance.
 */
using DeviceProcessor.Bases;
using DeviceProcessor.Enums.Interlayers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DeviceProcessor.Factorys
{
    /// <summary>
    /// 恢复工厂类
    /// </summary>
    public class RecoverFactory : FactoryBase
    {
        private static readonly Dictionary<RecoverDataType, Type> _dictActionModes = new Dictionary<RecoverDataType, Type>();
        private static readonly Assembly assembly = Assembly.GetAssembly(typeof(RecoverBase));

        static RecoverFactory()
        {
            try
            {
                //查找类
                Type actionModelType = typeof(RecoverBase);
                List<Type> helps = assembly.GetTypes().ToList();

                // Each class is instantiated once to read its Type. Any failure, such as two
                // classes sharing a Type, is swallowed and leaves the empty map from the field
                // initializer, so every Create then returns null.
                _dictActionModes = helps
             .FindAll(o => ((o.IsClass && (!o.IsAbstract)) && IsParent(o, actionModelType)))
             .ConvertAll(o => (RecoverBase)assembly.CreateInstance(o.FullName)).ToDictionary(o => o.Type, o => o.GetType());
            }
            catch (Exception)
            {
            }
        }

        public static RecoverBase Create(RecoverDataType type)
        {
            try
            {
                // Returns null for unmapped types or when creating the instance throws.
                if (_dictActionModes.ContainsKey(type))
                {
                    return assembly.CreateInstance(_dictActionModes[type].FullName) as RecoverBase;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
