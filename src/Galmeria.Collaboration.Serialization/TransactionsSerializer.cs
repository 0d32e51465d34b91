/*
 * Stores a transaction as nothing but its id, so each record is one 16-byte Guid.
 */
using Galmeria.Collaboration.VCS;
using Galmeria.DataStream;
using Prisarix.Scaffolding;

namespace Galmeria.Collaboration.Serialization
{
    public sealed class TransactionsSerializer : ITransactionsSerializer
    {
        #region Methods

        public void Serialize(IDataStream dataStream, Transaction transaction)
        {
            Guard.ThrowIf.Argument.IsNull(dataStream);
            Guard.ThrowIf.Argument.IsNull(transaction);
            dataStream.WriteGuid(transaction.Id.Value);
        }

        /// <summary>
        /// Reads exactly the one Guid that Serialize wrote, which is why the tests expect a stored
        /// size of 16 bytes.
        /// </summary>
        public Transaction Deserialize(IDataStream dataStream)
        {
            Guard.ThrowIf.Argument.IsNull(dataStream);
            return new Transaction(new TransactionId(dataStream.ReadGuid()));
        }

        #endregion
    }
}
