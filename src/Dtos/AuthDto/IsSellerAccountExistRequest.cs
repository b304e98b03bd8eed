/*
 * Asks whether a seller account exists for an email or phone number.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class IsSellerAccountExistRequest
    {
        public string EmailOrPhoneNo { get; set; }
    }
}
