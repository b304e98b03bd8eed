/*
 * The seller Android app's version string and link.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetSellerAndroidVersionResponse
    {
        public string SellerAndroidLink { get; set; }
        public string SellerAndroidVersion { get; set; }
    }
}
