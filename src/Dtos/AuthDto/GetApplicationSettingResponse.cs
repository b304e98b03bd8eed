/*
 * Response combining an application's settings with contact details, download links and QR code,
 * versions for Android, iOS and the seller app, payment methods and a list of social media
 * entries.
 */
using System;
using System.Collections.Generic;

namespace Auth.API.Dtos.AuthDto
{
    public class GetApplicationSettingResponse
    {
        public string Address { get; set; }
        public string AndroidVersion { get; set; }
        public string ApkLink { get; set; }
        public string AppStoreLink { get; set; }
        public int ApplicationCofigId { get; set; }
        public string ApplicationConfigName { get; set; }
        public int CategoryLevel { get; set; }
        public string ColorCatalog { get; set; }
        public string Delivery { get; set; }
        /// <summary>
        /// DownLoadQRCode is a string; this type holds it as given and does not build it.
        /// </summary>
        public string DownLoadQRCode { get; set; }
        public string IOSVersion { get; set; }
        public bool IsChargesForExtraWeight { get; set; }
        public bool IsControlSetting { get; set; }
        public bool IsMemberpoint { get; set; }
        public bool IsShowSoldListCount { get; set; }
        public bool IsShowWishListCount { get; set; }
        public bool Phase2 { get; set; }
        public string PhoneNo { get; set; }
        public string PointType { get; set; }
        public string Promotion { get; set; }
        public string SellerAndroidVersion { get; set; }
        public string TotalAmtForFreeDeliFee { get; set; }
        public string WebsiteUrl { get; set; }
        public string iosLink { get; set; }
        /// <summary>
        /// paymentMethod is a single PaymentMethods object, while socialMedia is a list; either may
        /// be null when not filled.
        /// </summary>
        public PaymentMethods paymentMethod { get; set; }
        public List<SocialMedias> socialMedia { get; set; }
    }
}
