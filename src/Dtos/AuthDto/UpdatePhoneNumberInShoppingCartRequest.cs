/*
 * Carries a phone number and a language id.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class UpdatePhoneNumberInShoppingCartRequest
    {
        public int Language { get; set; }
        public string PhoneNo { get; set; }
    }
}
