/*
 * Writes a commit as its id, branch id and first parent, then a flag for the optional second
 * parent, then a count and the transaction ids. Deserialize reads the same fields in the same
 * order.
 */
using Galmeria.Collaboration.VCS;
using Galmeria.DataStream;
using Prisarix.Scaffolding;

namespace Galmeria.Collaboration.Serialization
{
    public sealed class CommitsSerializer : ICommitsSerializer
    {
        #region Methods

        public void Serialize(IDataStream dataStream, Commit commit)
        {
            Guard.ThrowIf.Argument.IsNull(dataStream);
            Guard.ThrowIf.Argument.IsNull(commit);
            dataStream.WriteGuid(commit.Id.Value);
            dataStream.WriteGuid(commit.BranchId.Value);
            dataStream.WriteGuid(commit.ParentId.Value);
            // The flag tells Deserialize whether a second parent Guid follows. With
            // FileDataStream, a commit without one and with two transactions takes 3×16 + 1 + 4 +
            // 2×16 = 85 bytes.
            dataStream.WriteBoolean(commit.SecondParentId != null);
            if (commit.SecondParentId != null)
            {
                dataStream.WriteGuid(commit.SecondParentId.Value);
            }

            dataStream.WriteInt32(commit.TransactionsIds.Count);
            foreach (var transactionId in commit.TransactionsIds)
            {
                dataStream.WriteGuid(transactionId.Value);
            }
        }

        public Commit Deserialize(IDataStream dataStream)
        {
            Guard.ThrowIf.Argument.IsNull(dataStream);
            var id = new CommitId(dataStream.ReadGuid());
            var branchId = new BranchId(dataStream.ReadGuid());
            // The first parent is always present in the stream, for root commits too.
            var parentId = new CommitId(dataStream.ReadGuid());
            var secondParentId = dataStream.ReadBoolean() ? new CommitId(dataStream.ReadGuid()) : null;
            var transactionsCount = dataStream.ReadInt32();
            var transactionsIds = new List<TransactionId>();
            for (var i = 0; i < transactionsCount; i++)
            {
                transactionsIds.Add(new TransactionId(dataStream.ReadGuid()));
            }

            return new Commit(id, branchId, parentId, secondParentId, transactionsIds);
        }

        #endregion
    }
}
