/*
 * Contract for writing one transaction to a data stream and reading it back in order.
 */
using Galmeria.Collaboration.VCS;
using Galmeria.DataStream;

namespace Galmeria.Collaboration.Serialization
{
    public interface ITransactionsSerializer
    {
        #region Methods

        void Serialize(IDataStream dataStream, Transaction transaction);

        Transaction Deserialize(IDataStream dataStream);

        #endregion
    }
}
