/*
 * Tests the project store end to end on real files, each test in its own temporary root with a
 * data folder inside. A test often disposes one provider and builds another on the same folder to
 * check what was saved. All providers in a test share one fake logger, so logged errors can be
 * read back. Dispose deletes the root after each test.
 */
using Galmeria.Collaboration.Serialization;
using Galmeria.Collaboration.Server.Shared.Resources;
using Galmeria.Collaboration.VCS;
using Galmeria.DataStream;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Testing;
using Xunit;

namespace Galmeria.Collaboration.ServerDataProvider.Tests
{
    public sealed class ConcurrentProjectsProviderTests : IDisposable
    {
        #region Fields

        /// <summary>
        /// Each instance draws a new Guid, and xUnit builds one instance per test, so tests never
        /// share folders.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly FakeLogger<ConcurrentProjectsProvider> _logger = new();
        private readonly Branch _main = new(new BranchId(Guid.NewGuid()), "main");
        private readonly Branch _feature = new(new BranchId(Guid.NewGuid()), "feature");
        private readonly Transaction _first = new(new TransactionId(Guid.NewGuid()));
        private readonly Transaction _second = new(new TransactionId(Guid.NewGuid()));

        #endregion

        #region Tests

        [Fact]
        public void OpeningDataFolderLoadsProjectsAndLogsOneThatCannotBeLoaded()
        {
            // The block disposes the first provider so its files are closed before one of them is
            // overwritten.
            using (var provider = CreateProvider())
            {
                CreateProject(provider, "good");
                CreateProject(provider, "broken");
            }

            // Three bytes are fewer than the 16 that a branch's id alone needs, so this project's
            // branches cannot be read.
            File.WriteAllBytes(Path.Combine(DataFolder, "broken", "branches"), [1, 2, 3]);
            using var reopened = CreateProvider();
            // The broken project is left out of the list while the good one still loads.
            Assert.Equal(["good"], reopened.GetProjectsList());
            Assert.Equal(LogLevel.Error, _logger.LatestRecord.Level);
            Assert.Contains("broken", _logger.LatestRecord.Message);
        }

        [Fact]
        public void CreateProjectMakesItsFolderAndRefusesTakenOrOutsideNames()
        {
            using var provider = CreateProvider();
            CreateProject(provider, "demo");
            // A new project folder holds exactly the three data files. Order sorts the names so
            // the check does not depend on listing order.
            var files = Directory.GetFiles(Path.Combine(DataFolder, "demo")).Select(Path.GetFileName).Order();
            Assert.Equal(["branches", "commits", "transactions"], files);
            Assert.False(provider.CreateProject("demo", out var error));
            Assert.Equal(Strings.ProjectWithNameAlreadyExists("demo"), error);
            // A plain file named file now stands where a project folder would go.
            File.WriteAllText(Path.Combine(DataFolder, "file"), "");
            // Empty, escaping, nested and file-occupied names must all be refused.
            foreach (var name in new[] { "", "../x", "a/b", "file" })
            {
                Assert.False(provider.CreateProject(name, out error));
                Assert.Equal(Strings.CantCreateProjectWithName(name), error);
            }

            Assert.Equal([Path.Combine(DataFolder, "demo")], Directory.GetDirectories(DataFolder));
            // ../x would resolve to _root/x, so _root must still hold only the data folder.
            Assert.Equal([DataFolder], Directory.GetDirectories(_root));
        }

        [Fact]
        public void ProjectsAreListedAndFoundByName()
        {
            using var provider = CreateProvider();
            CreateProject(provider, "a");
            Assert.Equal(["a"], provider.GetProjectsList());
            Assert.True(provider.TryGetProjectVCSProvider("a", out _));
            Assert.False(provider.TryGetProjectVCSProvider("b", out _));
        }

        [Fact]
        public void AddBranchesStoresNewBranchesAndSkipsKnownIds()
        {
            using (var provider = CreateProvider())
            {
                var project = CreateProject(provider, "demo");
                project.AddBranches([_main]);
                // The renamed copy keeps _main's id, so it is skipped. Record equality compares
                // names too, so the check proves the name stays main.
                project.AddBranches([_main with { BranchName = "renamed" }, _feature]);
                Assert.Equal([_main, _feature], project.GetBranches());
            }

            // A reopened provider must load the same branches in the same order.
            using var reopened = CreateProvider();
            Assert.True(reopened.TryGetProjectVCSProvider("demo", out var reopenedProject));
            Assert.Equal([_main, _feature], reopenedProject.GetBranches());
        }

