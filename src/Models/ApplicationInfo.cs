/*
 * Holds one application's contact address, phone and download links, with created and updated
 * audit fields.
 */
using System;

namespace Auth.API.Models
{
    public class ApplicationInfo
    {
        public int Id { get; set; }
        public string Address { get; set; }
        public string AndroidDownLoadLink { get; set; }
        public int ApplicationConfigId { get; set; }
        public int CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public string IOSDownLoadLink { get; set; }
        public bool IsActive { get; set; }
        public string PhoneNo { get; set; }
        /// <summary>
        /// UpdatedBy and UpdatedDate are nullable, so they stay null until a row is first updated.
        /// </summary>
        public int? UpdatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
