/*
 * Creates and initializes the AnalysisBase subclass for a device type. The class is found by
 * scanning the assembly that AssemblyVariable returns for that type, and the result is cached per
 * device type.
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
    /// 解析工厂类
    /// </summary>
    public class AnalysisFactory : FactoryBase
    {
        /// <summary>
        /// The per-type cache means the assembly scan runs only on the first request for each type.
        /// Concurrent first calls may both scan, and TryAdd keeps whichever entry arrives first.
        /// </summary>
        private static readonly ConcurrentDictionary<DeviceType, Type> _dictActionModes = new ConcurrentDictionary<DeviceType, Type>();

        public static AnalysisBase Create(DeviceType DeviceType, Models.Infos.Interlayers.AnalysisInitInfo info)
        {
            var objAssembly = AssemblyVariable.ToAssembly(DeviceType);

            //IOS和安卓区分
            Type type;
                if (!_dictActionModes.ContainsKey(DeviceType))
                {
                    //查找类
                    Type actionModelType = typeof(AnalysisBase);
                    var helps = objAssembly.GetTypes().ToList();

                    // Each matching class is instantiated once just to read its DeviceType. If two
                    // classes share a DeviceType, ToDictionary throws, and if no class matches the
                    // requested type, the indexer throws.
                    Dictionary<DeviceType, Type> dictTypes = helps
                 .FindAll(o => ((o.IsClass && (!o.IsAbstract)) && (IsParent(o, actionModelType))))
                 .ConvertAll(o => (AnalysisBase)objAssembly.CreateInstance(o.FullName)).ToDictionary(o => o.DeviceType, o => o.GetType());
                    _dictActionModes.TryAdd(DeviceType, dictTypes[DeviceType]);
                }
                if (_dictActionModes.TryGetValue(DeviceType, out type))
                {
                AnalysisBase action = objAssembly.CreateInstance(type.FullName) as AnalysisBase;
                // Each call creates a fresh instance and assigns InitInfo before Init runs.
                action.InitInfo = info;
                action.Init();
                return action;
                }
            return null;
        }
    }
}
