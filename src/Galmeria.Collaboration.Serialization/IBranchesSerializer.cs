/*
 * Contract for writing one branch to a data stream and reading it back.
 */
using Galmeria.Collaboration.VCS;
using Galmeria.DataStream;

namespace Galmeria.Collaboration.Serialization
{
    public interface IBranchesSerializer
    {
        #region Methods

        void Serialize(IDataStream dataStream, Branch branch);

        Branch Deserialize(IDataStream dataStream);

        #endregion
    }
}
