/*
 * Paged request for sending settings of one application configuration.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetAllSendingSettingRequest
    {
        public int ApplicationConfigId { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }
}
