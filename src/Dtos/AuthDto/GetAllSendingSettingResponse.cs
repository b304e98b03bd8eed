/*
 * One sending setting row: action type id and name, application id and name, and the email and SMS
 * flags.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetAllSendingSettingResponse
    {
        public int Id { get; set; }
        public string ActionName { get; set; }
        public int ApplicationConfigId { get; set; }
        public string ApplicationConfigName { get; set; }
        public bool IsSendEmail { get; set; }
        public bool IsSendSMS { get; set; }
        public int SendingActionTypeId { get; set; }
    }
}
