/*
 * Plain data holder: a named role tied to an ApplicationConfigId, with creator and date, an
 * IsDeleted flag, and nullable update fields that stay null until set.
 */
using System;

namespace Auth.API.Models
{
    public class CustomizeRole
    {
        public int Id { get; set; }
        public int ApplicationConfigId { get; set; }
        public int CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool IsDeleted { get; set; }
        public string Name { get; set; }
        public int? UpdatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
