/*
 * Sign-in request for a Facebook account with FacebookId, name, contact, optional birth date and
 * an optional UserImageRequest.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class FacebookLoginRequest
    {
        public int ApplicationConfigId { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string EmailOrPhoneNo { get; set; }
        public string FacebookId { get; set; }
        public string Name { get; set; }
        public UserImageRequest UserImage { get; set; }
    }
}
