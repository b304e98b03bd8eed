/*
 * Returns one role as its id and display name.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetRoleResponse
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
