/*
 * Wraps a transaction Guid, and ToString prints just the Guid, as the messages show.
 */
namespace Galmeria.Collaboration.VCS
{
    public sealed record TransactionId(Guid Value)
    {
        #region Overridden methods

        public override string ToString()
        {
            return Value.ToString();
        }

        #endregion
    }
}
