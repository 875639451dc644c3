// Stand-in for Battlehub's Dispatcher (Battlehub.Dispatcher), written from the calls in src/: work handed over from
// any thread is queued and run on the main thread, on the engine's frame loop (UnityEngine.Engine.Frame).
using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace Battlehub.Dispatcher
{
    public class Dispatcher
    {
        private static readonly Lazy<Dispatcher> Instance = new Lazy<Dispatcher>(() => new Dispatcher());
        private readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();

        private Dispatcher()
        {
            Engine.Frame += RunQueued;
        }

        public static Dispatcher Current => Instance.Value;

        /// <summary>Queues the action; it runs on the main thread in the next frame. Safe to call from any thread.</summary>
        public void BeginInvoke(Action action)
        {
            if (action != null)
            {
                _queue.Enqueue(action);
            }
        }

        /// <summary>Runs what was queued before this frame's turn; work queued meanwhile waits for the next frame.</summary>
        private void RunQueued()
        {
            int count = _queue.Count;
            for (int i = 0; i < count && _queue.TryDequeue(out Action action); i++)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
