using System;

namespace Auth.API.Dtos.AuthDto
{
    public class IsSellerAccountExistResponse
    {
        public int StatusCode { get; set; }
        public bool Yes { get; set; }
    }
}
