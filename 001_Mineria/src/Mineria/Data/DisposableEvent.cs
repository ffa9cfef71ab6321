/*
 * Holds a list of delegates and calls each in turn with the same arguments, so a group of handlers
 * can be dropped with a single Dispose. Every Invoke overload packs its arguments into one array
 * for DynamicInvoke, so each handler's parameter count and types must match the call. Register,
 * Unregister and Dispose change the list under a lock on this instance.
 */
using System;
using System.Collections.Generic;

namespace Mineria.Data
{
    /// <summary>
    /// Manages a set of handlers so they don't have to be added and removed one by one.
    /// 
    /// Simply *delegate encapsulate* your standard event with this object, and *Dispose()* it
    /// when you're done.
    /// 
    /// </summary>
    public class DisposableEvent : DisposableObject
    {
        public DisposableEvent()
        {
        }

        [fastJSON.Transient]
        public bool HasListener
        {
            get
            {
                return _rgHandler.Count > 0;
            }
        }

        public void Register(Delegate handler)
        {
            lock (this)
            {
                // Duplicates are allowed, and such a handler runs once per registration.
                _rgHandler.Add(handler);
            }
        }

        public void Unregister(Delegate handler)
        {
            lock (this)
            {
                // Remove drops only the first matching registration.
                _rgHandler.Remove(handler);
            }
        }

        public void Invoke()
        {
            _Invoke();
        }

        public void Invoke(object a)
        {
            _Invoke(a);
        }

        public void Invoke(object a, object b)
        {
            _Invoke(a, b);
        }

        public void Invoke(object a, object b, object c)
        {
            _Invoke(a, b, c);
        }

        public void Invoke(object a, object b, object c, object d)
        {
            _Invoke(a, b, c, d);
        }

        public void Invoke(object a, object b, object c, object d, object e)
        {
            _Invoke(a, b, c, d, e);
        }

        public void Invoke(object a, object b, object c, object d, object e, object f)
        {
            _Invoke(a, b, c, d, e, f);
        }

        public void Invoke(object a, object b, object c, object d, object e, object f, object g)
        {
            _Invoke(a, b, c, d, e, f, g);
        }

        private void _Invoke(params object[] args)
        {
            if (_rgHandler.Count > 0)
            {
                // Invocation works on a copy taken under the lock, so handlers may register or
                // unregister during the loop without changing the list being enumerated.
                List<Delegate> handleCopy = new List<Delegate>();
                lock (this)
                {
                    handleCopy.AddRange(_rgHandler);
                }

                foreach (Delegate handler in handleCopy)
                {
                    // No exception is caught here, so an exception from a handler stops the
                    // remaining handlers and reaches the caller.
                    handler.DynamicInvoke(args);
                }
            }
        }

        protected override void _DisposeInternal()
        {
            lock (this)
            {
                _rgHandler.Clear();
            }
        }

        [fastJSON.Transient]
        private List<Delegate> _rgHandler = new List<Delegate>();
    }
}
