/*
 * Title and description for terms and conditions of one application.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class CreateTermsAndConditionsRequest
    {
        public int ApplicationConfigid { get; set; }
        public string Description { get; set; }
        public string Title { get; set; }
    }
}
