/*
 * Progress snapshot for a background task: its kind, a percentage, required extra text, and
 * whether the user should be told.
 */
using Zalvimex.Modbus.Shared.Models.Enums;

namespace Zalvimex.Modbus.Shared.Models;

public class BackgroundTaskReportProgress
{
    public BackgroundTaskType BackgroundTaskType { get; set; }
    public int ProgressPercent { get; set; }
    public required string AdditionalInformation { get; set; }
    public bool NotifyUser { get; set; }
}
