/*
 * Chooses, per sending action type and application, whether email and SMS are sent.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class CreateSendingSettingRequest
    {
        public int ApplicationConfigId { get; set; }
        public bool IsSendEmail { get; set; }
        public bool IsSendSMS { get; set; }
        public int SendingActionTypeId { get; set; }
    }
}
