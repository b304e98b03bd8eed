using System;
using System.Threading.Tasks;
using Auth.API.Dtos;
using Auth.API.Dtos.LoggerService;

namespace Auth.API.Interfaces.Services
{
    /// <summary>
    /// Sends failures to the logger service.
    /// </summary>
    public interface ILoggerService
    {
        Task<ResponseStatus> Error(InfoRequest req, Exception ex);
    }
}
