/*
 * Carries the editable fields of an application config, chosen by ApplicationConfigId.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class UpdateApplicationConfigRequest
    {
        public string AccentColor { get; set; }
        public string ApiUrl { get; set; }
        /// <summary>
        /// ApplicationConfig also has AndroidAppId, IosAppId, the ApiUrl*New URLs, IsMemberpoint,
        /// ProjectVersion and SMSShortCodeVMG, none of which appear in this request.
        /// </summary>
        public int ApplicationConfigId { get; set; }
        public string BgUrlForDigitalMemberCard { get; set; }
        public int DailySMSLimitCount { get; set; }
        public string Description { get; set; }
        public bool IsSoldCount { get; set; }
        public bool IsWishList { get; set; }
        public string LogoUrl { get; set; }
        public string MobileADSize { get; set; }
        public string MobileBannerSize { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string PrimaryColor { get; set; }
        public string SecondaryColor { get; set; }
        public string WebADSize { get; set; }
        public string WebBannerSize { get; set; }
    }
}
