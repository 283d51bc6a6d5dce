namespace Zalvimex.Services;

// Returns the battery level in percent, or null when unknown.
public interface IBatteryLevel
{
    /// <summary>
    /// Null means the level is unknown, so callers must not treat it as zero.
    /// </summary>
    public int? GetPercent();
}
