/*
 * Plain data holder: three URL strings (Url, ThumbnailUrl, MiniUrl) for one UserId, with creator
 * fields and nullable update fields that stay null until changed.
 */
using System;

namespace Auth.API.Models
{
    public class UserImage
    {
        public int Id { get; set; }
        public int CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public string MiniUrl { get; set; }
        public string ThumbnailUrl { get; set; }
        public int? UpdatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public string Url { get; set; }
        public int UserId { get; set; }
    }
}
