// Project type: a pool of scratch objects by type, to avoid allocating them every frame.
using System;
using System.Collections.Generic;

namespace Discord
{
    /// <summary>
    /// Main thread only. Get hands out a released object of the type or a new one; callers clear
    /// what they release, so nothing is reset here.
    /// </summary>
    public static class TempObjects
    {
        private static Dictionary<Type, Stack<object>> s_Free = new Dictionary<Type, Stack<object>>();

        public static T Get<T>() where T : new()
        {
            Stack<object> free;
            if (s_Free.TryGetValue(typeof(T), out free) && free.Count > 0)
            {
                return (T)free.Pop();
            }
            return new T();
        }

        public static void Release<T>(T obj)
        {
            Stack<object> free;
            if (!s_Free.TryGetValue(typeof(T), out free))
            {
                free = new Stack<object>();
                s_Free[typeof(T)] = free;
            }
            free.Push(obj);
        }
    }
}
