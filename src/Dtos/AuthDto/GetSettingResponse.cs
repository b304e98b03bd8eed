/*
 * Pairs an application name with one boolean setting value.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetSettingResponse
    {
        public string ApplicationName { get; set; }
        public bool Isbool { get; set; }
    }
}
