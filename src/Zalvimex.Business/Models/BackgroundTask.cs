/*
 * Mutable holder for a device's latest background task: its kind, percent and additional text.
 */
using Zalvimex.Business.Shared.Models;
using Zalvimex.Modbus.Shared.Models.Enums;

namespace Zalvimex.Business.Models
{
    public class BackgroundTask : IBackgroundTask
    {
        public BackgroundTaskType TaskType { get; set; }
        public int Percent { get; set; }
        public string AdditionalData { get; set; } = string.Empty;
    }

}
