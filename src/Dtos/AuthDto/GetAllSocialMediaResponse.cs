/*
 * A social media entry with its id, name and image URL.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetAllSocialMediaResponse
    {
        public int Id { get; set; }
        public string ImgUrl { get; set; }
        public string Name { get; set; }
    }
}
