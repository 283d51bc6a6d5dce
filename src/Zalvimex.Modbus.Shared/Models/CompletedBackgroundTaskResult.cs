/*
 * Outcome of a finished background task: its kind, plus an error text and a success message.
 */
using Zalvimex.Modbus.Shared.Models.Enums;

namespace Zalvimex.Modbus.Shared.Models;

public class CompletedBackgroundTaskResult
{
    public BackgroundTaskType BackgroundTaskType { get; set; }
    public string Error { get; set; }
    public string SuccessMessage { get; set; }
}
