/*
 * A commit: its branch, first parent, optional second parent and transaction ids.
 */
namespace Galmeria.Collaboration.VCS
{
    public sealed record Commit(
        CommitId Id,
        BranchId BranchId,
        CommitId ParentId,
        CommitId? SecondParentId,
        IReadOnlyList<TransactionId> TransactionsIds
    );
}
