/*
 * Creates and initializes the BackupBase subclass for a registered device. The device type is read
 * from DeviceVariable.Devices, and the class is then found through a per-type assembly scan and
 * cache.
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
    /// 备份工厂类
    /// </summary>
    public class BackupFactory : FactoryBase
    {
        private static readonly ConcurrentDictionary<DeviceType, Type> _dictActionModes = new ConcurrentDictionary<DeviceType, Type>();

        public static BackupBase Create(Models.Infos.Interlayers.BackupInitInfo info)
        {
            DeviceType DeviceType;
            // The device is looked up by DeviceKey, falling back to DeviceId when the key is null
            // or empty. An unregistered device returns null before any scan takes place.
            if (!DeviceVariable.Devices.TryGetValue(string.IsNullOrEmpty(info.DeviceKey) ? info.DeviceId : info.DeviceKey, out var tmp))
            {
                return null;
            }

            DeviceType = tmp.DeviceType;
            var objAssembly = AssemblyVariable.ToAssembly(DeviceType);
            Type type;
                if (!_dictActionModes.ContainsKey(DeviceType))
                {
                    //查找类
                    Type actionModelType = typeof(BackupBase);
                    var helps = objAssembly.GetTypes().ToList();

                    // Each BackupBase subclass is created once to read its DeviceType. A duplicate
                    // DeviceType makes ToDictionary throw, and a type with no matching class makes
                    // the indexer throw, so the cache is never filled for it.
                    Dictionary<DeviceType, Type> dictTypes = helps
                 .FindAll(o => ((o.IsClass && (!o.IsAbstract)) && (IsParent(o, actionModelType))))
                 .ConvertAll(o => (BackupBase)objAssembly.CreateInstance(o.FullName)).ToDictionary(o => o.DeviceType, o => o.GetType());
                    _dictActionModes.TryAdd(DeviceType, dictTypes[DeviceType]);
                }
                if (_dictActionModes.TryGetValue(DeviceType, out type))
                {
                    BackupBase action = objAssembly.CreateInstance(type.FullName) as BackupBase;
                    // Each call builds a new instance, assigns InitInfo, and then calls Init.
                    action.InitInfo = info;
                    action.Init();
                    return action;
                }

            return null;
        }
    }
}
