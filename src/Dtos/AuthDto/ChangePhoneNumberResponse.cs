/*
 * Adds the affected UserResponse to the fields inherited from ResponseStatus.
 */
using System;
using Auth.API.Dtos;

namespace Auth.API.Dtos.AuthDto
{
    public class ChangePhoneNumberResponse : ResponseStatus
    {
        public UserResponse User { get; set; }
    }
}
