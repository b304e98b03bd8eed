/*
 * Form request renaming an application and uploading its logo as an ASP.NET Core IFormFile.
 */
using System;
using Microsoft.AspNetCore.Http;

namespace Auth.API.Dtos.AuthDto
{
    public class ChangeNameAndLogoRequest
    {
        public int ApplicationConfigId { get; set; }
        public IFormFile LogoFile { get; set; }
        public string Name { get; set; }
    }
}
