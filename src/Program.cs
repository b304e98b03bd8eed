/*
 * Starts the Auth API: loads AuthConst values, sets up log4net from log4net.config, and registers
 * a SQLite AuthContext, scoped services and JWT bearer authentication. Startup then migrates and
 * seeds the database; requests to /swagger pass a Basic login check, then bearer authentication
 * and authorization, before reaching controllers.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Auth.API.Const;
using Auth.API.Context;
using Auth.API.Helpers;
using Auth.API.Interfaces.Repos;
using Auth.API.Interfaces.Services;
using Auth.API.Repos;
using Auth.API.Services;
using Auth.Services;
using log4net;
using log4net.Config;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using SwaggerLoginRequest = Auth.API.Dtos.SwaggerAuthService.LoginRequest;

// Must run before the AuthConst values read below, such as DB_CONNECTION and TOKEN_SECRET.
AuthConst.loadConfigData();
// GetEntryAssembly can return null, so the assembly holding AuthConst supplies the repository in
// that case.
XmlConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly() ?? typeof(AuthConst).Assembly),
    new FileInfo(Path.Combine(AppContext.BaseDirectory, "log4net.config")));

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.EntityFrameworkCore.Database.Command", LogLevel.Warning);
var services = builder.Services;

services.AddDbContext<AuthContext>(options => options.UseSqlite(AuthConst.DB_CONNECTION));
services.AddControllers();
services.AddAutoMapper(config => { }, typeof(AutoMapperProfiles));
services.AddHttpContextAccessor();
services.AddMemoryCache();
services.AddScoped<IAuthRepository, AuthRepository>();
services.AddScoped<IAuthServices, AuthServices>();
services.AddScoped<IOtherApplicationServices, OtherApplicationServices>();
services.AddScoped<ILoggerService, LoggerService>();
services.AddScoped<IMemberPointServices, MemberPointServices>();
services.AddScoped<IDeliveryServices, DeliveryServices>();
services.AddScoped<ISwaggerAuthService, SwaggerAuthService>();
services.AddScoped<ActionActivity>();
services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
{
    options.MapInboundClaims = true;
    options.TokenValidationParameters = new TokenValidationParameters
    {
        ValidateLifetime = AuthConst.TOKEN_VALIDATELIFETIME,
        ValidateIssuerSigningKey = AuthConst.TOKEN_VALIDATEISSUERSIGNINGKEY,
        IssuerSigningKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(AuthConst.TOKEN_SECRET)),
        ValidateIssuer = AuthConst.TOKEN_VALIDATEISSUER,
        ValidateAudience = AuthConst.TOKEN_VALIDATEAUDIENCE,
        ValidIssuer = AuthConst.TOKEN_ISSUER,
    };
});
services.AddAuthorization();
services.AddSwaggerGen(c => c.CustomSchemaIds(type => type.FullName));

var app = builder.Build();

// AuthContext is scoped, so a scope is made; migrating before seeding lets the seed find its
// tables.
using (var scope = app.Services.CreateScope())
{
    var context = scope.ServiceProvider.GetRequiredService<AuthContext>();
    context.Database.Migrate();
    Seed.SeedUser(context);
}

// The documentation page asks for a documentation login, checked by the login service.
app.UseWhen(http => http.Request.Path.StartsWithSegments("/swagger"), docs => docs.Use(async (http, next) =>
{
    string header = http.Request.Headers.Authorization;
    // Decoded bytes are always fewer than the Base64 characters, so the header length is room
    // enough; TryFromBase64String gives false on bad input.
    var bytes = new byte[header?.Length ?? 0];
    if (header != null && header.StartsWith("Basic ") && Convert.TryFromBase64String(header.Substring(6), bytes, out int length))
    {
        // At most two parts keep colons in the password: 'user:pa:ss' gives 'user' and 'pa:ss',
        // and no colon gives an empty password.
        var credentials = Encoding.UTF8.GetString(bytes, 0, length).Split(':', 2);
        var login = new SwaggerLoginRequest { UserName = credentials[0], Password = credentials.Length > 1 ? credentials[1] : "" };
        if (await http.RequestServices.GetRequiredService<ISwaggerAuthService>().Login(login))
        {
            await next();
            return;
        }
    }
    // A missing, malformed or refused header ends here without calling next, and the challenge
    // header makes browsers ask for the login.
    http.Response.Headers.WWWAuthenticate = "Basic realm=\"Auth.API documentation\"";
    http.Response.StatusCode = StatusCodes.Status401Unauthorized;
}));
app.UseSwagger();
app.UseSwaggerUI();

// Authentication must come before authorization so the bearer user is known when access is
// checked.
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();

app.Run();

public partial class Program
{
}
