/*
 * One user's image at full, thumbnail and mini URLs, with the image id and owner id.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetUserImageResponse
    {
        public int Id { get; set; }
        public string MiniUrl { get; set; }
        public string ThumbnailUrl { get; set; }
        public string Url { get; set; }
        public int UserId { get; set; }
    }
}
