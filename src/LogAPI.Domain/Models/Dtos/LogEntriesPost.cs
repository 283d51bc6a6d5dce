/*
 * Top-level body of a log batch: one source, app version, environment and installation id are sent
 * once and shared by every entry in Entries.
 */
using LogAPI.Domain.Constants;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace LogAPI.Domain.Models.Dtos
{
    public class LogEntriesPost
    {
        [Required]
        [EnumDataType(typeof(LogSource))]
        public LogSource? Source { get; set; }

        /// <summary>
        /// Required also rejects empty or whitespace-only strings, so the empty default fails until
        /// a value is bound.
        /// </summary>
        [Required]
        [MaxLength(LogIngestionLimits.MaxAppVersionLength)]
        public string AppVersion { get; set; } = string.Empty;

        [Required]
        [MaxLength(LogIngestionLimits.MaxEnvironmentLength)]
        public string Environment { get; set; } = string.Empty;

        [Required]
        [MaxLength(LogIngestionLimits.MaxInstallationIdLength)]
        public string InstallationId { get; set; } = string.Empty;

        /// <summary>
        /// Null fails Required, an empty list fails MinLength, and more than 100 entries fails
        /// MaxLength.
        /// </summary>
        [Required]
        [MinLength(1)]
        [MaxLength(LogIngestionLimits.MaxEntriesPerBatch)]
        public List<LogEntryPost> Entries { get; set; } = new();
    }
}
