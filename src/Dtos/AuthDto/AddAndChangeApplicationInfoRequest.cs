/*
 * Request body carrying an application's address, phone number and Android and iOS download links,
 * keyed by ApplicationConfigId.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class AddAndChangeApplicationInfoRequest
    {
        public string Address { get; set; }
        public string AndroidDownLoadLink { get; set; }
        public int ApplicationConfigId { get; set; }
        public string IOSDownLoadLink { get; set; }
        public string PhoneNo { get; set; }
    }
}
