/*
 * Describes one log entry sent to the logger service: where it happened, the messages, the request
 * payloads, the platform, the status and the time.
 */
using System;

namespace Auth.API.Dtos.LoggerService
{
    public class InfoRequest
    {
        public string ActionName { get; set; }
        public string AdditionalReqJson { get; set; }
        public string Description { get; set; }
        public string FileName { get; set; }
        public string InnerMessage { get; set; }
        public bool IsNeedPushNotiSent { get; set; }
        public int LineNumber { get; set; }
        public string Message { get; set; }
        public string MethodName { get; set; }
        public DateTime OccurDateTime { get; set; }
        /// <summary>
        /// PlatForm is a string, while RequestPlatForm holds int ids such as WEBSITE = 1.
        /// </summary>
        public string PlatForm { get; set; }
        public string RequestJson { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// StatusCode is a string here, whereas the response DTOs hold an int.
        /// </summary>
        public string StatusCode { get; set; }
    }
}