        [Fact]
        public void AddTransactionsStoresThemWithTheirSerializedSizes()
        {
            using var provider = CreateProvider();
            var project = CreateProject(provider, "demo");
            project.AddTransactions([_first, _second]);
            Assert.True(project.TryGetTransaction(_second.Id, out var transaction, out _));
            Assert.Equal(_second, transaction);
            Assert.True(project.TryGetTransactionSerializedSize(_second.Id, out var size, out _));
            // 16 bytes is one Guid, the whole of a serialized transaction.
            Assert.Equal(16, size);
            var unknownId = new TransactionId(Guid.NewGuid());
            // An unknown id fails both lookups with the same message.
            Assert.False(project.TryGetTransaction(unknownId, out _, out var error));
            Assert.Equal(Strings.UnknownTransactionWithId(unknownId), error);
            Assert.False(project.TryGetTransactionSerializedSize(unknownId, out _, out error));
            Assert.Equal(Strings.UnknownTransactionWithId(unknownId), error);
        }

        [Fact]
        public void TryAddCommitsStoresValidBatchAndRefusesInvalidOneWhole()
        {
            using var provider = CreateProvider();
            var project = CreateProject(provider, "demo");
            var commits = AddHistory(project);
            Assert.Equal(commits, project.GetCommits());
            // AddHistory returns root, side and merge in that order.
            var (root, merge) = (commits[0], commits[2]);
            // next continues main from its head, merge, and is valid alone. Pairing it with each
            // bad commit shows that the whole batch is refused.
            var next = new Commit(NewCommitId(), _main.Id, merge.Id, null, []);
            var id = NewCommitId();
            var unknownBranchId = new BranchId(Guid.NewGuid());
            var unknownCommitId = NewCommitId();
            var unknownTransactionId = new TransactionId(Guid.NewGuid());
            // Each case has one fault. Several take next as parent, so a parent may come earlier
            // in the same batch. The last case takes root as parent on main, where merge already
            // does, which would make two heads.
            var refusals = new (Commit Commit, string Error)[]
            {
                (new(id, unknownBranchId, next.Id, null, []), Strings.UnknownBranchWithIdInCommit(unknownBranchId, id)),
                (new(id, _main.Id, unknownCommitId, null, []), Strings.UnknownCommitParentInCommit(id, unknownCommitId)),
                (
                    new(id, _main.Id, next.Id, unknownCommitId, []),
                    Strings.UnknownCommitSecondParentInCommit(id, unknownCommitId)
                ),
                (
                    new(id, _main.Id, next.Id, null, [unknownTransactionId]),
                    Strings.UnknownTransactionIdInCommit(id, unknownTransactionId)
                ),
                (root, Strings.CommitWithIdAlreadyExists(root.Id)),
                (new(id, _main.Id, root.Id, null, []), Strings.CommitCreatesMultipleHeadsInBranch("main")),
            };
            foreach (var (commit, expectedError) in refusals)
            {
                Assert.False(project.TryAddCommits(new List<Commit> { next, commit }, out var error));
                Assert.Equal(expectedError, error);
                // A refused batch stores nothing, not even next.
                Assert.Equal(commits, project.GetCommits());
            }
        }

        [Fact]
        public void ReopenedProviderHasTheSameProjectsAndHeads()
        {
            List<Commit> commits;
            using (var provider = CreateProvider())
            {
                commits = AddHistory(CreateProject(provider, "demo"));
            }

            using var reopened = CreateProvider();
            Assert.True(reopened.TryGetProjectVCSProvider("demo", out var project));
            Assert.Equal([_main, _feature], project.GetBranches());
            // Record equality compares TransactionsIds by reference, and commits read from disk
            // carry new lists, so both sides are compared as flattened strings.
            Assert.Equal(commits.Select(Flatten), project.GetCommits().Select(Flatten));
            Assert.True(project.TryGetTransactionSerializedSize(_second.Id, out var size, out _));
            Assert.Equal(16, size);
            // side already descends from root on feature, so this fork would give feature a second
            // head. Its refusal after reopening shows that heads are rebuilt on load.
            var fork = new Commit(NewCommitId(), _feature.Id, commits[0].Id, null, []);
            Assert.False(project.TryAddCommits(new List<Commit> { fork }, out var error));
            Assert.Equal(Strings.CommitCreatesMultipleHeadsInBranch("feature"), error);
            // Extending main from its head, merge, is still accepted.
            var next = new Commit(NewCommitId(), _main.Id, commits[2].Id, null, []);
            Assert.True(project.TryAddCommits(new List<Commit> { next }, out error), error);
        }

