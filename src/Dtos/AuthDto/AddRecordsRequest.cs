/*
 * Submits Items answer records plus an optional birth date and a Viber flag.
 */
using System;
using System.Collections.Generic;

namespace Auth.API.Dtos.AuthDto
{
    public class AddRecordsRequest
    {
        public DateTime? DateOfBirth { get; set; }
        public bool HasViberWithPhoneNo { get; set; }
        public List<Items> Records { get; set; }
    }
}
