/*
 * Returns a Yes flag with a StatusCode that starts at 200.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class IsSellerAccountExistResponse
    {
        public int StatusCode { get; set; } = 200;
        public bool Yes { get; set; }
    }
}
