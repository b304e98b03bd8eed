/*
 * Entity for a titled terms text linked to an application configuration through AppConfigId, with
 * creation audit fields and update audit fields that stay null until an update is recorded.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Auth.Models
{
    public class Terms
    {
        public int Id { get; set; }
        public int AppConfigId { get; set; }
        /// <summary>
        /// Title and Description map to unbounded nvarchar columns, so their length is not limited
        /// at the database level.
        /// </summary>
        [Column(TypeName = "nvarchar(max)")]
        public string Title { get; set; }
        [Column(TypeName = "nvarchar(max)")]
        public string Description { get; set; }
        public DateTime CreatedDate { get; set; }
        public int CreatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public int? UpdatedBy { get; set; }
    }
}
