/*
 * Sign-in request for a Google account with GoogleId, name, contact, optional birth date and an
 * optional UserImageRequest.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GoogleLoginRequest
    {
        public int ApplicationConfigId { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string EmailOrPhoneNo { get; set; }
        public string GoogleId { get; set; }
        public string Name { get; set; }
        public UserImageRequest UserImage { get; set; }
    }
}
