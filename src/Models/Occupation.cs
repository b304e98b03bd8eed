/*
 * Plain data holder: a Name and Description with a CreatedDate; User holds one.
 */
using System;

namespace Auth.API.Models
{
    public class Occupation
    {
        public int Id { get; set; }
        public DateTime CreatedDate { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
    }
}
