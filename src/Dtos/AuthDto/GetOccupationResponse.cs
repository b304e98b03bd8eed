/*
 * An occupation with its id, name, description and creation date.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetOccupationResponse
    {
        public int Id { get; set; }
        public DateTime CreatedDate { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
    }
}
