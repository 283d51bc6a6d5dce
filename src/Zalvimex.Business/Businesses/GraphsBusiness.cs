using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Business.Shared.Models;
using Zalvimex.Common.Shared;
using Zalvimex.Modbus.Shared.Helpers;
using Zalvimex.Modbus.Shared.Models.Files;
using Zalvimex.Services.Shared.Interfaces;

namespace Zalvimex.Business.Businesses
{
    /// <summary>
    /// Uploads a device's local graph files to the server, one request per job. Each request is
    /// tried at most twice, and only transient failures are retried.
    /// </summary>
    public class GraphsBusiness : IGraphsBusiness
    {
        private const string CsvDelimiter = ",";

        private readonly ILogger<GraphsBusiness> _logger;
        private readonly IStringLocalizer<Resources> _stringLocalizer; // It will use the resource file (= container filled with sore/pair Key/Value) corresponding to Resources.cs
        private readonly IDevicesManager _devicesManager;
        private readonly IGatewayService _gatewayService;

        public GraphsBusiness(ILogger<GraphsBusiness> logger,
                              IDevicesManager devicesManager,
                              IGatewayService gatewayService,                              
                              IStringLocalizer<Resources> stringLocalizer)
        {
            _logger = logger;
            _devicesManager = devicesManager;
            _gatewayService = gatewayService;            
            _stringLocalizer = stringLocalizer;            
        }

        /// <summary>
        /// Reads all the local graph files stored for a device, groups them by job and
        /// sends each group to the server - one call per job, refreshing the displayed
        /// progression percentage as it goes.
        ///
        /// Call flow:
        ///   - Read the local graph files grouped per job (see GroupLocalGraphsPerJob),
        ///   - For each job, send the group to the server with a couple of retry on transient
        ///     errors (see SendGraphsToServerAsync / WaitBeforeRetryAsync).
        /// </summary>
        /// <param name="serialNumber">Device's serial number</param>
        public async Task SynchronizeGraphsAsync(string serialNumber)
        {
            IDevice? device = _devicesManager.GetDeviceBySerialNumber(serialNumber);
            if (device == null)
            {
                _logger.LogCritical("Failed to retrieve device '" + serialNumber + "' to synchronize graphs");
                return;
            }

            // Only a blacklisted serial stops the sync here. A device without a Serie still syncs,
            // because the null-conditional makes the check false.
            if (device.Serie?.BlacklistId != null)
            {
                _logger.LogError("Device '" + serialNumber + "' does not exists or is blacklisted, skip graphs sync");
                return;
            }

            await device.AtDevice.SynchronizeGraphsAsync(SendGraphs);
        }      

        /// <summary>
        /// This is the callback handed to the device's graph synchronization. Progress reported
        /// here stays in the 95–99% band, so the earlier stages keep the lower part of the bar.
        /// </summary>
        private async Task<FileSentStatus> SendGraphs(string serialNumber, Action<int, string> taskProgressReporter)
        {
            FileSentStatus status = new FileSentStatus();

            // One entry per job: its begin date mapped to the graph files belonging to it.            
            Dictionary<DateTime, Dictionary<string, byte[]>> graphsPerJob = GroupLocalGraphsPerJob(serialNumber);

            // No local graph: nothing to send.
            if (graphsPerJob.Count == 0)
            {
                // Reports 95% even when there is nothing to send, so the progress display still
                // reaches this stage.
                taskProgressReporter(95, _stringLocalizer["GraphRetrieval_SendingGraphsToServer"]);
                return status;
            }

            _logger.LogDebug($"Sending graphs files for {graphsPerJob.Count} job(s).");
            int iterationDone = 1;
            int iterationToBeDone = graphsPerJob.Count;
            foreach ((DateTime jobBeginDate, Dictionary<string, byte[]> graphsBytesPerFilename) in graphsPerJob)
            {
                // Integer arithmetic: with 3 jobs this gives 96, 97 and 99. The last job always
                // lands on 99, never 100.
                int percent = 95 + 4 * iterationDone / iterationToBeDone;
                taskProgressReporter(percent, _stringLocalizer["GraphRetrieval_SendingGraphsToServerBulk", iterationDone, iterationToBeDone]);
                // Files are recorded as sent before the upload is attempted. On failure they are
                // flagged as errors afterwards, not removed from this list.
                status.AddFileSent(graphsBytesPerFilename.Keys.ToList());

                for (int nbAttempt = 1; nbAttempt <= 2; nbAttempt++)
                {
                    GraphsUploadOutcome outcome = await SendGraphsToServerAsync(serialNumber,
                                                                                jobBeginDate,
                                                                                graphsBytesPerFilename);

                    if (outcome.Accepted)
                    {
                        // Only a count is passed on success; the three empty collections mean no
                        // per-file errors.
                        status.AddUploadResult(graphsBytesPerFilename.Count, new(), new(), new());
                        break;
                    }

                    // A refused request (4xx) or a second failure ends this job's attempts. Its
                    // files are marked as errors and the loop moves on to the next job.
                    if (!outcome.CanRetry || nbAttempt == 2)
                    {
                        _logger.LogError($"Failed to send the graphs of job {jobBeginDate:O}: {outcome.Error}");
                        status.AddAllFileAsError(graphsBytesPerFilename.Keys.ToList());
                        break;
                    }

                    await WaitBeforeRetryAsync(outcome.Error);
                }

                // The second number is this job's file count, not the total number of jobs.
                _logger.LogDebug($"job {iterationDone} of {graphsBytesPerFilename.Count} graph sent!");
                iterationDone++;
            }

            return status;
        }

