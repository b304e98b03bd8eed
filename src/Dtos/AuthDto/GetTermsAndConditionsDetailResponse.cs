/*
 * One terms and conditions entry with title, description, application id, creator id and optional
 * creation date.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetTermsAndConditionsDetailResponse
    {
        public int Id { get; set; }
        public int ApplicationConfigId { get; set; }
        public int CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string Description { get; set; }
        public string Title { get; set; }
    }
}
