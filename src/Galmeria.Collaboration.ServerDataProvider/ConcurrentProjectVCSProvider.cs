/*
 * Holds one project's version history (branches, commits and transactions) in memory and keeps
 * each kind in its own data stream under the project directory. The constructor reads all three
 * streams back to rebuild the dictionaries and records each transaction's serialized byte length.
 * It then derives one head commit per branch and refuses to load if any branch ends up with
 * several heads. Reads take a shared lock and return copies. Adds take the exclusive lock, write
 * new records at the stream position, update the dictionaries and flush. A commit batch is fully
 * validated and head-checked before anything is written, so a rejected batch changes neither
 * memory nor the stream.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Galmeria.Collaboration.Serialization;
using Galmeria.DataStream;
using Prisarix.Scaffolding;
using Galmeria.Utils;
using Galmeria.Collaboration.VCS;
using Prisarix.Collections.WriteProtected.ReadOnly.List;
using Galmeria.Collaboration.Server.Shared.Resources;

namespace Galmeria.Collaboration.ServerDataProvider
{
    public sealed class ConcurrentProjectVCSProvider : Disposable, IConcurrentProjectVCSProvider
    {
        #region Fields

        /// <summary>
        /// One lock guards every dictionary and stream below. Readers share it, while each add
        /// holds it exclusively so that serialization, size bookkeeping and dictionary updates
        /// happen as one step.
        /// </summary>
        private readonly ReaderWriterLockSlim _rwLock = new();
        /// <summary>
        /// Current tip commit of each branch, written only by TryUpdateBranchesHeads after a
        /// successful check. A branch with no commits has no entry.
        /// </summary>
        private readonly Dictionary<BranchId, CommitId> _heads = new();
        private readonly Dictionary<BranchId, Branch> _branches = new();
        private readonly Dictionary<CommitId, Commit> _commits = new();
        /// <summary>
        /// Commits in the order they were loaded or accepted, which matches their order in the
        /// commits stream. GetCommits returns them in this order.
        /// </summary>
        private readonly List<Commit> _commitsInNaturalOrder = new();
        private readonly Dictionary<TransactionId, Transaction> _transactions = new();
        /// <summary>
        /// Number of bytes each transaction occupies in the transactions stream, measured as the
        /// change in stream position across its record.
        /// </summary>
        private readonly Dictionary<TransactionId, long> _transactionSerializedSizes = new();
        private readonly IBranchesSerializer _branchesSerializer;
        private readonly ICommitsSerializer _commitsSerializer;
        private readonly ITransactionsSerializer _transactionsSerializer;
        private readonly IDataStream _branchesDataStream;
        private readonly IDataStream _commitsDataStream;
        private readonly IDataStream _transactionsDataStream;
        private const string BranchesFile = "branches";
        private const string CommitsFile = "commits";
        private const string TransactionsFile = "transactions";

        #endregion

        #region Constructors

        public ConcurrentProjectVCSProvider(
            string directory,
            IBranchesSerializer branchesSerializer,
            ICommitsSerializer commitsSerializer,
            ITransactionsSerializer transactionsSerializer,
            IConcurrentBinaryDataStreamFactory dataStreamFactory
        )
        {
            Guard.ThrowIf.Argument.IsNull(dataStreamFactory);
            Guard.ThrowIf.Argument.IsNull(transactionsSerializer);
            Guard.ThrowIf.Argument.IsNull(commitsSerializer);
            Guard.ThrowIf.Argument.IsNull(branchesSerializer);
            Guard.ThrowIf.Argument.IsNull(directory);
            _branchesSerializer = branchesSerializer;
            _commitsSerializer = commitsSerializer;
            _transactionsSerializer = transactionsSerializer;
            _branchesDataStream = dataStreamFactory.CreateDataStream(Path.Combine(directory, BranchesFile), false);
            _commitsDataStream = dataStreamFactory.CreateDataStream(Path.Combine(directory, CommitsFile), false);
            _transactionsDataStream = dataStreamFactory.CreateDataStream(
                Path.Combine(directory, TransactionsFile),
                false
            );
            // Records are read one after another until the position reaches the end. A repeated id
            // in a stream makes Add throw, which fails the constructor.
            while (_branchesDataStream.Position != _branchesDataStream.Length)
            {
                var branch = _branchesSerializer.Deserialize(_branchesDataStream);
                _branches.Add(branch.Id, branch);
            }

            while (_commitsDataStream.Position != _commitsDataStream.Length)
            {
                var commit = _commitsSerializer.Deserialize(_commitsDataStream);
                _commits.Add(commit.Id, commit);
                _commitsInNaturalOrder.Add(commit);
            }

            // Each size is the distance from the end of the previous record. For example, records
            // ending at positions 120 and 300 after a start of 0 get sizes 120 and 180.
            var lastPosition = _transactionsDataStream.Position;
            while (_transactionsDataStream.Position != _transactionsDataStream.Length)
            {
                var transaction = _transactionsSerializer.Deserialize(_transactionsDataStream);
                _transactions.Add(transaction.Id, transaction);
                var transactionSerializedSize = _transactionsDataStream.Position - lastPosition;
                _transactionSerializedSizes.Add(transaction.Id, transactionSerializedSize);
                lastPosition = _transactionsDataStream.Position;
            }

            // Heads are rebuilt from an empty table over the whole stored history. A commit stored
            // before its parent on the same branch leaves both as heads and makes the project fail
            // to load.
            if (!TryUpdateBranchesHeads(_commitsInNaturalOrder, out var errorDescription))
            {
                throw new InvalidOperationException($"Project {directory} is broken, {errorDescription}");
            }
        }

        #endregion

        #region Methods

        #region Public methods

        public IReadOnlyList<Branch> GetBranches()
        {
            ThrowIfDisposed();
            using var _ = _rwLock.UsingReadLock();
            // The immutable copy stays valid after the lock is released. Its order is the
            // dictionary's enumeration order.
            return _branches.Select(pair => pair.Value).ToImmutableArray();
        }

        public IReadOnlyList<Commit> GetCommits()
        {
            ThrowIfDisposed();
            using var _ = _rwLock.UsingReadLock();
            // A new list is returned, so commits added later do not show up in the caller's
            // result.
            return _commitsInNaturalOrder.ToList();
        }

        public bool TryGetTransaction(
            TransactionId transactionId,
            [NotNullWhen(true)] out Transaction? transaction,
            [NotNullWhen(false)] out string? errorDescription
        )
        {
            ThrowIfDisposed();
            Guard.ThrowIf.Argument.IsNull(transactionId);
            using var _ = _rwLock.UsingReadLock();
            if (_transactions.TryGetValue(transactionId, out transaction))
            {
                errorDescription = null;
                return true;
            }

            errorDescription = Strings.UnknownTransactionWithId(transactionId);
            return false;
        }

        public bool TryGetTransactionSerializedSize(
            TransactionId transactionId,
            [NotNullWhen(true)] out long? serializedSize,
            [NotNullWhen(false)] out string? errorDescription
        )
        {
            ThrowIfDisposed();
            Guard.ThrowIf.Argument.IsNull(transactionId);
            using var _ = _rwLock.UsingReadLock();
            // The size is passed out as a nullable long so that the NotNullWhen(true) contract can
            // be met with null on failure.
            if (_transactionSerializedSizes.TryGetValue(transactionId, out var size))
            {
                serializedSize = size;
                errorDescription = null;
                return true;
            }

            serializedSize = null;
            errorDescription = Strings.UnknownTransactionWithId(transactionId);
            return false;
        }

        public void AddBranches(IEnumerable<Branch> branches)
        {
            ThrowIfDisposed();
            Guard.ThrowIf.Argument.IsNull(branches);
            using var _ = _rwLock.UsingWriteLock();
            // Ids already known, whether stored earlier or earlier in this batch, are skipped
            // silently. Sending a branch again therefore writes nothing.
            foreach (var branch in branches)
            {
                if (!_branches.ContainsKey(branch.Id))
                {
                    _branchesSerializer.Serialize(_branchesDataStream, branch);
                    _branches.Add(branch.Id, branch);
                }
            }

            // Flushed once per batch, after all records are written.
            _branchesDataStream.Flush();
        }

        public void AddTransactions(IEnumerable<Transaction> transactions)
        {
            ThrowIfDisposed();
            Guard.ThrowIf.Argument.IsNull(transactions);
            using var _ = _rwLock.UsingWriteLock();
            // The first new record's size is measured from the current position, which after
            // loading is the stream's end. The start moves only after a write, so skipped
            // duplicates add nothing to the next size.
            var startPosition = _transactionsDataStream.Position;
            foreach (var transaction in transactions)
            {
                if (!_transactions.ContainsKey(transaction.Id))
                {
                    _transactionsSerializer.Serialize(_transactionsDataStream, transaction);
                    var transactionSerializedSize = _transactionsDataStream.Position - startPosition;
                    _transactionSerializedSizes.Add(transaction.Id, transactionSerializedSize);
                    startPosition = _transactionsDataStream.Position;
                    _transactions.Add(transaction.Id, transaction);
                }
            }

            _transactionsDataStream.Flush();
        }

        public bool TryAddCommits(
            ReadOnlyList<Commit> commits,
            [NotNullWhen(false)] out string? errorDescription
        )
        {
            ThrowIfDisposed();
            // Rejects a default-constructed ReadOnlyList struct.
            Guard.ThrowIf.Argument.IsStructNotInitialized(commits.IsValid);
            using var _ = _rwLock.UsingWriteLock();
            // This working copy grows as the batch is checked. A commit may therefore name a
            // parent that comes earlier in the same batch, but not one that comes later, and a
            // repeated id within the batch is caught.
            var knownCommitIds = new HashSet<CommitId>(_commits.Keys);
            foreach (var commit in commits)
            {
                if (!_branches.ContainsKey(commit.BranchId))
                {
                    errorDescription = Strings.UnknownBranchWithIdInCommit(
                        commit.BranchId, commit.Id);
                    return false;
                }

                // EmptyId marks a root commit, which has no first parent to check.
                if (!commit.ParentId.Equals(CommitId.EmptyId) && !knownCommitIds.Contains(commit.ParentId))
                {
                    errorDescription = Strings.UnknownCommitParentInCommit(commit.Id, commit.ParentId);
                    return false;
                }

                // A null second parent means the commit is not a merge.
                if (commit.SecondParentId != null && !knownCommitIds.Contains(commit.SecondParentId))
                {
                    errorDescription = Strings.UnknownCommitSecondParentInCommit(
                        commit.Id, commit.SecondParentId);
                    return false;
                }

                // Yields null only when every listed transaction is already stored, so
                // transactions must be added before the commits that use them.
                var unknownTransactionId = commit.TransactionsIds.FirstOrDefault(id => !_transactions.ContainsKey(id));
                if (unknownTransactionId != null)
                {
                    errorDescription = Strings.UnknownTransactionIdInCommit(
                        commit.Id, unknownTransactionId);
                    return false;
                }

                if (!knownCommitIds.Add(commit.Id))
                {
                    errorDescription = Strings.CommitWithIdAlreadyExists(commit.Id);
                    return false;
                }
            }

            // The head check runs after every per-commit check but before any write. If it fails,
            // neither _heads nor the stream has changed.
            if (!TryUpdateBranchesHeads(commits, out errorDescription))
            {
                return false;
            }

            // Commits are written only after all validation has passed, which keeps the stream,
            // _commits and _commitsInNaturalOrder in step.
            foreach (var commit in commits)
            {
                _commitsSerializer.Serialize(_commitsDataStream, commit);
                _commits.Add(commit.Id, commit);
                _commitsInNaturalOrder.Add(commit);
            }

            _commitsDataStream.Flush();
            return true;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Works on a copy that maps each branch to a set of candidate heads. Each commit removes
        /// both its parents from its own branch's set and adds itself. For example, with branch b
        /// at head A, commit B (parent A) gives {B}, and a further C (parent A) gives {B, C}, which
        /// is rejected. A parent on another branch removes nothing there, so a new branch starts
        /// with its own single head. _heads is changed only when every set ends with exactly one
        /// element.
        /// </summary>
        private bool TryUpdateBranchesHeads(
            ReadOnlyList<Commit> commits,
            [NotNullWhen(false)][Localizable(false)] out string? errorDescription
        )
        {
            var heads = _heads.ToDictionary(
                pair => pair.Key,
                pair => new HashSet<CommitId> { pair.Value }
            );
            foreach (var commit in commits)
            {
                if (!heads.TryGetValue(commit.BranchId, out var headsCommitIds))
                {
                    headsCommitIds = new HashSet<CommitId>();
                    heads.Add(commit.BranchId, headsCommitIds);
                }

                // Removing EmptyId or a null second parent finds nothing and has no effect.
                headsCommitIds.Remove(commit.ParentId);
                headsCommitIds.Remove(commit.SecondParentId);
                headsCommitIds.Add(commit.Id);
            }

            var branchIdWithMultipleHeads = heads.Where(pair => pair.Value.Count > 1)
                .Select(pair => pair.Key)
                .FirstOrDefault();
            if (branchIdWithMultipleHeads != null)
            {
                var branchName = _branches[branchIdWithMultipleHeads].BranchName;
                errorDescription = Strings.CommitCreatesMultipleHeadsInBranch(branchName);
                return false;
            }

            // Single cannot fail here. Sets with more than one element were rejected above, and
            // every set a commit touched had that commit added last, so none is empty.
            foreach (var (branchId, commitId) in heads.Select(pair => (pair.Key, pair.Value.Single())))
            {
                _heads[branchId] = commitId;
            }

            errorDescription = null;
            return true;
        }

        #endregion

        #endregion

        #region Overridden methods

        /// <summary>
        /// Disposes the three data streams this provider owns.
        /// </summary>
        protected override void FreeManagedResources()
        {
            _branchesDataStream.Dispose();
            _commitsDataStream.Dispose();
            _transactionsDataStream.Dispose();
        }

        #endregion
    }
}
