/*
 * Creates and initializes the DeviceManagerBase subclass for a device type, using the assembly
 * scan and per-type cache that the other factories use. Unlike the analysis and backup factories,
 * it assigns no init info before calling Init.
 */
using DeviceProcessor.Bases;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Models.Variables;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace DeviceProcessor.Factorys
{
    /// <summary>
    /// 设备管理类工厂
    /// </summary>
    public class DeviceManagerFactory : FactoryBase
    {
        private static readonly ConcurrentDictionary<DeviceType, Type> _dictActionModes = new ConcurrentDictionary<DeviceType, Type>();

        public static DeviceManagerBase Create(DeviceType DeviceType)
        {
            var objAssembly = AssemblyVariable.ToAssembly(DeviceType);
            Type type;
            // Only the first request for a device type scans the assembly. Later requests read the
            // cached class directly.
            if (!_dictActionModes.ContainsKey(DeviceType))
            {
                //查找类
                Type actionModelType = typeof(DeviceManagerBase);
                var helps = objAssembly.GetTypes().ToList();

                // Every matching class is instantiated to read its DeviceType. Duplicate types
                // make ToDictionary throw, and a missing type makes the indexer throw.
                Dictionary<DeviceType, Type> dictTypes = helps
             .FindAll(o => ((o.IsClass && (!o.IsAbstract)) && (IsParent(o, actionModelType))))
             .ConvertAll(o => (DeviceManagerBase)objAssembly.CreateInstance(o.FullName)).ToDictionary(o => o.DeviceType, o => o.GetType());
                _dictActionModes.TryAdd(DeviceType, dictTypes[DeviceType]);
            }
            if (_dictActionModes.TryGetValue(DeviceType, out type))
            {
                DeviceManagerBase action = objAssembly.CreateInstance(type.FullName) as DeviceManagerBase;
                action.Init();
                return action;
            }
            return null;
        }
    }
}
