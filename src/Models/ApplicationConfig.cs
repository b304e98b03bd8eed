/*
 * Holds one application's branding, service URLs, app ids, ad and banner sizes, feature flags and
 * SMS settings; other records point to it by ApplicationConfigId.
 */
using System;

namespace Auth.API.Models
{
    public class ApplicationConfig
    {
        public int Id { get; set; }
        public string AccentColor { get; set; }
        public string AndroidAppId { get; set; }
        public string ApiUrl { get; set; }
        public string ApiUrlAuthNew { get; set; }
        public string ApiUrlDeliveryNew { get; set; }
        public string ApiUrlMemberpointNew { get; set; }
        public string ApiUrlNew { get; set; }
        public string BgUrlForDigitalMemberCard { get; set; }
        /// <summary>
        /// This is an int, so 0 is a stored value and not an absence.
        /// </summary>
        public int DailySMSLimitCount { get; set; }
        public string Description { get; set; }
        public string IosAppId { get; set; }
        public bool IsMemberpoint { get; set; }
        public bool IsSoldCount { get; set; }
        public bool IsWishList { get; set; }
        public string LogoUrl { get; set; }
        public string MobileADSize { get; set; }
        public string MobileBannerSize { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string PrimaryColor { get; set; }
        /// <summary>
        /// Nullable; EnumType-style values come from ProjectVersion (Old = 1, New = 2), and null
        /// matches neither.
        /// </summary>
        public int? ProjectVersion { get; set; }
        public string SMSShortCodeVMG { get; set; }
        public string SecondaryColor { get; set; }
        public string WebADSize { get; set; }
        public string WebBannerSize { get; set; }
    }
}
