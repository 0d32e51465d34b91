/*
 * Enters the read or write lock and returns a LockExit that leaves that same lock mode on dispose,
 * for use in a using statement. The lock is entered before the LockExit exists.
 */
using Prisarix.Scaffolding;

namespace Galmeria.Utils
{
    public static class ReaderWriterLockSlimExtensions
    {
        #region Methods

        public static IDisposable UsingReadLock(this ReaderWriterLockSlim rwLock)
        {
            Guard.ThrowIf.Argument.IsNull(rwLock);
            rwLock.EnterReadLock();
            return new LockExit(rwLock.ExitReadLock);
        }

        public static IDisposable UsingWriteLock(this ReaderWriterLockSlim rwLock)
        {
            Guard.ThrowIf.Argument.IsNull(rwLock);
            rwLock.EnterWriteLock();
            return new LockExit(rwLock.ExitWriteLock);
        }

        #endregion
    }
}
