/*
 * Wraps a status code with the seller app access flags.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class CheckUserAccessResponse
    {
        public int StatusCode { get; set; }
        public GetSellerAppAccess getSellerAppAccess { get; set; }
    }
}
