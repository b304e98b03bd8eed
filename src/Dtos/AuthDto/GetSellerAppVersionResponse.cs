/*
 * A seller app version with type, URL, description, publish date and whether updating is forced.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetSellerAppVersionResponse
    {
        public int Id { get; set; }
        public string AppType { get; set; }
        public string AppUrl { get; set; }
        /// <summary>
        /// CurrentVersion is a string, so versions are not compared numerically here.
        /// </summary>
        public string CurrentVersion { get; set; }
        public string Description { get; set; }
        public bool IsForceUpdate { get; set; }
        public string Name { get; set; }
        public DateTime PublishDate { get; set; }
    }
}
