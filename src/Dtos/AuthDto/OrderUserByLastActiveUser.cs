/*
 * Pairs a user id with an optional last active date.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class OrderUserByLastActiveUser
    {
        public DateTime? LastActiveDate { get; set; }
        public int UserId { get; set; }
    }
}
