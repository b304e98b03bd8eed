/*
 * Returns the member card background image URL.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetBGImageForMemberCardResponse
    {
        public string BgImageUrl { get; set; }
    }
}
