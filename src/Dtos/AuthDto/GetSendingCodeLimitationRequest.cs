/*
 * Asks for the code sending limits of one application.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetSendingCodeLimitationRequest
    {
        public int ApplicatinConfigId { get; set; }
    }
}
