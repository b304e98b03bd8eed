/*
 * A role with its name, its AuthSetting permission entries, and its users with their count.
 */
using System;
using System.Collections.Generic;

namespace Auth.API.Dtos.AuthDto
{
    public class GetRoleInfoByRoleIdResponse
    {
        public int Id { get; set; }
        public List<AuthSetting> AuthenticationSettingList { get; set; }
        public string Name { get; set; }
        public int UserCount { get; set; }
        public List<GetUserInfoResponse> UserInfoList { get; set; }
    }
}
