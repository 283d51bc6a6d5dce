/*
 * Contract for uploading job files as bytes keyed by filename for one serial number. The result
 * reports counts and per-file errors.
 */
using Zalvimex.Services.Shared.Models.BaseService;
using Zalvimex.Services.Shared.Models.Requests.JobsService;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalvimex.Services.Shared.Interfaces;

public interface IJobsService
{
    Task<GenericCallResult<JobFilesPostResult>> PostJobsFilesAsync(string serialNumber, Dictionary<string, byte[]> jobsBytesPerFilename);
}