		/// <summary>
		/// Waits for a random amount of time before retrying a failed upload, to let
		/// the server (or the network) recover from a transient issue.
		/// </summary>
		/// <param name="reason">Reason logged to help diagnosing the issue.</param>
		protected virtual async Task WaitBeforeRetryAsync(string reason)
		{
			Random randomness = new Random();
			// Next(100, 150) excludes the upper bound, so the wait is 100 to 149 seconds. It is
			// virtual so the delay can be replaced.
			int waitTime = randomness.Next(100, 150);
			_logger.LogInformation("New attempt in {waitTime}s due to : {reason}", waitTime, reason);
			await Task.Delay(waitTime * 1000);
		}

		/// <summary>
		/// Lists the local graph files of a device and groups them by the job they belong to.        
		/// A file which name doesn't follow the expected pattern is skipped and left local,
		/// since its job can't be determined.		
		/// </summary>
		/// <param name="serialNumber">Device's serial number, part of the file name.</param>
		/// <returns>For each job's begin date, the matching graph files' content, keyed by file name.</returns>
		private Dictionary<DateTime, Dictionary<string, byte[]>> GroupLocalGraphsPerJob(string serialNumber)
		{
			GraphFile graphs = new GraphFile(serialNumber);

			Dictionary<DateTime, Dictionary<string, byte[]>> graphsPerJob = new Dictionary<DateTime, Dictionary<string, byte[]>>();

			foreach (FileInfo graph in graphs.EnumerateFiles())
			{
				// Unparsable names are skipped, so those files never reach the server and stay on
				// the device.
				if (!GraphFileNameHelper.TryParse(graph.Name, out GraphFileName fileNameParts))
				{
					_logger.LogWarning("Graph file '" + graph.Name + "' does not follow the expected name pattern, not sent");
					continue;
				}

				if (!graphsPerJob.TryGetValue(fileNameParts.JobBeginDate, out Dictionary<string, byte[]>? graphsOfBatch))
				{
					graphsOfBatch = new Dictionary<string, byte[]>();
					graphsPerJob.Add(fileNameParts.JobBeginDate, graphsOfBatch);
				}
				// Indexed assignment instead of Add: if a name appears twice, the last content
				// read wins rather than throwing.
				graphsOfBatch[graph.Name] = graphs.GetFileContent(graph);
			}

			return graphsPerJob;
		}

		private async Task<GraphsUploadOutcome> SendGraphsToServerAsync(string serialNumber,
                                                                        DateTime jobBeginDate,
                                                                        Dictionary<string, byte[]> graphsBytesPerFilename)
        {
            // Nothing to send for this job, not even worth a call to server.
            if (graphsBytesPerFilename.Count == 0)
                return new GraphsUploadOutcome(Accepted: true, Error: string.Empty, CanRetry: false);

			var result = await _gatewayService.PostJobGraphsAsync(serialNumber,
                                                                  jobBeginDate,
                                                                  graphsBytesPerFilename, 
                                                                  CsvDelimiter);
			if (result.IsSuccess())
                return new GraphsUploadOutcome(Accepted: true, Error: string.Empty, CanRetry: false);

			// Example output: "503:Service Unavailable ". Exception text is appended only when a
			// transport exception is present.
			string error = $"{result.ResponseStatus.ResponseCode}:{result.ResponseStatus.ResponseReasonPhrase} {(result.ResponseStatus.Exception == null ? "" : result.ResponseStatus.Exception.Message)}";

			int responseCode = (int)result.ResponseStatus.ResponseCode;
			// Only a 4xx response with no exception counts as a refusal. 5xx, other codes and
			// exceptions stay retryable.
			bool refusedByServer = result.ResponseStatus.Exception == null && (responseCode >= 400 && responseCode < 500);

			return new GraphsUploadOutcome(Accepted: false, Error: error, CanRetry: !refusedByServer);
		}

		// retry when the server cannot be reached or fails
		// don't make the retry when the server refuses the request (4xx errors)
		private sealed record GraphsUploadOutcome(bool Accepted, string Error, bool CanRetry);
	}
}
