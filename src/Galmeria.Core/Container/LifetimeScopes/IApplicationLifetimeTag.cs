/*
 * A memberless interface, usable only as a type, for example as a lifetime scope tag.
 */
namespace Galmeria.Core.Container.LifetimeScopes
{
    public interface IApplicationLifetimeTag
    {
    }
}
