/*
 * Sign-in request for an Apple account, carrying AppleId, name, contact and an optional
 * DateOfBirth for one application.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class AppleLoginRequest
    {
        public string AppleId { get; set; }
        public int ApplicationConfigId { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string EmailOrPhoneNo { get; set; }
        public string Name { get; set; }
    }
}
