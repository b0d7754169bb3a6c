// Stand-in for the Unity engine: the frame loop, coroutines, input, time and log, only as the scripts in src/ and the host example call them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public double resumeAt;
        }

        private const double frameLength = 1.0 / 60;
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double frameTime;

        public static void Run(Action afterFrame)
        {
            double fixedTime = clock.Elapsed.TotalSeconds;
            while (true)
            {
                frameTime = clock.Elapsed.TotalSeconds;
                List<Component> components = GameObject.scene.SelectMany(o => o.components).ToList();
                foreach (Component component in components.Where(c => !c.started))
                {
                    component.started = true;
                    component.Call("Start");
                }
                for (; fixedTime + Time.fixedDeltaTime <= frameTime; fixedTime += Time.fixedDeltaTime)
                {
                    components.ForEach(c => c.Call("FixedUpdate"));
                }
                components.ForEach(c => c.Call("Update"));
                foreach (Routine routine in routines.ToList())
                {
                    if (routine.owner.destroyed || routine.resumeAt < frameTime + frameLength / 2 && !Advance(routine))
                    {
                        routines.Remove(routine);
                    }
                }
                afterFrame();
                Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, frameTime + frameLength - clock.Elapsed.TotalSeconds)));
            }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator steps)
        {
            Routine routine = new Routine { owner = owner, steps = steps };
            if (Advance(routine))
            {
                routines.Add(routine);
            }
        }

        private static bool Advance(Routine routine)
        {
            try
            {
                if (!routine.steps.MoveNext())
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return false;
            }
            WaitForSeconds wait = routine.steps.Current as WaitForSeconds;
            routine.resumeAt = frameTime + (wait == null ? frameLength : wait.seconds);
            return true;
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public enum KeyCode
    {
        A = 97,
        D = 100,
        S = 115,
        W = 119
    }

    public static class Input
    {
        public static string keysHeld = "";

        public static bool GetKey(KeyCode key)
        {
            // A key counts as held when its lowercase letter appears in the last line read from
            // standard input. Unity reads the keyboard instead.
            return keysHeld.Contains((char)key);
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}
