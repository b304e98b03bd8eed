/*
 * Seller login result with id, contact and name fields, a message and a URL.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class ExternalSellerLoginResponse
    {
        public int Id { get; set; }
        public int ApplicationConfigId { get; set; }
        public string Email { get; set; }
        public string LoginName { get; set; }
        public string Message { get; set; }
        public string Name { get; set; }
        public string PhoneNo { get; set; }
        /// <summary>
        /// StatusCode starts at 200, so it stays 200 unless code sets another value.
        /// </summary>
        public int StatusCode { get; set; } = 200;
        public string Url { get; set; }
    }
}
