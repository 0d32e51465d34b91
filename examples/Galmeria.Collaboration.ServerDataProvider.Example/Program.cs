/*
 * Opens the projects store in the folder named by the first argument and ensures a project named
 * by the second exists. It then adds a branch, transactions and commits, offers a fork, and prints
 * the results.
 */
using Galmeria.Collaboration.Serialization;
using Galmeria.Collaboration.ServerDataProvider;
using Galmeria.Collaboration.VCS;
using Galmeria.DataStream;
using Microsoft.Extensions.Logging;

using var loggerFactory = LoggerFactory.Create(builder => builder.AddConsole());
using var provider = new ConcurrentProjectsProvider(
    new DataFolderManager(args[0]),
    new BranchesSerializer(),
    new CommitsSerializer(),
    new TransactionsSerializer(),
    new ConcurrentBinaryDataStreamFactory(),
    loggerFactory.CreateLogger<ConcurrentProjectsProvider>()
);
// A refusal here is only printed, and the run goes on with the existing project. An earlier run
// having created the project is one cause.
if (!provider.CreateProject(args[1], out var error))
{
    Console.WriteLine(error);
}

if (!provider.TryGetProjectVCSProvider(args[1], out var project))
{
    return 1;
}

// Names follow the branch count, so a project that already has two branches gets branch-3.
var branch = new Branch(new BranchId(Guid.NewGuid()), $"branch-{project.GetBranches().Count + 1}");
var transactions = new[] { new Transaction(new TransactionId(Guid.NewGuid())), new Transaction(new TransactionId(Guid.NewGuid())) };
var first = new Commit(new CommitId(Guid.NewGuid()), branch.Id, CommitId.EmptyId, null, [transactions[0].Id]);
var second = new Commit(new CommitId(Guid.NewGuid()), branch.Id, first.Id, null, [transactions[1].Id]);
// This commit shares its parent with second on the same branch, which would give the branch two
// heads.
var fork = new Commit(new CommitId(Guid.NewGuid()), branch.Id, first.Id, null, []);
project.AddBranches([branch]);
project.AddTransactions(transactions);
project.TryAddCommits(new List<Commit> { first, second }, out _);
if (!project.TryAddCommits(new List<Commit> { fork }, out error))
{
    Console.WriteLine($"Refused: {error}");
}

Console.WriteLine($"Projects: {string.Join(", ", provider.GetProjectsList())}");
foreach (var stored in project.GetBranches())
{
    Console.WriteLine($"Branch {stored.BranchName} {stored.Id}");
}

foreach (var commit in project.GetCommits())
{
    Console.WriteLine($"Commit {commit.Id} on {commit.BranchId}, parent {commit.ParentId}");
    foreach (var transactionId in commit.TransactionsIds)
    {
        project.TryGetTransactionSerializedSize(transactionId, out var size, out _);
        Console.WriteLine($"  transaction {transactionId}: {size} bytes");
    }
}

return 0;
