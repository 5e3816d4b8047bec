// Stand-in for MonoMod's HookGen (MonoMod.RuntimeDetour.HookGen), which no registry serves. It detours
// nothing: it keeps each hook for its method, and the stand-in game's hookable methods run their own
// part through the hooks kept for them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();

        public static void Add(MethodBase method, Delegate hookDelegate)
        {
            if (!hooks.TryGetValue(method, out var list))
            {
                hooks[method] = list = new List<Delegate>();
            }
            list.Add(hookDelegate);
        }

        /// <summary>
        /// Wraps orig in every hook added for method, the newest outermost, each hook getting the next as orig.
        /// </summary>
        internal static Action<T> Chain<T>(MethodBase method, Action<T> orig)
        {
            foreach (var hook in Hooks(method))
            {
                var next = orig;
                orig = self => ((Action<Action<T>, T>)hook)(next, self);
            }
            return orig;
        }

        internal static Action<T, TArg> Chain<T, TArg>(MethodBase method, Action<T, TArg> orig)
        {
            foreach (var hook in Hooks(method))
            {
                var next = orig;
                orig = (self, arg) => ((Action<Action<T, TArg>, T, TArg>)hook)(next, self, arg);
            }
            return orig;
        }

        private static IEnumerable<Delegate> Hooks(MethodBase method) => hooks.TryGetValue(method, out var list) ? list : new List<Delegate>();
    }
}
