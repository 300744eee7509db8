// Stand-in for the cloud API client of the POS front program. The cloud is not rebuilt: the host
// delivers a cloud request to a registered operation, and CallWeb writes what it would send to
// the cloud into the log.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.CloudApi.Client
{
    /// <summary>
    /// Marks a public method that the cloud can call with a JSON body read into its parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CloudOperationAttribute : Attribute
    {
    }

    /// <summary>
    /// Keeps a plug-in's cloud operations from Register until Dispose.
    /// </summary>
    public sealed class CloudContext : IDisposable
    {
        private static readonly ConcurrentDictionary<string, Action<string>> Operations = new ConcurrentDictionary<string, Action<string>>();
        private readonly List<string> registeredNames = new List<string>();

        /// <summary>
        /// Registers the cloud operations of the calling assembly, each on an instance of its class
        /// made by the parameterless constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Register()
        {
            var methods = Assembly.GetCallingAssembly().GetTypes()
                .SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                .Where(method => method.IsDefined(typeof(CloudOperationAttribute)));
            foreach (var method in methods)
            {
                var target = Activator.CreateInstance(method.DeclaringType);
                var parameterType = method.GetParameters()[0].ParameterType;
                Operations[method.Name] = body => method.Invoke(target, new[] { JsonConvert.DeserializeObject(body, parameterType) });
                registeredNames.Add(method.Name);
            }
        }

        /// <summary>
        /// Delivers a cloud request, its body in JSON, to the registered operation of that name.
        /// </summary>
        public static void Deliver(string operationName, string body) => Operations[operationName](body);

        public void Dispose()
        {
            foreach (var name in registeredNames)
                Operations.TryRemove(name, out _);
            registeredNames.Clear();
        }
    }

    public class CloudApiClient
    {
        /// <summary>
        /// Logs the route and the request as JSON in place of sending them.
        /// </summary>
        public void CallWeb(string route, object request)
        {
            PluginContext.Log.Info($"CallWeb {route} {JsonConvert.SerializeObject(request)}");
        }
    }
}
