using System;
using System.Collections.Generic;
using System.Reflection;

namespace Game.Tests.Client
{
    /// <summary>
    /// An implementation of a service interface that answers the properties a test gives (a
    /// delegate given for a method is called with its arguments, for the overload that takes as
    /// many) and the type's default for everything else.
    /// </summary>
    public class FakeService<T> : DispatchProxy where T : class
    {
        private Dictionary<string, object> _values;

        public static T Create(Dictionary<string, object> values)
        {
            T fake = Create<T, FakeService<T>>();
            ((FakeService<T>)(object)fake)._values = values;
            return fake;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            string name = targetMethod.Name.StartsWith("get_") ? targetMethod.Name.Substring(4) : targetMethod.Name;
            if (_values.TryGetValue(name, out object value) && !(value is Delegate given && given.Method.GetParameters().Length != args.Length))
            {
                return value is Delegate call ? call.DynamicInvoke(args) : value;
            }
            return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
        }
    }
}
