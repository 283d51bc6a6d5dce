/*
 * Size caps for log ingestion: a whole request body, a batch, and per-field character lengths. The
 * request DTOs pass these constants to their validation attributes.
 */
namespace LogAPI.Domain.Constants
{
    public static class LogIngestionLimits
    {
        /// <summary>
        /// 131072 bytes is 128 KiB (128 × 1024).
        /// </summary>
        public const int MaxBodyBytes = 131072;
        public const int MaxEntriesPerBatch = 100;
        public const int MaxBatchChars = 96000;

        /// <summary>
        /// The field caps below count characters when used with MaxLength on strings.
        /// </summary>
        public const int MaxMessageLength = 8192;
        public const int MaxExceptionLength = 32768;
        public const int MaxLoggerLength = 256;
        public const int MaxThreadLength = 64;
        public const int MaxUserLength = 128;
        public const int MaxNdcLength = 512;
        public const int MaxCallerLength = 256;
        public const int MaxAppVersionLength = 32;
        public const int MaxEnvironmentLength = 16;
        public const int MaxInstallationIdLength = 39;
        public const int MaxSerialNumberLength = 15;
    }
}
