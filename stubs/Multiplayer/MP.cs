// Stand-in for the Multiplayer API: whether multiplayer is on, and the registry of synced methods.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Multiplayer.API
{
    [AttributeUsage(AttributeTargets.Method)]
    public class SyncMethodAttribute : Attribute
    {
        public bool debugOnly;
    }

    public static class MP
    {
        public static bool enabled;
        public static readonly List<MethodInfo> SyncMethods = new();

        /// <summary>
        /// Only lists the attributed methods in SyncMethods; the real API registers them so
        /// Multiplayer syncs their calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterAll(Assembly assembly = null)
        {
            assembly ??= Assembly.GetCallingAssembly();
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            SyncMethods.AddRange(assembly.GetTypes().SelectMany(t => t.GetMethods(all)).Where(m => m.IsDefined(typeof(SyncMethodAttribute))));
        }
    }
}
