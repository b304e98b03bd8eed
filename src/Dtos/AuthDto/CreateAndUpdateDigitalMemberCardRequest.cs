/*
 * Carries a member card background image as content plus file extension for one application.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class CreateAndUpdateDigitalMemberCardRequest
    {
        public int AppConfigId { get; set; }
        public string bgImageContent { get; set; }
        public string bgImageExtension { get; set; }
    }
}
