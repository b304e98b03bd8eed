/*
 * Paged customer search within one application, filtered by name, phone number, birth date or
 * month.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetCustomerListRequest
    {
        public int ApplicationConfigId { get; set; }
        public string Name { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public string PhoneNo { get; set; }
        /// <summary>
        /// Both date filters are nullable so a request can send neither.
        /// </summary>
        public DateTime? SearchbyDateOfBirth { get; set; }
        public DateTime? SearchbyMonth { get; set; }
        public int UserId { get; set; }
    }
}
