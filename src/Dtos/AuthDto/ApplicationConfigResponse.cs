/*
 * Response describing one application configuration: branding colors, logo, store app ids, banner
 * and ad sizes for app and web, and several API base URLs.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class ApplicationConfigResponse
    {
        public string ADSize { get; set; }
        public string AccentColor { get; set; }
        public string AndroidAppId { get; set; }
        public string ApiUrl { get; set; }
        /// <summary>
        /// The URL properties ending in New are separate strings from ApiUrl; nothing here derives
        /// one from another.
        /// </summary>
        public string ApiUrlAuthNew { get; set; }
        public string ApiUrlDeliveryNew { get; set; }
        public string ApiUrlMemberpointNew { get; set; }
        public string ApiUrlNew { get; set; }
        public int ApplicationCofigId { get; set; }
        public string BannerSize { get; set; }
        public string Description { get; set; }
        public string IosAppId { get; set; }
        public bool IsMemberpoint { get; set; }
        public string LogoUrl { get; set; }
        public string Name { get; set; }
        public string PrimaryColor { get; set; }
        /// <summary>
        /// ProjectVersion is nullable, so null means no version was set rather than 0.
        /// </summary>
        public int? ProjectVersion { get; set; }
        public string SecondaryColor { get; set; }
        public string WebADSize { get; set; }
        public string WebBannerSize { get; set; }
    }
}
