/*
 * Request holding only the id of the user whose online activity is logged.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class AddOnlineActivitylogRequest
    {
        public int UserId { get; set; }
    }
}
