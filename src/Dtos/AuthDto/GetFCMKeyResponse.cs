/*
 * Messaging sender ids and token keys for the buyer and seller apps of one application.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetFCMKeyResponse
    {
        public int ApplicationConfigId { get; set; }
        public string Sender_Id_Buyer { get; set; }
        public string Sender_Id_Seller { get; set; }
        public string Token_Key_Buyer { get; set; }
        public string Token_Key_Seller { get; set; }
    }
}
