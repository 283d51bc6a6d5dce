/*
 * Contract for uploading a job's graph files as bytes keyed by filename. Each upload is tied to a
 * serial number and a job start date, and a delimiter string is passed along.
 */
using Zalvimex.Services.Shared.Models.BaseService;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalvimex.Services.Shared.Interfaces;

public interface IGraphsService
{
    Task<GenericCallResult<NoOutputService>> PostJobGraphsAsync(string serialNumber, DateTime jobBeginDate, Dictionary<string, byte[]> graphsBytesPerFilename, string delimiter);
}
