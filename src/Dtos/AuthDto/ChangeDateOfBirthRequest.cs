/*
 * Request to change a birth date; DateOfBirth may be null.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class ChangeDateOfBirthRequest
    {
        public int ApplicationConfigId { get; set; }
        public DateTime? DateOfBirth { get; set; }
    }
}
