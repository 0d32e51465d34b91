/*
 * A branch is an id paired with a display name.
 */
namespace Galmeria.Collaboration.VCS
{
    public sealed record Branch(BranchId Id, string BranchName);
}
