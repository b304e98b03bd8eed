/*
 * Pairs an item's Id and Name with its application config's id and name.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class ApplicationConfigNameResponse
    {
        public int Id { get; set; }
        public int ApplicationConfigId { get; set; }
        public string ApplicationConfigName { get; set; }
        public string Name { get; set; }
    }
}
