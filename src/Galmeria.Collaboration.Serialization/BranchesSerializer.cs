/*
 * Writes a branch as its id followed by its name, and reads the two back in the same order.
 */
using Galmeria.Collaboration.VCS;
using Galmeria.DataStream;
using Prisarix.Scaffolding;

namespace Galmeria.Collaboration.Serialization
{
    public sealed class BranchesSerializer : IBranchesSerializer
    {
        #region Methods

        public void Serialize(IDataStream dataStream, Branch branch)
        {
            Guard.ThrowIf.Argument.IsNull(dataStream);
            Guard.ThrowIf.Argument.IsNull(branch);
            dataStream.WriteGuid(branch.Id.Value);
            dataStream.WriteString(branch.BranchName);
        }

        public Branch Deserialize(IDataStream dataStream)
        {
            Guard.ThrowIf.Argument.IsNull(dataStream);
            // C# evaluates arguments left to right, so the Guid is read before the name, matching
            // Serialize.
            return new Branch(new BranchId(dataStream.ReadGuid()), dataStream.ReadString());
        }

        #endregion
    }
}
