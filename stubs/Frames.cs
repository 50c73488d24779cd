// Stand-in for the Unity engine's player loop, which the start drives: each Step is a frame in real
// time. Also the stand-in for the await-on-coroutine helper (`await someIEnumerator`).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine {
    public static class Time {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }

        internal static void Advance() {
            float now = (float)clock.Elapsed.TotalSeconds;
            deltaTime = now - time;
            time = now;
        }
    }

    public static class Frames {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly MainThreadContext context = new MainThreadContext();

        /// <summary>Every object of the scene, depth first, in sibling order.</summary>
        public static IEnumerable<GameObject> SceneObjects() => roots.ToList().SelectMany(r => r.Descendants(true));

        /// <summary>Keeps a prefab out of the scene: no Start or Update, not found by Find.</summary>
        public static GameObject AsPrefab(GameObject prefab) {
            roots.Remove(prefab);
            return prefab;
        }

        public static void Clear() {
            roots.Clear();
            coroutines.Clear();
        }

        /// <summary>
        /// One frame: Start once before the first Update of every enabled behaviour of an active
        /// object, then Update, then the coroutines. A script's exception is logged and the frame
        /// goes on.
        /// </summary>
        public static void Step() {
            SynchronizationContext.SetSynchronizationContext(context);
            Time.Advance();
            context.RunPosted();
            List<MonoBehaviour> behaviours = SceneObjects().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in behaviours) {
                if (Runs(b) && !b.started) {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            foreach (MonoBehaviour b in behaviours) {
                if (Runs(b)) Call(b, "Update");
            }
            foreach (Coroutine routine in coroutines.ToList()) {
                if (Time.time > routine.resumeAt) Advance(routine);
            }
        }

        static bool Runs(MonoBehaviour b) => b.enabled && b.gameObject.activeInHierarchy && b.gameObject.components.Contains(b);

        static void Call(MonoBehaviour b, string method) {
            for (Type t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType) {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (m == null) continue;
                try {
                    m.Invoke(b, null);
                } catch (TargetInvocationException e) {
                    Debug.LogException(e.InnerException);
                }
                return;
            }
        }

        /// <summary>Runs the coroutine up to its first yield now, the rest in later frames.</summary>
        public static void StartCoroutine(IEnumerator routine) {
            var coroutine = new Coroutine();
            coroutine.stack.Push(routine);
            coroutines.Add(coroutine);
            Advance(coroutine);
        }

        class Coroutine {
            internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            internal float resumeAt;
        }

        static void Advance(Coroutine coroutine) {
            Stack<IEnumerator> stack = coroutine.stack;
            try {
                while (stack.Count > 0) {
                    IEnumerator top = stack.Peek();
                    if (!top.MoveNext()) {
                        stack.Pop();
                    } else if (top.Current is IEnumerator nested) {
                        stack.Push(nested);
                    } else {
                        coroutine.resumeAt = Time.time + (top.Current is WaitForSeconds wait ? wait.seconds : 0);
                        return;
                    }
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }
            coroutines.Remove(coroutine);
        }

        /// <summary>What async methods post back to the main thread (an async void's exception too).</summary>
        class MainThreadContext : SynchronizationContext {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback callback, object state) => posted.Enqueue((callback, state));

            internal void RunPosted() {
                while (posted.TryDequeue(out var work)) {
                    try {
                        work.Item1(work.Item2);
                    } catch (Exception e) {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}

public static class CoroutineAwaitExtensions {
    /// <summary>Runs the enumerator as a coroutine; the awaiting method goes on in the frame it ends.</summary>
    public static CoroutineAwaiter GetAwaiter(this IEnumerator routine) {
        var awaiter = new CoroutineAwaiter();
        UnityEngine.Frames.StartCoroutine(awaiter.Run(routine));
        return awaiter;
    }
}

public class CoroutineAwaiter : INotifyCompletion {
    Action continuation;
    public bool IsCompleted { get; private set; }
    public void OnCompleted(Action next) => continuation = next;
    public void GetResult() { }

    internal IEnumerator Run(IEnumerator routine) {
        yield return routine;
        IsCompleted = true;
        continuation?.Invoke();
    }
}
