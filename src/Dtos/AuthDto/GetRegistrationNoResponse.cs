/*
 * Returns a registration number as a string.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetRegistrationNoResponse
    {
        public string RegistrationNo { get; set; }
    }
}
