// Stands in for the Prisarix library, which no package registry serves: only the members this project calls.
namespace Prisarix.Collections.WriteProtected.ReadOnly.List
{
    public readonly struct ReadOnlyList<T>
    {
        #region Fields

        private readonly List<T>? _list;

        #endregion

        #region Constructors

        public ReadOnlyList(List<T> list)
        {
            Scaffolding.Guard.ThrowIf.Argument.IsNull(list);
            _list = list;
        }

        #endregion

        #region Properties

        public bool IsValid => _list != null;

        #endregion

        #region Methods

        public List<T>.Enumerator GetEnumerator()
        {
            Scaffolding.Guard.ThrowIf.Variable.IsNull(_list);
            return _list.GetEnumerator();
        }

        public static implicit operator ReadOnlyList<T>(List<T> list)
        {
            return new ReadOnlyList<T>(list);
        }

        #endregion
    }
}
