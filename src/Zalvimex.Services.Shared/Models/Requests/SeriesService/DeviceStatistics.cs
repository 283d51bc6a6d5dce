/*
 * Pairs an audit kind, either uptime or in-charge duration, with an untyped value.
 */
namespace Zalvimex.Services.Shared.Models.Requests.SeriesService;

public enum AuditDataKind
{
    UPTIME,
    IN_CHARGE_DURATION
}

public class DeviceStatistics
{
    public AuditDataKind AuditDataKind { get; set; }
    public object DataValue { get; set; }
}
