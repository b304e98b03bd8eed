/*
 * Single flag telling whether seller access is member-point only.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetSellerAppAccess
    {
        public bool IsMemberpointOnly { get; set; }
    }
}
