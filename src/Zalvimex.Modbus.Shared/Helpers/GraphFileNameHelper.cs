/*
 * Checks a graph file name against a source-generated regex and turns its four captured parts into
 * a GraphFileName record, returning false with a null result instead of throwing on any mismatch.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Zalvimex.Modbus.Shared.Helpers
{
    public record GraphFileName(int Id, DateTime JobBeginDate, string Workflow, string SerialNumber);

    public static partial class GraphFileNameHelper
    {
        /// <summary>
        /// Must stay exactly fourteen characters long to agree with the \d{14} group of the regex.
        /// </summary>
        const string DateTimeFormat = "yyyyMMddHHmmss";

        // Regex: {jobID}_{YYYYMMDDhhmmss}_{workflow}_{serialNumber}.csv
        [GeneratedRegex(@"^(\d+)_(\d{14})_(\w+)_(\w{15})\.csv$", RegexOptions.IgnoreCase)]
        private static partial Regex GraphFileNameRegex();

        public static bool TryParse(string fileName, out GraphFileName? graphFileName)
        {
            graphFileName = null;

            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            Match match = GraphFileNameRegex().Match(fileName);
            if (!match.Success)
            {
                return false;
            }

            // The regex already guarantees digits only, but this still fails for job ids above
            // int.MaxValue, such as ten nines.
            if (!int.TryParse(match.Groups[1].Value, NumberStyles.None,
                CultureInfo.InvariantCulture, out int jobId))
            {
                return false;
            }

            // Fourteen digits can still be an impossible moment, such as month 13 or hour 25,
            // which TryParseExact rejects here.
            if (!DateTime.TryParseExact(match.Groups[2].Value, DateTimeFormat,
                CultureInfo.InvariantCulture, DateTimeStyles.None,
                out DateTime jobBeginDate))
            {
                return false;
            }

            // Workflow and serial pass through as matched, and the serial is always exactly 15
            // word characters.
            graphFileName = new GraphFileName(
                jobId,
                jobBeginDate,
                match.Groups[3].Value,
                match.Groups[4].Value
            );

            return true;
        }
    }
}
