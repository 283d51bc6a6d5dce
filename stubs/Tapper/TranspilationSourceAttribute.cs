// Stand-in for the Tapper package (not served): the marker attribute that names the types
// Tapper would transpile to TypeScript. It carries no behaviour.
namespace Tapper;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface)]
public sealed class TranspilationSourceAttribute : Attribute
{
}
