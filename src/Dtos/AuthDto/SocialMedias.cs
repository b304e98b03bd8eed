/*
 * Describes one social media link with its name, image, action URL and sequence number.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class SocialMedias
    {
        public string ActionUrl { get; set; }
        public string ImgUrl { get; set; }
        public string Name { get; set; }
        public string SeqNo { get; set; }
    }
}
