/*
 * Loads a version-history provider for each project directory under a data folder at start-up,
 * keyed by the directory's name, and hands them out by name. A directory whose provider throws
 * while loading is logged and left out, so one broken project does not stop the others. New
 * projects are accepted only under names that resolve to a direct child of the root folder. The
 * concurrent dictionary's TryAdd settles races between two callers creating the same name.
 * Disposing this provider disposes every project provider it holds.
 */
using Galmeria.Collaboration.Serialization;
using Galmeria.Core.Container.Attributes;
using Galmeria.Core.Container.LifetimeScopes;
using Galmeria.DataStream;
using Microsoft.Extensions.Logging;
using Prisarix.Scaffolding;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace Galmeria.Collaboration.ServerDataProvider
{
    /// <summary>
    /// One instance per matching application lifetime scope, so callers within that scope share the
    /// same loaded projects.
    /// </summary>
    [InstancePerMatchingLifetimeScope(typeof(IApplicationLifetimeTag))]
    public sealed class ConcurrentProjectsProvider : Disposable, IConcurrentProjectsProvider
    {
        #region Fields

        private readonly ConcurrentDictionary<string, ConcurrentProjectVCSProvider> _projectProviders = new();
        private readonly IBranchesSerializer _branchesSerializer;
        private readonly ICommitsSerializer _commitsSerializer;
        private readonly ITransactionsSerializer _transactionsSerializer;
        private readonly IConcurrentBinaryDataStreamFactory _dataStreamFactory;
        private readonly string _rootDirectory;

        #endregion

        #region Constructors

        public ConcurrentProjectsProvider(
            IDataFolderManager dataFolderManager,
            IBranchesSerializer branchesSerializer,
            ICommitsSerializer commitsSerializer,
            ITransactionsSerializer transactionsSerializer,
            IConcurrentBinaryDataStreamFactory dataStreamFactory,
            ILogger<ConcurrentProjectsProvider> logger
        )
        {
            Guard.ThrowIf.Argument.IsNull(dataFolderManager);
            Guard.ThrowIf.Argument.IsNull(logger);
            Guard.ThrowIf.Argument.IsNull(dataStreamFactory);
            Guard.ThrowIf.Argument.IsNull(transactionsSerializer);
            Guard.ThrowIf.Argument.IsNull(commitsSerializer);
            Guard.ThrowIf.Argument.IsNull(branchesSerializer);
            _branchesSerializer = branchesSerializer;
            _commitsSerializer = commitsSerializer;
            _transactionsSerializer = transactionsSerializer;
            _dataStreamFactory = dataStreamFactory;
            _rootDirectory = dataFolderManager.GetDirectoryPath();
            foreach (var directory in Directory.EnumerateDirectories(_rootDirectory))
            {
                Guard.ThrowIf.Variable.IsNull(directory);
                // The project name is the text after the last separator. For example,
                // "/data/projects/alpha" gives "alpha".
                var directoryName = directory[(directory.LastIndexOf(Path.DirectorySeparatorChar) + 1)..];
                try
                {
                    // The TryAdd result is ignored because the directory names from one
                    // enumeration of the same parent are distinct.
                    _projectProviders.TryAdd(
                        directoryName,
                        new(
                            directory,
                            branchesSerializer,
                            commitsSerializer,
                            transactionsSerializer,
                            dataStreamFactory
                        )
                    );
                }
                catch (Exception e)
                {
                    // Only the exception message is logged, and loading continues with the next
                    // directory.
                    logger.LogError("Project {ProjectDirectoryName} cannot be loaded. Message: {ExceptionMessage}", directoryName, e.Message);
                }
            }
        }

        #endregion

        #region Methods

        public bool TryGetProjectVCSProvider(
            string name,
            [NotNullWhen(true)] out IConcurrentProjectVCSProvider? projectVCSProvider
        )
        {
            ThrowIfDisposed();
            Guard.ThrowIf.Argument.IsNull(name);
            // The lookup needs no extra locking because the dictionary is concurrent.
            if (_projectProviders.TryGetValue(name, out var provider))
            {
                projectVCSProvider = provider;
                return true;
            }

            projectVCSProvider = null;
            return false;
        }

        public bool CreateProject(string projectName, [NotNullWhen(false)] out string? errorDescription)
        {
            ThrowIfDisposed();
            Guard.ThrowIf.Argument.IsNull(projectName);
            // This is a quick early check. The TryAdd below is what actually decides a concurrent
            // create of the same name.
            if (_projectProviders.ContainsKey(projectName))
            {
                errorDescription = Server.Shared.Resources.Strings.ProjectWithNameAlreadyExists(projectName);
                return false;
            }

            if (!IsDirectChildOfRoot(projectName))
            {
                errorDescription = Server.Shared.Resources.Strings.CantCreateProjectWithName(projectName);
                return false;
            }

            try
            {
                var projectDirectory = Path.Combine(_rootDirectory, projectName);
                // Constructing the provider opens its three data streams under the new directory.
                // An IOException here is reported as the can't-create error, while other
                // exceptions propagate.
                var projectVCSProvider = new ConcurrentProjectVCSProvider(
                    projectDirectory,
                    _branchesSerializer,
                    _commitsSerializer,
                    _transactionsSerializer,
                    _dataStreamFactory
                );
                // If another caller added the same name after the check above, this call reports
                // that the name already exists.
                if (!_projectProviders.TryAdd(projectName, projectVCSProvider))
                {
                    errorDescription = Server.Shared.Resources.Strings.ProjectWithNameAlreadyExists(projectName);
                    return false;
                }
            }
            catch (IOException)
            {
                errorDescription = Server.Shared.Resources.Strings.CantCreateProjectWithName(projectName);
                return false;
            }

            errorDescription = null;
            return true;
        }

        public IReadOnlyList<string> GetProjectsList()
        {
            ThrowIfDisposed();
            // Returns an array copy of the names present at the moment of enumeration.
            return _projectProviders.Select(p => p.Key).ToArray();
        }

        /// <summary>
        /// Accepts a name only if its full path ends in exactly that name and its parent is the
        /// root itself. For example, "alpha" passes, "../x" resolves beside the root and fails, and
        /// "a/b" fails because its file name "b" differs from "a/b". Names that Path rejects with
        /// ArgumentException return false.
        /// </summary>
        private bool IsDirectChildOfRoot(string projectName)
        {
            try
            {
                // The trailing separator is trimmed so the root matches GetDirectoryName's result,
                // which has none.
                var rootFullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(_rootDirectory));
                var projectFullPath = Path.GetFullPath(Path.Combine(rootFullPath, projectName));
                return string.Equals(Path.GetFileName(projectFullPath), projectName, StringComparison.Ordinal)
                    && string.Equals(
                        Path.TrimEndingDirectorySeparator(Path.GetDirectoryName(projectFullPath) ?? string.Empty),
                        rootFullPath,
                        StringComparison.Ordinal
                    );
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        #endregion

        #region Overridden methods

        protected override void FreeManagedResources()
        {
            // Each project provider disposes its own data streams.
            foreach (var projectVCSProvider in _projectProviders.Values)
            {
                projectVCSProvider.Dispose();
            }
        }

        #endregion
    }
}
