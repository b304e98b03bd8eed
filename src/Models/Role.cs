/*
 * Plain data holder with only an Id and a RoleName.
 */
using System;

namespace Auth.API.Models
{
    public class Role
    {
        public int Id { get; set; }
        public string RoleName { get; set; }
    }
}
