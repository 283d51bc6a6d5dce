using System.Collections.Generic;

namespace Zalvimex.Services.Shared.Models.Requests.JobsService;

public class JobFilesPostResult
{
    /* The number of jobs files we uploaded */
    public int TotalJobsFilesCount { get; set; }

    /* Will hold Filename->ErrorDetail for every file which is not a valid XML (in which case is not a job) */
    public Dictionary<string, string> ParsingErrorPerFilename { get; set; }

    /* Will hold the name of every file which failed to upload, with error details */
    public Dictionary<string, string> UploadErrorPerFilename { get; set; }

    /* Will hold the name of any jobs already pushed by any service */
    public List<string> NotProcessedExistingJobs { get; set; }

    /* Will hold the name of any jobs files already pushed by any service */
    public List<string> NotProcessedExistingJobsFiles { get; set; }

    /// <summary>
    /// All collections start empty and not null, so callers can add to them or count them without
    /// null checks.
    /// </summary>
    public JobFilesPostResult()
    {
        ParsingErrorPerFilename = [];
        UploadErrorPerFilename = [];
        NotProcessedExistingJobs = [];
        NotProcessedExistingJobsFiles = [];
        this.TotalJobsFilesCount = 0;
    }
}
