/*
 * Sets the title and description of one terms and conditions entry.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class UpdateTermsAndConditionsRequest
    {
        public int Id { get; set; }
        public int ApplicationConfigId { get; set; }
        public string Description { get; set; }
        public string Title { get; set; }
    }
}
