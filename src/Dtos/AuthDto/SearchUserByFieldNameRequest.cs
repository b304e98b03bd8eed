/*
 * Holds search fields for users: name, registration number, phone, join date, occupation and app
 * config.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class SearchUserByFieldNameRequest
    {
        /// <summary>
        /// JoinDate and occupationId are non-nullable, so a request that omits them binds
        /// DateTime.MinValue and 0.
        /// </summary>
        public DateTime JoinDate { get; set; }
        public string Name { get; set; }
        public string RegistrationNo { get; set; }
        public int appConfigId { get; set; }
        public int occupationId { get; set; }
        public string phNo { get; set; }
    }
}
