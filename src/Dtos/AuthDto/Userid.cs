/*
 * Wraps a single user id.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class Userid
    {
        public int UserId { get; set; }
    }
}
