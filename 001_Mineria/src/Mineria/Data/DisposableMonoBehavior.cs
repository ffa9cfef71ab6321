/*
 * Gives a MonoBehaviour run-once disposal: Dispose sets _isDisposed under a lock before calling
 * the subclass's _DisposeInternal, and the finalizer also calls Dispose.
 */
using System;
using UnityEngine;

namespace Mineria.Data
{
    public abstract class DisposableMonoBehavior : MonoBehaviour, IDisposable
    {
        public DisposableMonoBehavior()
        {
        }

        ~DisposableMonoBehavior()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                lock (this)
                {
                    if (!_isDisposed)
                    {
                        // The flag is set before cleanup, so a reentrant Dispose returns at once.
                        _isDisposed = true;
                        _DisposeInternal();
                    }
                }
            }
        }

        protected abstract void _DisposeInternal();

        protected bool _isDisposed = false;
    }
}
