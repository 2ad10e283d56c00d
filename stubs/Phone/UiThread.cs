// Part of the phone stand-in: the app's one UI thread, a SynchronizationContext loop on which
// async handlers resume, as they do on a phone.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Phone
{
    public sealed class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly Thread thread;

        /// <summary>Exceptions that escaped a handler; on a phone each would end the app.</summary>
        public List<Exception> Errors { get; } = new List<Exception>();

        public UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) d(state);
            else Invoke(() => d(state)).Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        public Task Invoke(Action action) => Invoke(() => { action(); return true; });

        /// <summary>Runs on the UI thread; called there, it runs at once.</summary>
        public Task<T> Invoke<T>(Func<T> func)
        {
            if (IsCurrent) return Task.FromResult(func());
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try { done.SetResult(func()); }
                catch (Exception ex) { done.SetException(ex); }
            }, null);
            return done.Task;
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try { callback(state); }
                catch (Exception ex)
                {
                    lock (Errors) Errors.Add(ex);
                    Console.WriteLine("[phone] unhandled: " + ex);
                }
            }
        }
    }
}
