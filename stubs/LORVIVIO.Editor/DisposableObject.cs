// Stand-in for LORVIVIO.Editor.DisposableObject (maker's editor framework, not available).
using System;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Base of objects that release something when disposed; DisposeManagedResources runs once,
    /// on the first Dispose.
    /// </summary>
    public abstract class DisposableObject : IDisposable
    {
        private bool _disposed;

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            DisposeManagedResources();
        }

        protected virtual void DisposeManagedResources()
        {
        }
    }
}
