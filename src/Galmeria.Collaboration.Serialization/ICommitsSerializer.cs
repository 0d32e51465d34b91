/*
 * Contract for writing one commit to a data stream and reading it back.
 */
using Galmeria.Collaboration.VCS;
using Galmeria.DataStream;

namespace Galmeria.Collaboration.Serialization
{
    public interface ICommitsSerializer
    {
        #region Methods

        void Serialize(IDataStream dataStream, Commit commit);

        Commit Deserialize(IDataStream dataStream);

        #endregion
    }
}
