/*
 * Shape of one log entry and its optional context, plus the severity enum, which JSON carries as
 * member names. Timestamp, Severity and Message must be present; the remaining strings are
 * optional but capped in length.
 */
using System;
using System.Text.Json.Serialization;
using LogAPI.Domain.Constants;
using System.ComponentModel.DataAnnotations;

namespace LogAPI.Domain.Models.Dtos
{
    public class LogEntryPost
    {
        /// <summary>
        /// Nullable so a missing timestamp fails Required rather than becoming the default value.
        /// </summary>
        [Required]
        public DateTimeOffset? Timestamp { get; set; }

        [Required]
        [EnumDataType(typeof(ClientLogLevel))]
        public ClientLogLevel? Severity { get; set; }

        /// <summary>
        /// MaxLength counts characters here, and a null value passes it.
        /// </summary>
        [MaxLength(LogIngestionLimits.MaxLoggerLength)]
        public string? Logger { get; set; }

        /// <summary>
        /// A null message fails validation, but an empty string is allowed.
        /// </summary>
        [Required(AllowEmptyStrings = true)]
        public string? Message { get; set; }

        public string? Exception { get; set; }

        [MaxLength(LogIngestionLimits.MaxThreadLength)]
        public string? Thread { get; set; }

        public LogEntryContextPost? Context { get; set; }
    }

    public class LogEntryContextPost
    {
        [MaxLength(LogIngestionLimits.MaxUserLength)]
        public string? User { get; set; }

        [MaxLength(LogIngestionLimits.MaxNdcLength)]
        public string? Ndc { get; set; }

        [MaxLength(LogIngestionLimits.MaxSerialNumberLength)]
        public string? DeviceSerial { get; set; }

        [MaxLength(LogIngestionLimits.MaxCallerLength)]
        public string? Caller { get; set; }

        /// <summary>
        /// No range check applies to the line number.
        /// </summary>
        public int? Line { get; set; }
    }

    /// <summary>
    /// Writes member names such as "Warning"; when reading, the converter also accepts numeric
    /// values by default.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter<ClientLogLevel>))]
    public enum ClientLogLevel
    {
        Debug = 0,
        Info = 1,
        Warning = 2,
        Error = 3,
        Critical = 4
    }
}
