// Stands in for the Prisarix library, which no package registry serves: only the members this project calls.
namespace Prisarix.Scaffolding
{
    public abstract class Disposable : IDisposable
    {
        #region Fields

        private int _isDisposed;

        #endregion

        #region Methods

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _isDisposed, 1) == 0)
            {
                FreeManagedResources();
            }
        }

        protected void ThrowIfDisposed()
        {
            ObjectDisposedException.ThrowIf(Volatile.Read(ref _isDisposed) == 1, this);
        }

        protected abstract void FreeManagedResources();

        #endregion
    }
}
