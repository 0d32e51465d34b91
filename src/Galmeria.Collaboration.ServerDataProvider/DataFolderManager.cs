/*
 * Holds the data folder path and creates the folder, when it is missing, each time the path is
 * asked for.
 */
using Prisarix.Scaffolding;

namespace Galmeria.Collaboration.ServerDataProvider
{
    public sealed class DataFolderManager : IDataFolderManager
    {
        #region Fields

        private readonly string _directoryPath;

        #endregion

        #region Constructors

        public DataFolderManager(string directoryPath)
        {
            Guard.ThrowIf.Argument.IsNull(directoryPath);
            _directoryPath = directoryPath;
        }

        #endregion

        #region Methods

        public string GetDirectoryPath()
        {
            try
            {
                Directory.CreateDirectory(_directoryPath);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                // An IO or access failure becomes a DataFolderException naming the folder. A path
                // whose parent is a plain file is one such failure.
                throw new DataFolderException($"Data folder {_directoryPath} cannot be created. Message: {e.Message}");
            }

            return _directoryPath;
        }

        #endregion
    }
}
