/*
 * Data shown on a user's digital member card: name, background, QR code and dates.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetUserInfoForDigitalMemberCardResponse
    {
        public string BackgroundUrl { get; set; }
        /// <summary>
        /// MemberPoint_EndDate is required while Member_StartDate may be null.
        /// </summary>
        public DateTime MemberPoint_EndDate { get; set; }
        public DateTime? Member_StartDate { get; set; }
        public string QRCode { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
    }
}
