/*
 * Asks for one user's details by Id within an application.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetUserDetailsRequest
    {
        public int Id { get; set; }
        public int ApplicationConfigId { get; set; }
    }
}
