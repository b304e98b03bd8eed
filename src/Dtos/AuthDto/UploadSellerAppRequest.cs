/*
 * Carries an uploaded seller app file with its version, description and a force-update flag, bound
 * from form data.
 */
using System;
using Microsoft.AspNetCore.Http;

namespace Auth.API.Dtos.AuthDto
{
    public class UploadSellerAppRequest
    {
        public string CurrentVersion { get; set; }
        public string Description { get; set; }
        public IFormFile File { get; set; }
        public bool IsForceUpdate { get; set; }
    }
}
