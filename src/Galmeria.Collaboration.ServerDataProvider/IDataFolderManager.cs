/*
 * Supplies the folder under which projects are kept.
 */
namespace Galmeria.Collaboration.ServerDataProvider
{
    public interface IDataFolderManager
    {
        #region Methods

        string GetDirectoryPath();

        #endregion
    }
}
