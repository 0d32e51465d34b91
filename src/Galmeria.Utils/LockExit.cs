/*
 * Runs a given exit action when disposed, so a using block releases a lock even if its body
 * throws.
 */
namespace Galmeria.Utils
{
    internal sealed class LockExit : IDisposable
    {
        #region Fields

        private readonly Action _exitLock;

        #endregion

        #region Constructors

        public LockExit(Action exitLock)
        {
            _exitLock = exitLock;
        }

        #endregion

        #region Methods

        public void Dispose()
        {
            _exitLock();
        }

        #endregion
    }
}
