using Auth.API.Dtos.AuthDto;
using Auth.API.Models;
using AutoMapper;

namespace Auth.API.Helpers
{
    /// <summary>
    /// The one map the repository uses: a new token pair stored as the user's UserToken row.
    /// </summary>
    public class AutoMapperProfiles : Profile
    {
        public AutoMapperProfiles()
        {
            CreateMap<TokenResponse, UserToken>();
        }
    }
}
