/*
 * A transaction carries only its id, and nothing else is stored for it.
 */
namespace Galmeria.Collaboration.VCS
{
    public sealed record Transaction(TransactionId Id);
}
