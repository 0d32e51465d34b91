/*
 * Marks a class with a type used as a lifetime scope tag. A null tag is refused when the attribute
 * is created.
 */
using Prisarix.Scaffolding;

namespace Galmeria.Core.Container.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InstancePerMatchingLifetimeScopeAttribute : Attribute
    {
        #region Constructors

        public InstancePerMatchingLifetimeScopeAttribute(Type lifetimeScopeTag)
        {
            Guard.ThrowIf.Argument.IsNull(lifetimeScopeTag);
            LifetimeScopeTag = lifetimeScopeTag;
        }

        #endregion

        #region Properties

        public Type LifetimeScopeTag { get; }

        #endregion
    }
}
