/*
 * Plain data record for one application release, holding its type, name, version string, download
 * address, a force-update flag, publish date and description.
 */
using System;

namespace Auth.Models
{
    public class AppVersion
    {
        public int Id { get; set; }
        public string AppType { get; set; }
        public string Name { get; set; }
        public string CurrentVersion { get; set; }
        public string AppUrl { get; set; }
        public bool IsForceUpdate { get; set; }
        public DateTime PublishDate { get; set; }
        public string Description { get; set; }
    }
}
