/*
 * Delivers hook events to subscribers: Emit wraps an ID, instance, arguments and result into a
 * HookNotification and publishes it on the shared Observed signal. Each subscriber gets an
 * IDisposable that removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obberix.RealmApi
{
    public sealed class HookNotification
    {
        public string HookId { get; }
        public object Instance { get; }
        public IReadOnlyList<object> Arguments { get; }
        public object Result { get; }

        internal HookNotification(string id, object instance, object[] arguments, object result)
        {
            HookId = id; Instance = instance;
            // The array is copied, but the argument objects inside it are shared with the caller.
            Arguments = Array.AsReadOnly((object[])arguments.Clone());
            Result = result;
        }
    }

    public sealed class Signal<T>
    {
        readonly object gate = new object();
        readonly Dictionary<long, Action<T>> listeners =
            new Dictionary<long, Action<T>>();
        long next;

        public IDisposable Subscribe(Action<T> handler)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));
            long id;
            // Each subscription gets a new ID, so a handler added twice is called twice and each
            // copy is removed separately.
            lock (gate) { id = ++next; listeners.Add(id, handler); }
            return new Subscription(() => { lock (gate) listeners.Remove(id); });
        }

        internal void Publish(T value, Action<Exception> report = null)
        {
            Action<T>[] current;
            // Handlers run on a snapshot and outside the lock, so they may subscribe or
            // unsubscribe during a publish; a handler removed meanwhile still gets this value.
            lock (gate) current = listeners.Values.ToArray();
            foreach (var handler in current)
            {
                // A throwing handler does not stop the rest; its exception goes to report, and any
                // failure inside report is swallowed.
                try { handler(value); }
                catch (Exception e) { try { report?.Invoke(e); } catch { } }
            }
        }

        sealed class Subscription : IDisposable
        {
            Action remove;
            public Subscription(Action remove) { this.remove = remove; }
            /// <summary>
            /// Exchange clears the action, so only the first Dispose removes the listener and later
            /// calls do nothing.
            /// </summary>
            public void Dispose() => System.Threading.Interlocked.Exchange(ref remove, null)?.Invoke();
        }
    }

    /// <summary>Eventos observados. Apenas o proprio assembly pode publica-los.</summary>
    public static class RealmHooks
    {
        public static Signal<HookNotification> Observed { get; } = new Signal<HookNotification>();

        internal static void Emit(string id, object instance, object[] arguments, object result,
            Action<Exception> report)
        {
            Observed.Publish(new HookNotification(id, instance, arguments, result), report);
        }
    }
}
