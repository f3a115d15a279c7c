/*
 * Stand-in for the engine's behaviours and its loop: Awake and OnDestroy by name, whatever their
 * access, FixedUpdate each fixed step, and InvokeRepeating. Time.Advance runs the loop.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Component
    {
        private static readonly List<MonoBehaviour> s_awake = new List<MonoBehaviour>();
        private static readonly List<Repeat> s_repeats = new List<Repeat>();

        [NonSerialized]
        private bool m_awake;
        [NonSerialized]
        private MethodInfo m_fixedUpdate;

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            s_repeats.Add(new Repeat { m_behaviour = this, m_method = Find(methodName), m_next = Time.time + time, m_rate = repeatRate });
        }

        internal void Wake()
        {
            if (m_awake) return;
            m_awake = true;
            s_awake.Add(this);
            m_fixedUpdate = Find("FixedUpdate");
            Find("Awake")?.Invoke(this, null);
        }

        internal void Destroyed()
        {
            if (!m_awake) return;
            s_awake.Remove(this);
            s_repeats.RemoveAll(repeat => repeat.m_behaviour == this);
            Find("OnDestroy")?.Invoke(this, null);
        }

        private MethodInfo Find(string methodName)
        {
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method != null) return method;
            }
            return null;
        }

        internal static void Step()
        {
            foreach (Repeat repeat in s_repeats.ToArray())
            {
                if (repeat.m_next > Time.time || !s_repeats.Contains(repeat)) continue;
                repeat.m_next += repeat.m_rate;
                repeat.m_method.Invoke(repeat.m_behaviour, null);
            }
            foreach (MonoBehaviour behaviour in s_awake.ToArray())
            {
                // FixedUpdate runs for every awake behaviour on an active object with no enabled
                // flag checked, unlike Unity, which skips disabled behaviours.
                if (behaviour.gameObject.activeInHierarchy) behaviour.m_fixedUpdate?.Invoke(behaviour, null);
            }
        }

        private sealed class Repeat
        {
            public MonoBehaviour m_behaviour;
            public MethodInfo m_method;
            public float m_next;
            public float m_rate;
        }
    }

    public static class Time
    {
        private const double FixedStep = 0.02;
        private static long s_steps;

        /// <summary>
        /// Counts only the fixed steps run by Advance, 0.02 s each, unlike Unity, where it advances
        /// with the running game.
        /// </summary>
        public static float time => (float)(s_steps * FixedStep);

        /// <summary>
        /// Stand-in only: runs the loop for this many seconds in fixed steps.
        /// </summary>
        public static void Advance(float seconds)
        {
            for (long end = s_steps + (long)Math.Round(seconds / FixedStep); s_steps < end; )
            {
                s_steps++;
                MonoBehaviour.Step();
            }
        }
    }
}
