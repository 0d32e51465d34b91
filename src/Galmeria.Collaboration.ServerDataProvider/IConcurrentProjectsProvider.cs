/*
 * Lists, creates and opens projects by name. The tests expect disposal to close their files and
 * make later calls throw.
 */
using System.Diagnostics.CodeAnalysis;

namespace Galmeria.Collaboration.ServerDataProvider
{
    public interface IConcurrentProjectsProvider : IDisposable
    {
        #region Methods

        bool TryGetProjectVCSProvider(
            string name,
            [NotNullWhen(true)] out IConcurrentProjectVCSProvider? projectVCSProvider
        );

        bool CreateProject(string projectName, [NotNullWhen(false)] out string? errorDescription);

        IReadOnlyList<string> GetProjectsList();

        #endregion
    }
}
