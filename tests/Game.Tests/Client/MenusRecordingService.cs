using System;
using System.Collections.Generic;
using System.Reflection;

namespace Game.Tests.Client
{
    /// <summary>
    /// An implementation of a service interface that records every call with its arguments, so a
    /// test can see what a screen asked of the service and answer its callbacks itself.
    /// </summary>
    public class MenusRecordingService<T> : DispatchProxy where T : class
    {
        public readonly List<(string Method, object[] Args)> Calls = new List<(string, object[])>();

        public static T Create(out MenusRecordingService<T> recorder)
        {
            T service = Create<T, MenusRecordingService<T>>();
            recorder = (MenusRecordingService<T>)(object)service;
            return service;
        }

        public object[] Last(string method)
        {
            for (int i = Calls.Count - 1; i >= 0; i--)
            {
                if (Calls[i].Method == method)
                {
                    return Calls[i].Args;
                }
            }
            return null;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Calls.Add((targetMethod.Name, args));
            Type type = targetMethod.ReturnType;
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}
