/*
 * Builds the error texts the project store returns, each naming the project, branch, commit or
 * transaction at fault by its name or id. Ids print as bare Guids through their ToString
 * overrides.
 */
using Galmeria.Collaboration.VCS;

namespace Galmeria.Collaboration.Server.Shared.Resources
{
    public static class Strings
    {
        #region Methods

        /// <summary>
        /// The tests compare refusals against these same methods, so the wording can change without
        /// breaking them.
        /// </summary>
        public static string ProjectWithNameAlreadyExists(string name)
        {
            return $"Project with name '{name}' already exists.";
        }

        public static string CantCreateProjectWithName(string name)
        {
            return $"Can't create project with name '{name}'.";
        }

        public static string UnknownTransactionWithId(TransactionId transactionId)
        {
            return $"Unknown transaction with id {transactionId}.";
        }

        public static string UnknownBranchWithIdInCommit(BranchId branchId, CommitId commitId)
        {
            return $"Unknown branch with id {branchId} in commit {commitId}.";
        }

        /// <summary>
        /// Takes the commit first and the parent second, while the message names the parent first.
        /// </summary>
        public static string UnknownCommitParentInCommit(CommitId commitId, CommitId parentId)
        {
            return $"Unknown parent {parentId} in commit {commitId}.";
        }

        public static string UnknownCommitSecondParentInCommit(CommitId commitId, CommitId secondParentId)
        {
            return $"Unknown second parent {secondParentId} in commit {commitId}.";
        }

        public static string UnknownTransactionIdInCommit(CommitId commitId, TransactionId transactionId)
        {
            return $"Unknown transaction with id {transactionId} in commit {commitId}.";
        }

        public static string CommitWithIdAlreadyExists(CommitId commitId)
        {
            return $"Commit with id {commitId} already exists.";
        }

        /// <summary>
        /// Names the branch by its name rather than its id, giving for example 'main' in the
        /// message.
        /// </summary>
        public static string CommitCreatesMultipleHeadsInBranch(string branchName)
        {
            return $"Commit creates multiple heads in branch '{branchName}'.";
        }

        #endregion
    }
}
