/*
 * Contract for posting a logs archive given by its path, expecting no body.
 */
using Zalvimex.Services.Shared.Models.BaseService;
using System.Threading.Tasks;

namespace Zalvimex.Services.Shared.Interfaces;

public interface ILogsService
{
    Task<GenericCallResult<NoOutputService>> PostLogsArchiveAsync(string logsArchivePath);
}
