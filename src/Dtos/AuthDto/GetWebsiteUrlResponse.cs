/*
 * Returns the website URL together with a usedAuthUrl string.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetWebsiteUrlResponse
    {
        public string WebsiteUrl { get; set; }
        public string usedAuthUrl { get; set; }
    }
}
