/*
 * Plain data holder: a Name and Description; User holds one.
 */
using System;

namespace Auth.API.Models
{
    public class UserType
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
    }
}
