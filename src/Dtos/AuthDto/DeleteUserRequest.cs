/*
 * Identifies a user to delete with a reason id and description.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class DeleteUserRequest
    {
        public string Description { get; set; }
        public int ReasonId { get; set; }
        public int UserId { get; set; }
    }
}
