/*
 * Creates a data stream over the file at a given path.
 */
namespace Galmeria.DataStream
{
    public interface IConcurrentBinaryDataStreamFactory
    {
        #region Methods

        IDataStream CreateDataStream(string path, bool readOnly);

        #endregion
    }
}
