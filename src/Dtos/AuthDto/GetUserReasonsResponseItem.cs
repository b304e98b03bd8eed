/*
 * One reason text with its id and the id of the user.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetUserReasonsResponseItem
    {
        public int Id { get; set; }
        public string Text { get; set; }
        public int UserId { get; set; }
    }
}
