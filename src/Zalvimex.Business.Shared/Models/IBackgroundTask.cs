/*
 * Describes a background task by its type, an integer percent and optional extra text.
 */
using Zalvimex.Modbus.Shared.Models.Enums;

namespace Zalvimex.Business.Shared.Models
{
    public interface IBackgroundTask
    {
        BackgroundTaskType TaskType { get; set; }
        int Percent { get; set; }
        string? AdditionalData { get; set; }
    }
}
