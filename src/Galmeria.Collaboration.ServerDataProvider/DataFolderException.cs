/*
 * Exception for data-folder failures whose description must not be null.
 */
using Prisarix.Scaffolding;

namespace Galmeria.Collaboration.ServerDataProvider
{
    public sealed class DataFolderException : Exception
    {
        #region Constructors

        public DataFolderException(string errorDescription) : base(errorDescription)
        {
            Guard.ThrowIf.Argument.IsNull(errorDescription);
        }

        #endregion
    }
}
