/*
 * One page of Users models with PageNumber, PageItems and TotalItems values.
 */
using System;
using System.Collections.Generic;
using Auth.API.Models;

namespace Auth.API.Dtos.AuthDto
{
    public class GetUsersRespond
    {
        public int PageItems { get; set; }
        public int PageNumber { get; set; }
        public int TotalItems { get; set; }
        public List<Users> Users { get; set; }
    }
}
