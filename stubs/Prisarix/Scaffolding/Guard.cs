// Stands in for the Prisarix library, which no package registry serves: only the members this project calls.
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Prisarix.Scaffolding
{
    public static class Guard
    {
        public static class ThrowIf
        {
            public static class Argument
            {
                #region Methods

                public static void IsNull(
                    [NotNull] object? argument,
                    [CallerArgumentExpression(nameof(argument))] string? argumentName = null
                )
                {
                    ArgumentNullException.ThrowIfNull(argument, argumentName);
                }

                public static void IsStructNotInitialized(
                    bool isValid,
                    [CallerArgumentExpression(nameof(isValid))] string? argumentName = null
                )
                {
                    if (!isValid)
                    {
                        throw new ArgumentException("The struct is not initialized.", argumentName);
                    }
                }

                #endregion
            }

            public static class Variable
            {
                #region Methods

                public static void IsNull(
                    [NotNull] object? variable,
                    [CallerArgumentExpression(nameof(variable))] string? variableName = null
                )
                {
                    if (variable == null)
                    {
                        throw new InvalidOperationException($"Variable {variableName} is null.");
                    }
                }

                #endregion
            }
        }
    }
}
