/*
 * Request carrying a notification description and link, a SellerIdList of ids and a UserId.
 */
using System;
using System.Collections.Generic;

namespace Auth.API.Dtos.AuthDto
{
    public class CreatePushNotificationListRequest
    {
        public string Description { get; set; }
        public string Link { get; set; }
        public List<int> SellerIdList { get; set; }
        public int UserId { get; set; }
    }
}
