/*
 * Carries a new account's details together with an optional uploaded file, so it binds from a
 * multipart form rather than a JSON body.
 */
using System;
using Microsoft.AspNetCore.Http;

namespace Auth.API.Dtos.AuthDto
{
    public class RegistrationRequest
    {
        public int ApplicationConfigId { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string Email { get; set; }
        public string EmailOrPhoneNo { get; set; }
        /// <summary>
        /// IFormFile is bound from form data; a request sent without the file leaves this null.
        /// </summary>
        public IFormFile File { get; set; }
        public int Language { get; set; }
        public string LoginName { get; set; }
        public string Name { get; set; }
        public int? OccupationId { get; set; }
        public string Password { get; set; }
    }
}
