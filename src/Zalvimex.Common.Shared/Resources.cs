/*
 * An empty class with only a public parameterless constructor and no state.
 */
namespace Zalvimex.Common.Shared;

public class Resources {
    public Resources() { }

}
