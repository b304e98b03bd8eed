/*
 * Request that sets the ActionUrl for one Config_SocialMediaId entry under an application.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class AddAndChangeSocialMediaRequest
    {
        public string ActionUrl { get; set; }
        public int ApplicationConfigId { get; set; }
        public int Config_SocialMediaId { get; set; }
    }
}
