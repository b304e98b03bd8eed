using System.Threading.Tasks;
using Auth.API.Dtos.SwaggerAuthService;

namespace Auth.API.Interfaces.Services
{
    /// <summary>
    /// Checks a documentation login.
    /// </summary>
    public interface ISwaggerAuthService
    {
        Task<bool> Login(LoginRequest req);
    }
}
