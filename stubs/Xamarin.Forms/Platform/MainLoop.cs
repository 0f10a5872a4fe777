// Stand-in for the phone's main (UI) thread: one loop that runs posted work in order. It is the thread's
// SynchronizationContext, so awaits that start on it continue on it.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Xamarin.Forms.Platform
{
    internal sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int _pending;

        internal Thread Thread { get; private set; }
        internal Action<Exception> Error;   // work that threw (an async void handler, a posted action)
        internal Action Idle;               // after work, when nothing more is queued

        internal bool IsIdle => Volatile.Read(ref _pending) == 0;
        internal bool IsStopped => _queue.IsAddingCompleted;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref _pending);
            try { _queue.Add((d, state)); }
            catch (InvalidOperationException) { Interlocked.Decrement(ref _pending); }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread) { d(state); return; }
            if (IsStopped) throw new ObjectDisposedException("main loop");
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        // makes the calling thread the main thread
        internal void Bind()
        {
            Thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
        }

        // runs posted work on the main thread until Stop
        internal void Run()
        {
            Bind();
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                try { callback(state); }
                catch (Exception e) { Error?.Invoke(e); }
                finally
                {
                    if (Interlocked.Decrement(ref _pending) == 0)
                        try { Idle?.Invoke(); } catch (Exception e) { Error?.Invoke(e); }
                }
            }
        }

        internal void Stop() => _queue.CompleteAdding();
    }
}
