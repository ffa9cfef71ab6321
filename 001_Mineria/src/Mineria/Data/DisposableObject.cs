/*
 * Base for objects whose cleanup in _DisposeInternal must run at most once, whether it is started
 * by Dispose or by the finalizer.
 */
using System;

namespace Mineria.Data
{
    public abstract class DisposableObject : IDisposable
    {
        public DisposableObject()
        {
        }

        public bool IsDisposed
        {
            get {
                return _isDisposed;
            }
        }

        ~DisposableObject()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                lock (this)
                {
                    // The flag is checked again inside the lock so that two concurrent callers
                    // cannot both run cleanup.
                    if (!_isDisposed)
                    {
                        _isDisposed = true;

                        try
                        {
                            _DisposeInternal();
                        }
                        catch (Exception e)
                        {
                            DebugLog.LogErrorFormat(StringTable.Get2(1990701777), GetType().FullName);
                            DebugLog.LogException(e);
                        }
                    }
                }
            }
        }

        protected abstract void _DisposeInternal();

        protected bool _isDisposed = false;
    }
}
