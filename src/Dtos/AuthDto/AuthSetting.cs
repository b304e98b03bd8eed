using System;

namespace Auth.API.Dtos.AuthDto
{
    public class AuthSetting
    {

    }
}
