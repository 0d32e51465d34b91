/*
 * Wraps a commit Guid. EmptyId is what root commits carry as their parent, and ToString prints the
 * bare Guid.
 */
namespace Galmeria.Collaboration.VCS
{
    public sealed record CommitId(Guid Value)
    {
        #region Fields

        public static readonly CommitId EmptyId = new(Guid.Empty);

        #endregion

        #region Overridden methods

        public override string ToString()
        {
            return Value.ToString();
        }

        #endregion
    }
}
