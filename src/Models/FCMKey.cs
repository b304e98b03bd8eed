/*
 * Plain data holder: for one ApplicationConfigId, separate sender id and token key strings for the
 * buyer side and the seller side.
 */
using System;

namespace Auth.API.Models
{
    public class FCMKey
    {
        public int Id { get; set; }
        public int ApplicationConfigId { get; set; }
        public string Sender_Id_Buyer { get; set; }
        public string Sender_Id_Seller { get; set; }
        public string Token_Key_Buyer { get; set; }
        public string Token_Key_Seller { get; set; }
    }
}
