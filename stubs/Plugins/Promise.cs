// Stand-in for the RSG promise library (RSG.IPromise, IPromise<T>, Promise, Promise<T>) that
// the REST client answers with: a promise is resolved or rejected once; Then runs on a value and
// Catch on an error, and an error (or an exception thrown by a handler) passes down the chain to
// the next Catch. Handlers added after a promise settled run at once.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RSG
{
    public interface IPromise
    {
        IPromise Catch(Action<Exception> onRejected);
    }

    public interface IPromise<PromisedT>
    {
        IPromise Then(Action<PromisedT> onResolved);
    }

    // The state both kinds of promise keep: a value or an error, and the handlers waiting for one.
    internal sealed class Settlement<T>
    {
        bool settled;
        T value;
        Exception error;
        readonly List<Action<T, Exception>> waiting = new List<Action<T, Exception>>();

        internal void Settle(T value, Exception error)
        {
            if (settled)
                throw new InvalidOperationException("A promise is resolved or rejected only once.");
            settled = true;
            this.value = value;
            this.error = error;
            var handlers = waiting.ToArray();
            waiting.Clear();
            // An error that no handler waits for is logged, as an uncaught exception would be.
            if (error != null && handlers.Length == 0)
                Unhandled(error);
            foreach (var handler in handlers)
                handler(value, error);
        }

        internal void OnSettled(Action<T, Exception> handler)
        {
            if (settled)
                handler(value, error);
            else
                waiting.Add(handler);
        }

        static void Unhandled(Exception e)
        {
            Engine.errors.Add(e);
            Console.Error.WriteLine("Unhandled promise rejection: " + e);
        }
    }

    public class Promise : IPromise
    {
        readonly Settlement<object> settlement = new Settlement<object>();

        public void Resolve() { settlement.Settle(null, null); }

        public void Reject(Exception ex) { settlement.Settle(null, ex ?? new ArgumentNullException(nameof(ex))); }

        // The promise returned is resolved once the handler has run on an error (or at once when
        // there is none), and rejected if the handler throws.
        public IPromise Catch(Action<Exception> onRejected)
        {
            var next = new Promise();
            settlement.OnSettled((_, error) =>
            {
                if (error == null)
                {
                    next.Resolve();
                    return;
                }
                try
                {
                    onRejected(error);
                }
                catch (Exception thrown)
                {
                    next.Reject(thrown);
                    return;
                }
                next.Resolve();
            });
            return next;
        }
    }

    public class Promise<PromisedT> : IPromise<PromisedT>
    {
        readonly Settlement<PromisedT> settlement = new Settlement<PromisedT>();

        public void Resolve(PromisedT value) { settlement.Settle(value, null); }

        public void Reject(Exception ex) { settlement.Settle(default(PromisedT), ex ?? new ArgumentNullException(nameof(ex))); }

        // The promise returned is resolved once the handler has run on the value, and rejected
        // with this promise's error or with what the handler throws.
        public IPromise Then(Action<PromisedT> onResolved)
        {
            var next = new Promise();
            settlement.OnSettled((value, error) =>
            {
                if (error != null)
                {
                    next.Reject(error);
                    return;
                }
                try
                {
                    onResolved(value);
                }
                catch (Exception thrown)
                {
                    next.Reject(thrown);
                    return;
                }
                next.Resolve();
            });
            return next;
        }
    }
}
