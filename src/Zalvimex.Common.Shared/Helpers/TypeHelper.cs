/*
 * Checks whether one type equals another or inherits from it as a class; implementing an interface
 * does not count.
 */
namespace Zalvimex.Common.Shared.Helpers;

public class TypeHelper {
    public static bool IsSameOrSubclass<TTypeBase, TTypeDescendant>() {
        return IsSameOrSubclass(typeof(TTypeBase), typeof(TTypeDescendant));
    }

    public static bool IsSameOrSubclass(Type potentialBase, Type potentialDescendant) {
        return potentialDescendant.IsSubclassOf(potentialBase)
               || potentialDescendant == potentialBase;
    }
}
