/*
 * Plain data holder: an ActionUrl for one ApplicationConfigId and Config_SocialMediaId, with
 * IsActive, creator fields and nullable UpdatedBy and UpdatedDate that stay null until an update.
 */
using System;

namespace Auth.API.Models
{
    public class SocialMedia
    {
        public int Id { get; set; }
        public string ActionUrl { get; set; }
        public int ApplicationConfigId { get; set; }
        public int Config_SocialMediaId { get; set; }
        public int CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool IsActive { get; set; }
        public int? UpdatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
