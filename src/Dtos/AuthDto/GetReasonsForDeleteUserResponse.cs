/*
 * One reason for deleting a user, as id plus text.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetReasonsForDeleteUserResponse
    {
        public int Id { get; set; }
        public string Text { get; set; }
    }
}
