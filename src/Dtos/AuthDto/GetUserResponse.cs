/*
 * A user's id and username with a GetUserImageResponse profile image.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetUserResponse
    {
        public int Id { get; set; }
        public GetUserImageResponse Profile { get; set; }
        public string Username { get; set; }
    }
}
