/*
 * Enumerates kinds of background work. Each member's LocalizedDescription names its resource entry
 * through nameof, so renaming or removing an entry breaks the build instead of silently losing the
 * text.
 */
using System.ComponentModel;
using Zalvimex.Common.Shared.Cultures;
using Zalvimex.Common.Shared.Helpers;

namespace Zalvimex.Modbus.Shared.Models.Enums
{
    /// <summary>
    /// TypeDescriptor-based code, such as data binding, converts members through
    /// EnumDescriptionTypeConverter.
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum BackgroundTaskType
    {
        /// <summary>
        /// Members have no explicit values, so they number 0 to 8 in declaration order; inserting
        /// or reordering members shifts the numbers of those after it.
        /// </summary>
        [LocalizedDescription(nameof(Resources.BackgroundTaskType_CheckReadyStatus), typeof(Resources))]
        CheckReadyStatus,
        [LocalizedDescription(nameof(Resources.BackgroundTaskType_SynchronizeDevice), typeof(Resources))]
        SynchronizeDevice,
        [LocalizedDescription(nameof(Resources.BackgroundTaskType_SynchronizeJobs), typeof(Resources))]
        SynchronizeJobs,
        [LocalizedDescription(nameof(Resources.BackgroundTaskType_UpdateDevice), typeof(Resources))]
        UpdateDevice,
        [LocalizedDescription(nameof(Resources.BackgroundTaskType_ChangeSerialNumber), typeof(Resources))]
        ChangeSerialNumber,
        [LocalizedDescription(nameof(Resources.BackgroundTaskType_ExecuteRawModbusCommand), typeof(Resources))]
        ExecuteRawModbusCommand,
        [LocalizedDescription(nameof(Resources.BackgroundTaskType_RestartInBootMode), typeof(Resources))]
        RestartInBootMode,
        [LocalizedDescription(nameof(Resources.BackgroundTaskType_RestartInApplicationMode), typeof(Resources))]
        RestartInApplicationMode,
        [LocalizedDescription(nameof(Resources.BackgroundTaskType_SynchronizeGraphs), typeof(Resources))]
        SynchronizeGraphs
    }
}
