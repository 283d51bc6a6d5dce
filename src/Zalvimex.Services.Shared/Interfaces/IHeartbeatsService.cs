/*
 * Contract for posting one heartbeat DTO. The NoOutputService result judges success by status
 * only.
 */
using HeartBeatAPI.Domain.Models.DTOs;
using Zalvimex.Services.Shared.Models.BaseService;
using System.Threading.Tasks;

namespace Zalvimex.Services.Shared.Interfaces;

public interface IHeartbeatsService
{
    Task<GenericCallResult<NoOutputService>> PostHeartbeatAsync(BaseHeartBeatDTO heartbeat);
}