        [Fact]
        public void DisposeClosesFilesAndLaterCallsThrow()
        {
            var provider = CreateProvider();
            var project = CreateProject(provider, "demo");
            provider.Dispose();
            foreach (var file in Directory.GetFiles(Path.Combine(DataFolder, "demo")))
            {
                // Opening with FileShare.None would fail if the provider still held the file.
                using var _ = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }

            // Both the provider and the project it handed out must refuse use after disposal.
            Assert.Throws<ObjectDisposedException>(() => provider.GetProjectsList());
            Assert.Throws<ObjectDisposedException>(() => project.GetBranches());
        }

        [Fact]
        public void DataFolderIsCreatedWhenMissingOrReportedWhenItCannotBe()
        {
            using (CreateProvider())
            {
                // Building a provider creates the missing data folder.
                Assert.True(Directory.Exists(DataFolder));
            }

            var fileFolder = Path.Combine(DataFolder, "file");
            File.WriteAllText(fileFolder, "");
            // A folder cannot be created under a plain file, so the manager must report a
            // DataFolderException.
            var manager = new DataFolderManager(Path.Combine(fileFolder, "data"));
            Assert.Throws<DataFolderException>(() => manager.GetDirectoryPath());
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sits one level below _root so the outside-name test can check that nothing appears
        /// beside it.
        /// </summary>
        private string DataFolder => Path.Combine(_root, "data");

        /// <summary>
        /// Every provider in a test uses the same folder and logger, so reopening reads what
        /// earlier ones wrote.
        /// </summary>
        private ConcurrentProjectsProvider CreateProvider()
        {
            return new ConcurrentProjectsProvider(
                new DataFolderManager(DataFolder),
                new BranchesSerializer(),
                new CommitsSerializer(),
                new TransactionsSerializer(),
                new ConcurrentBinaryDataStreamFactory(),
                _logger
            );
        }

        private static IConcurrentProjectVCSProvider CreateProject(ConcurrentProjectsProvider provider, string name)
        {
            // The error text becomes the assertion message if creation fails.
            Assert.True(provider.CreateProject(name, out var error), error);
            Assert.True(provider.TryGetProjectVCSProvider(name, out var project));
            return project;
        }

        /// <summary>
        /// Adds both branches and both transactions in one batch. The commits are root on main,
        /// side on feature from root, and merge on main joining root and side.
        /// </summary>
        private List<Commit> AddHistory(IConcurrentProjectVCSProvider project)
        {
            project.AddBranches([_main, _feature]);
            project.AddTransactions([_first, _second]);
            var root = new Commit(NewCommitId(), _main.Id, CommitId.EmptyId, null, [_first.Id, _second.Id]);
            var side = new Commit(NewCommitId(), _feature.Id, root.Id, null, []);
            var merge = new Commit(NewCommitId(), _main.Id, root.Id, side.Id, [_second.Id]);
            var commits = new List<Commit> { root, side, merge };
            // side and merge name parents from earlier in the same list.
            Assert.True(project.TryAddCommits(commits, out var error), error);
            return commits;
        }

        private static CommitId NewCommitId()
        {
            return new CommitId(Guid.NewGuid());
        }

        private static string Flatten(Commit commit)
        {
            // Interpolating a null SecondParentId yields an empty field.
            return $"{commit.Id} {commit.BranchId} {commit.ParentId} {commit.SecondParentId} "
                + string.Join(",", commit.TransactionsIds);
        }

        public void Dispose()
        {
            // Deletes the whole temporary root recursively after each test.
            if (Directory.Exists(_root))
            {
                Directory.Delete(_root, true);
            }
        }

        #endregion
    }
}
