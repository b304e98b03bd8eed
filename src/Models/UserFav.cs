/*
 * Plain data holder: an IsFavorited flag for a UserId within an ApplicationConfigId, with
 * IsActive, creator fields and nullable update fields.
 */
using System;

namespace Auth.API.Models
{
    public class UserFav
    {
        public int Id { get; set; }
        public int ApplicationConfigId { get; set; }
        public int CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool IsActive { get; set; }
        public bool IsFavorited { get; set; }
        public int? UpdatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public int UserId { get; set; }
    }
}
