/*
 * Immutable latitude and longitude pair compared by value.
 */
namespace Zalvimex.Common.Shared.Platform;

public readonly record struct GeoPosition(double Latitude, double Longitude);
