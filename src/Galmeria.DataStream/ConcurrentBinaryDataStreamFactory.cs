/*
 * Hands out a new file-backed data stream for each path asked for, and refuses a null path.
 */
using Prisarix.Scaffolding;

namespace Galmeria.DataStream
{
    public sealed class ConcurrentBinaryDataStreamFactory : IConcurrentBinaryDataStreamFactory
    {
        #region Methods

        public IDataStream CreateDataStream(string path, bool readOnly)
        {
            Guard.ThrowIf.Argument.IsNull(path);
            return new FileDataStream(path, readOnly);
        }

        #endregion
    }
}
