/*
 * Access to one project's branches, commits and transactions. The tests expect branches with known
 * ids to be skipped and unknown transactions to give an error text. They also expect a commit
 * batch to be stored whole or refused whole with one error text.
 */
using System.Diagnostics.CodeAnalysis;
using Galmeria.Collaboration.VCS;
using Prisarix.Collections.WriteProtected.ReadOnly.List;

namespace Galmeria.Collaboration.ServerDataProvider
{
    public interface IConcurrentProjectVCSProvider
    {
        #region Methods

        IReadOnlyList<Branch> GetBranches();

        IReadOnlyList<Commit> GetCommits();

        bool TryGetTransaction(
            TransactionId transactionId,
            [NotNullWhen(true)] out Transaction? transaction,
            [NotNullWhen(false)] out string? errorDescription
        );

        bool TryGetTransactionSerializedSize(
            TransactionId transactionId,
            [NotNullWhen(true)] out long? serializedSize,
            [NotNullWhen(false)] out string? errorDescription
        );

        void AddBranches(IEnumerable<Branch> branches);

        void AddTransactions(IEnumerable<Transaction> transactions);

        bool TryAddCommits(ReadOnlyList<Commit> commits, [NotNullWhen(false)] out string? errorDescription);

        #endregion
    }
}
