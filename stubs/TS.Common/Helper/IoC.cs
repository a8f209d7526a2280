// Stand-in for the outside TS.Common library: the static service locator whose lookups the host assigns.
using System;
using System.Collections.Generic;

namespace TS.Common.Helper
{
    public static class IoC
    {
        public static Func<Type, string, object> GetInstance;

        public static Func<Type, IEnumerable<object>> GetAllInstances;

        public static Action<object> BuildUp;

        public static T Get<T>(string key = null)
        {
            return (T)GetInstance(typeof(T), key);
        }
    }
}
