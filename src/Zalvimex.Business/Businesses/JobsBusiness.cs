/*
 * Uploads a device's locally stored job files to the server in bulks of up to 50.
 * SynchronizeJobsAsync checks the device, then hands SendJobs to the device's AtDevice as a
 * callback. SendJobs reads the files into a dictionary keyed by file name. It sends each full or
 * final bulk through SendJobsToServerAsync, retrying once after a random wait. The outcome for
 * each file accumulates in a FileSentStatus, which is returned to the caller.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Business.Shared.Models;
using Zalvimex.Common.Shared;
using Zalvimex.Modbus.Shared.Models.Files;
using Zalvimex.Services.Shared.Interfaces;
using Zalvimex.Services.Shared.Models.Requests.JobsService;

namespace Zalvimex.Business.Businesses
{
    public class JobsBusiness : IJobsBusiness
    {
        private readonly ILogger<JobsBusiness> _logger;

        private readonly IStringLocalizer<Resources> _stringLocalizer; // It will use the resource file (= container filled with sore/pair Key/Value) corresponding to Resources.cs
        private readonly IDevicesManager _devicesManager;
        private readonly IGatewayService _gatewayService;

        public JobsBusiness(ILogger<JobsBusiness> logger,                            
                            IDevicesManager devicesManager,
                            IGatewayService gatewayService,
                            IStringLocalizer<Resources> stringLocalizer)
        {
            _logger = logger;            
            _devicesManager = devicesManager;
            _gatewayService = gatewayService;
            
            _stringLocalizer = stringLocalizer;            
        }

        public async Task SynchronizeJobsAsync(string serialNumber)
        {
            IDevice? device = _devicesManager.GetDeviceBySerialNumber(serialNumber);
            if (device == null)
            {
                _logger.LogCritical("Failed to retrieve device '" + serialNumber + "' to synchronize jobs");
                return;
            }

            // A null Serie yields a null BlacklistId here, so a device without one is still
            // synchronized; only a set BlacklistId stops the sync.
            if (device.Serie?.BlacklistId != null)
            {
                _logger.LogError("Device '" + serialNumber + "' does not exists or is blacklisted, skip jobs sync");
                return;
            }

            // SendJobs is passed as a callback taking a serial number and a progress reporter;
            // when and how it runs is up to AtDevice.
            await device.AtDevice.SynchronizeJobsAsync(SendJobs);
        }

        private async Task<FileSentStatus> SendJobs(string serialNumber, Action<int, string> taskProgressReporter)
        {            
            JobFile jobs = new JobFile(serialNumber);
            int jobsCount = jobs.GetFileCount();
            // With no local job file, progress jumps to 95% and an empty status is returned
            // without calling the server.
            if (jobsCount == 0)
            {
                taskProgressReporter(95, _stringLocalizer["JobRetrieval_SendingJobsToServer"]);
                return new FileSentStatus();
            }

            int maxFileInSameBulkToSendAtOnce = 50; // we have to use max 50 power job file stored locally and sent them at one to avoid server overload
            _logger.LogDebug($"Sending jobs files by {maxFileInSameBulkToSendAtOnce} bulk - {jobsCount} jobs to be sent.");

            FileSentStatus status = new FileSentStatus();
            int jobPosition = 1;
            int iterationDone = 1;
            // Number of bulks, rounded up: 120 files give 120 / 50 = 2.4, so 3 bulks.
            int iterationToBeDone = (int)Math.Round(Math.Ceiling(jobsCount / (double)maxFileInSameBulkToSendAtOnce), 0, MidpointRounding.AwayFromZero);
            Dictionary<string, byte[]> jobsBytesPerFilename = new Dictionary<string, byte[]>();

            foreach (FileInfo job in jobs.EnumerateFiles())
            {
                // Store the bytes of the file
                var bytes = jobs.GetFileContent(job);
                jobsBytesPerFilename.Add(job.Name, bytes);

                // A bulk is sent on every 50th file, or on the last file of the last bulk: with
                // 120 files, sends happen at positions 50, 100 and 120.
                if (jobPosition % maxFileInSameBulkToSendAtOnce == 0 || // This job file will complete the current bulk
                    (iterationDone == iterationToBeDone && jobPosition == jobsCount)) // This job file completed the entire synchro
                {                    
                    // We have computed a bulk of max jobs XXX, send them through webservice one time to decrease a slight the overload one
                    int percent = 95 + 4 * iterationDone / iterationToBeDone; // From 95 to 99%
                    // Integer division makes the percent step: with 3 bulks the reports are 96, 97
                    // and 99.
                    taskProgressReporter(percent, _stringLocalizer["JobRetrieval_SendingJobsToServerBulk", iterationDone, iterationToBeDone]);
                    // File names are recorded as sent before the upload is tried; ToList copies
                    // them, so the Clear below does not empty the recorded list.
                    status.AddFileSent(jobsBytesPerFilename.Keys.ToList());               
                    try
                    {
                        Task<JobFilesPostResult> task = null;
                        // At most two attempts. After a success, task stays set and the loop ends.
                        // A failure on the first attempt waits, resets task and tries again. A
                        // failure on the second attempt rethrows to the outer catch.
                        for (int nbAttempt = 1; task == null && nbAttempt <= 2; nbAttempt++)
                        {
                            try
                            {
                                task = SendJobsToServerAsync(serialNumber, jobsBytesPerFilename);
                                // Result blocks until the upload ends; an exception thrown by
                                // SendJobsToServerAsync surfaces here wrapped in an
                                // AggregateException.
                                JobFilesPostResult results = task.Result;
                                status.AddUploadResult(results.TotalJobsFilesCount, results.ParsingErrorPerFilename, results.UploadErrorPerFilename, results.NotProcessedExistingJobsFiles);
                            }
                            catch (Exception ex)
                            {
                                WaitBeforeRetry(ex.ToString());
                                if (nbAttempt < 2)
                                    task = null;
                                else
                                    throw;
                            }
                        }                        
                        task = null;                        
                    }
                    catch (Exception ex)
                    {
                        _logger.LogDebug(ex, ex.Message);
                        // When both attempts fail, every file of the bulk is marked as an error
                        // and the loop goes on with the next bulk.
                        status.AddAllFileAsError(jobsBytesPerFilename.Keys.ToList());
                    }
                    _logger.LogDebug($"bulk {iterationDone} of {jobsBytesPerFilename.Count} job sent!");
                    iterationDone++;
                    // Emptying the dictionary starts the next bulk afresh; without it, each bulk
                    // would also resend every earlier file.
                    jobsBytesPerFilename.Clear();
                }

                // Go to next file
                jobPosition++;
            }

            return status;
        }

        protected virtual void WaitBeforeRetry(string reason)
        {
            Random randomness = new Random();
            // Next excludes its upper bound, so the wait is 100 to 149 seconds; Thread.Sleep
            // blocks the calling thread for all of it. Being virtual, the method can be overridden
            // to change the wait.
            int waitTime = randomness.Next(100, 150);
            _logger.LogInformation("New attempt in {waitTime}s due to : {reason}", waitTime, reason);
            Thread.Sleep(waitTime * 1000);
        }

        private async Task<JobFilesPostResult> SendJobsToServerAsync(string serialNumber, Dictionary<string, byte[]> jobsBytesPerFilename)
        {
            // An empty bulk gives an empty result without a server call.
            if (jobsBytesPerFilename.Count == 0)
                return new JobFilesPostResult();
            var result = await _gatewayService.PostJobsFilesAsync(serialNumber, jobsBytesPerFilename);
            // Any non-success result becomes an exception carrying the response code, the reason
            // phrase and any exception message; this exception is what triggers the retry in
            // SendJobs.
            if (!result.IsSuccess())
                throw new Exception($"Failed to send jobs files due to: {result.ResponseStatus.ResponseCode}:{result.ResponseStatus.ResponseReasonPhrase} {(result.ResponseStatus.Exception == null ? "" : result.ResponseStatus.Exception.Message)}");
            return result.data;
        }        
    }
}
