/*
 * Serves the HTTP endpoints of an authentication and user-account API under the route api/Auth.
 * The endpoints cover logins, token refresh, password and registration flows, profile and address
 * changes, user searches, roles, terms, settings and per-application configuration. Nearly every
 * action is a thin wrapper: it reads the caller's user id, role and application config id from the
 * JWT claims and the raw Authorization header, passes them with the request to IAuthRepository,
 * and turns the repository's StatusCode into an HTTP result. Some actions first ask
 * IOtherApplicationServices whether the caller may act on UserAccount, but only for application
 * config ids in AUTH_APP_CONFIG_ID_LIST. Failures go to one or more of three sinks: the static
 * log4net logger, the LogMsg helper, and ILoggerService with an InfoRequest record.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;
using Auth.API.Interfaces.Services;
using Auth.API.Interfaces.Repos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Auth.API.Dtos;
using Auth.API.Dtos.AuthDto;
using Auth.API.Dtos.LoggerService;
using Auth.API.Dtos.MembershipDto;
using System.Net;
using Auth.API.Helpers;
using System.Net.Mail;
using Microsoft.AspNetCore.Authorization;
using System.Reflection;
using Microsoft.AspNetCore.Http;

namespace Auth.API.Controllers
{
    /// <summary>
    /// The [controller] token resolves to Auth, so every route below sits under api/Auth.
    /// ApiController makes complex parameters bind from the body unless they are marked FromForm or
    /// FromQuery, makes simple parameters bind from the query string, and answers 400 on its own
    /// when model validation fails, before the action body runs.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class AuthController : ControllerBase
    {
        /// <summary>
        /// Does the real work for almost every action. Its responses carry a StatusCode and a
        /// Message, and the actions map these onto HTTP results: usually 401 to Unauthorized, 500
        /// to a 500 carrying the same body, sometimes 400 to BadRequest, and every other code to
        /// 200 Ok.
        /// </summary>
        private readonly IAuthRepository _repo;
        /// <summary>
        /// Used only for the UserAccount permission checks in DeleteUser, DeleteUserWithReason,
        /// CreateUserByAdmin, UpdateUserByAdmin, GetSellerList and GetSellerInfo. Each of those
        /// checks is skipped when the application config id is not in AUTH_APP_CONFIG_ID_LIST.
        /// </summary>
        private readonly IOtherApplicationServices _otherAppServices;
        /// <summary>
        /// Used in two places: GenerateToken in RefreshToken, and the image upload in
        /// CreateAndUpdateDigitalMemberCard.
        /// </summary>
        private readonly IAuthServices authServices;
        /// <summary>
        /// Receives structured InfoRequest failure records from Login, the three social logins,
        /// ForgotPassword, Registration, the two delete-reason lookups, ExternalSellerLogin and
        /// IsSellerAccountExist. The other actions log only through the static logger, or not at
        /// all.
        /// </summary>
        private readonly ILoggerService _logService;
        private readonly IMemberPointServices _memberPointServices;
        /// <summary>
        /// Supplies the current principal's Identity.Name for the tester-prefix checks. The same
        /// principal is also reachable through ControllerBase.User, which the claim reads use.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// One logger is shared by all instances. GetCurrentMethod().DeclaringType resolves to
        /// AuthController while the static initializer runs, so the entries carry this class's
        /// name.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// All dependencies come from ASP.NET Core dependency injection. Each one is stored as
        /// given, with no null checks, so a missing registration fails when the controller is
        /// activated rather than inside an action.
        /// </summary>
        public AuthController(
            IAuthRepository repo,
            IOtherApplicationServices otherAppServices,
            IAuthServices authServices,
            ILoggerService logService,
            IMemberPointServices memberPointServices,
            IHttpContextAccessor httpContextAccessor
            )
        {
            _memberPointServices = memberPointServices;
            _repo = repo;
            _otherAppServices = otherAppServices;
            this.authServices = authServices;
            _logService = logService;
            _httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// Sends the credentials to the repository and maps its StatusCode: 401 gives Unauthorized
        /// with the body, 500 gives a 500 with the body, and any other code returns Ok with the
        /// body. Both failure codes are reported twice, once through LogMsg and once as an
        /// InfoRequest through ILoggerService.
        /// </summary>
        [HttpPost("login")]
        public async Task<IActionResult> Login(LoginRequest request)
        {
            try
            {
                var response = await _repo.Login(request);
                if (response.StatusCode == 401)
                {
                    // The route value "action" holds the name of the matched action, here Login.
                    // That name labels both the LogMsg entry and the MethodName of the record
                    // below.
                    LogMsg.Error(ControllerContext.RouteData.Values["action"].ToString(), new Exception(response.Message));
                    // Only these four request fields are serialized into the log record, so any
                    // other field of LoginRequest stays out of RequestJson.
                    string jsonReq = JsonConvert.SerializeObject(new { request.ApplicationConfigId, request.EmailOrPhoneNo, request.Language, request.UserType });
                    // Description stamps local server time with the format hh, a 12-hour clock
                    // with no AM/PM marker. A failure at 14:05:09 therefore shows its time part as
                    // 02:05:09, the same as one at 02:05:09.
                    InfoRequest logReq = new InfoRequest()
                    {
                        Description = "Error occurred processing Login at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                        RequestJson = jsonReq,
                        PlatForm = "1",
                        MethodName = ControllerContext.RouteData.Values["action"].ToString(),
                        Status = "fail",
                        ActionName = "Login",
                        StatusCode = "401",
                        IsNeedPushNotiSent = false,
                        AdditionalReqJson = "",
                        Message = response.Message
                    };
                    // The Exception is built only from the repository's Message and is never
                    // thrown. It just carries that text to the logger.
                    _logService.Error(logReq, new Exception(response.Message));
                    return Unauthorized(response);
                }
                else if (response.StatusCode == 500)
                {
                    // The 500 branch builds the same pair of log entries as the 401 branch, so
                    // both paths leave identical traces apart from Message.
                    LogMsg.Error(ControllerContext.RouteData.Values["action"].ToString(), new Exception(response.Message));
                    string jsonReq = JsonConvert.SerializeObject(new { request.ApplicationConfigId, request.EmailOrPhoneNo, request.Language, request.UserType });
                    InfoRequest logReq = new InfoRequest()
                    {
                        Description = "Error occurred processing Login at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                        RequestJson = jsonReq,
                        PlatForm = "1",
                        MethodName = ControllerContext.RouteData.Values["action"].ToString(),
                        Status = "fail",
                        ActionName = "Login",
                        StatusCode = "401",
                        IsNeedPushNotiSent = false,
                        AdditionalReqJson = "",
                        Message = response.Message
                    };
                    _logService.Error(logReq, new Exception(response.Message));
                    // StatusCode(response.StatusCode, response) reuses the code the repository
                    // set, which this branch already knows is 500, and sends the repository body
                    // with it.
                    return StatusCode(response.StatusCode, response);
                }
                // Success is written only to the static logger, as a fixed text with no user
                // detail.
                log.Info("Login => Success");
                return Ok(response);
            }
            catch (System.Exception e)
            {
                // This path is reached when the repository call or the logging inside the try
                // throws. The exception is logged, and the client gets a bare 500 with no body.
                LogMsg.Error(ControllerContext.RouteData.Values["action"].ToString(), e);
                string jsonReq = JsonConvert.SerializeObject(new { request.ApplicationConfigId, request.EmailOrPhoneNo, request.Language, request.UserType });
                // Same record as in the failure branches but without Message, since there is no
                // repository response on this path.
                InfoRequest logReq = new InfoRequest()
                {
                    Description = "Error occurred processing Login at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                    RequestJson = jsonReq,
                    PlatForm = "1",
                    MethodName = ControllerContext.RouteData.Values["action"].ToString(),
                    Status = "fail",
                    ActionName = "Login",
                    StatusCode = "401",
                    IsNeedPushNotiSent = false,
                    AdditionalReqJson = ""
                };
                _logService.Error(logReq, e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Same status mapping as Login, but failures go only to the static logger as fixed texts.
        /// No InfoRequest record is written and nothing from the request is logged.
        /// </summary>
        [HttpPost("sellerLogin")]
        public async Task<IActionResult> SellerLogin(SellerLoginRequest request)
        {
            try
            {
                var response = await _repo.SellerLogin(request);
                if (response.StatusCode == 401)
                {
                    log.Info("Login => Unauthorized");
                    return Unauthorized(response);
                }
                else if (response.StatusCode == 500)
                {
                    log.Info("Login => Status500InternalServerError");
                    return StatusCode(response.StatusCode, response);
                }
                log.Info("Login => Success");
                return Ok(response);
            }
            catch (System.Exception e)
            {
                // Only the exception message is logged here; the stack trace and any inner
                // exception are dropped.
                log.Error(e.Message);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Its body matches SellerLogin and calls the same _repo.SellerLogin, so a change made to
        /// one route's handling does not reach the other.
        /// </summary>
        [HttpPost("v2/sellerLogin")]
        public async Task<IActionResult> SellerLogin_V2(SellerLoginRequest request)
        {
            try
            {
                var response = await _repo.SellerLogin(request);
                if (response.StatusCode == 401)
                {
                    log.Info("Login => Unauthorized");
                    return Unauthorized(response);
                }
                else if (response.StatusCode == 500)
                {
                    log.Info("Login => Status500InternalServerError");
                    return StatusCode(response.StatusCode, response);
                }
                log.Info("Login => Success");
                return Ok(response);
            }
            catch (System.Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Issues a new token pair when the caller sends an access token together with the refresh
        /// token stored for that user. ReadJwtToken only parses the token and checks neither
        /// signature nor lifetime, so an expired access token still yields its claims. Acceptance
        /// rests on the refresh token comparison below.
        /// </summary>
        [HttpPost("refreshtoken")]
        public async Task<ActionResult<TokenResponse>> RefreshToken(RefreshTokenRequest request)
        {
            try
            {
                string token = request.AccessToken;

                var handler = new JwtSecurityTokenHandler();
                var jsonToken = handler.ReadJwtToken(token);

                // JwtSecurityToken.Claims keeps the raw JWT claim names, so the user id is found
                // under nameid rather than ClaimTypes.NameIdentifier. First throws when that claim
                // is absent, and int.Parse throws on a non-numeric value. Either way the catch
                // returns 500, not 401.
                string nameId = jsonToken.Claims.First(claim => claim.Type == "nameid").Value;

                var userId = int.Parse(nameId);

                // Looks the user up together with its stored UserToken for the application config
                // id given in the request body, not one taken from the token.
                var userFromRepo = await _repo.GetUserFromUserId(userId, request.ApplicationConfigId);

                //validate refresh jwt bearer token
                if (userFromRepo == null || userFromRepo.UserToken == null || userFromRepo.UserToken.RefreshToken != request.RefreshToken)
                    return Unauthorized();

                // Builds the new access and refresh tokens from the stored user, the constant
                // TOKEN_SECRET and the request's application config id.
                var response = authServices.GenerateToken(userFromRepo, Const.AuthConst.TOKEN_SECRET, request.ApplicationConfigId);

                // The stored pair is overwritten in memory. After a successful save, the refresh
                // token the caller just presented no longer matches, so a second call with it
                // returns 401.
                userFromRepo.UserToken.AccessToken = response.AccessToken;
                userFromRepo.UserToken.RefreshToken = response.RefreshToken;
                // CreatedDate takes local server time, not UTC.
                userFromRepo.UserToken.CreatedDate = DateTime.Now;

                // The new tokens go to the client only when SaveAll reports success. Otherwise the
                // client gets a bare 500, and the generated pair is never sent.
                if (await _repo.SaveAll())
                    return Ok(response);

                return StatusCode(500);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                return StatusCode(500);
            }

        }

        /// <summary>
        /// Unlike Login, a 401 from the repository is returned without any logging. Only 500
        /// responses and exceptions are recorded, and success goes to the static logger.
        /// </summary>
        [HttpPost("facebookLogin")]
        public async Task<IActionResult> FacebookLogin(FacebookLoginRequest request)
        {
            try
            {
                var response = await _repo.FacebookLogin(request);
                if (response.StatusCode == 401)
                {
                    return Unauthorized(response);
                }
                else if (response.StatusCode == 500)
                {
                    LogMsg.Error(ControllerContext.RouteData.Values["action"].ToString(), new Exception(response.Message));
                    // JsonConvert serializes every public property of the request, so everything
                    // the client sent in FacebookLoginRequest lands in RequestJson.
                    string jsonReq = JsonConvert.SerializeObject(request);
                    InfoRequest logReq = new InfoRequest()
                    {
                        Description = "Error occurred processing facebook Login at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                        RequestJson = jsonReq,
                        PlatForm = "1",
                        MethodName = ControllerContext.RouteData.Values["action"].ToString(),
                        Status = "fail",
                        ActionName = "facebookLogin",
                        StatusCode = "401",
                        IsNeedPushNotiSent = false,
                        AdditionalReqJson = "",
                        Message = response.Message
                    };
                    _logService.Error(logReq, new Exception(response.Message));
                    return StatusCode(response.StatusCode, response);
                }
                log.Info("Login => Success");
                return Ok(response);
            }
            catch (System.Exception e)
            {
                // Exceptions get the same two log entries as the 500 branch, minus Message, and
                // the client receives a bare 500.
                LogMsg.Error(ControllerContext.RouteData.Values["action"].ToString(), e);
                string jsonReq = JsonConvert.SerializeObject(request);
                InfoRequest logReq = new InfoRequest()
                {
                    Description = "Error occurred processing facebook Login at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                    RequestJson = jsonReq,
                    PlatForm = "1",
                    MethodName = ControllerContext.RouteData.Values["action"].ToString(),
                    Status = "fail",
                    ActionName = "facebookLogin",
                    StatusCode = "401",
                    IsNeedPushNotiSent = false,
                    AdditionalReqJson = ""
                };
                _logService.Error(logReq, e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Same flow as FacebookLogin, calling _repo.GoogleLogin. A successful login writes nothing
        /// to the static logger.
        /// </summary>
        [HttpPost("GoogleLogin")]
        public async Task<IActionResult> GoogleLogin(GoogleLoginRequest request)
        {
            try
            {
                var response = await _repo.GoogleLogin(request);
                if (response.StatusCode == 401)
                {
                    return Unauthorized(response);
                }
                else if (response.StatusCode == 500)
                {
                    LogMsg.Error(ControllerContext.RouteData.Values["action"].ToString(), new Exception(response.Message));
                    // The whole GoogleLoginRequest is serialized into the log record, as in
                    // FacebookLogin.
                    string jsonReq = JsonConvert.SerializeObject(request);
                    InfoRequest logReq = new InfoRequest()
                    {
                        Description = "Error occurred processing google Login at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                        RequestJson = jsonReq,
                        PlatForm = "1",
                        MethodName = ControllerContext.RouteData.Values["action"].ToString(),
                        Status = "fail",
                        ActionName = "googleLogin",
                        StatusCode = "401",
                        IsNeedPushNotiSent = false,
                        AdditionalReqJson = "",
                        Message = response.Message
                    };
                    _logService.Error(logReq, new Exception(response.Message));
                    return StatusCode(response.StatusCode, response);
                }
                return Ok(response);
            }
            catch (System.Exception e)
            {
                LogMsg.Error(ControllerContext.RouteData.Values["action"].ToString(), e);
                string jsonReq = JsonConvert.SerializeObject(request);
                InfoRequest logReq = new InfoRequest()
                {
                    Description = "Error occurred processing google Login at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                    RequestJson = jsonReq,
                    PlatForm = "1",
                    MethodName = ControllerContext.RouteData.Values["action"].ToString(),
                    Status = "fail",
                    ActionName = "googleLogin",
                    StatusCode = "401",
                    IsNeedPushNotiSent = false,
                    AdditionalReqJson = ""
                };
                _logService.Error(logReq, e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Same flow as GoogleLogin, calling _repo.AppleLogin: 401 is returned silently, while 500
        /// and exceptions are logged with the full request.
        /// </summary>
        [HttpPost("appleLogin")]
        public async Task<IActionResult> AppleLogin(AppleLoginRequest request)
        {
            try
            {
                var response = await _repo.AppleLogin(request);
                if (response.StatusCode == 401)
                {
                    return Unauthorized(response);
                }
                else if (response.StatusCode == 500)
                {
                    LogMsg.Error(ControllerContext.RouteData.Values["action"].ToString(), new Exception(response.Message));
                    string jsonReq = JsonConvert.SerializeObject(request);
                    InfoRequest logReq = new InfoRequest()
                    {
                        Description = "Error occurred processing apple Login at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                        RequestJson = jsonReq,
                        PlatForm = "1",
                        MethodName = ControllerContext.RouteData.Values["action"].ToString(),
                        Status = "fail",
                        ActionName = "appleLogin",
                        StatusCode = "401",
                        IsNeedPushNotiSent = false,
                        AdditionalReqJson = "",
                        Message = response.Message
                    };
                    _logService.Error(logReq, new Exception(response.Message));
                    return StatusCode(response.StatusCode, response);
                }
                return Ok(response);
            }
            catch (System.Exception e)
            {
                LogMsg.Error(ControllerContext.RouteData.Values["action"].ToString(), e);
                string jsonReq = JsonConvert.SerializeObject(request);
                InfoRequest logReq = new InfoRequest()
                {
                    Description = "Error occurred processing apple Login at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                    RequestJson = jsonReq,
                    PlatForm = "1",
                    MethodName = ControllerContext.RouteData.Values["action"].ToString(),
                    Status = "fail",
                    ActionName = "appleLogin",
                    StatusCode = "401",
                    IsNeedPushNotiSent = false,
                    AdditionalReqJson = ""
                };
                _logService.Error(logReq, e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Adds a 400 branch ahead of the 500 one, so a repository 400 reaches the client as
        /// BadRequest with the body. RequestLimit is applied with the key LimitByIp and the values
        /// 100 for NoOfRequest and 5 for Seconds. How those values act is decided by that
        /// attribute.
        /// </summary>
        [HttpPost("forgotpassword")]
        [RequestLimit("LimitByIp", NoOfRequest = 100, Seconds = 5)]
        public async Task<IActionResult> ForgotPassword(ForgotPasswordRequest request)
        {
            try
            {
                var response = await _repo.ForgotPassword(request);
                if (response.StatusCode == 401)
                {
                    return Unauthorized(response);
                }
                else if (response.StatusCode == 400)
                {
                    return BadRequest(response);
                }
                else if (response.StatusCode == 500)
                {
                    // Only the 500 branch writes logs. The 401 and 400 answers go out without any
                    // record.
                    LogMsg.Error(ControllerContext.RouteData.Values["action"].ToString(), new Exception(response.Message));
                    string jsonReq = JsonConvert.SerializeObject(request);
                    InfoRequest logReq = new InfoRequest()
                    {
                        Description = "Error occurred processing forget password at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                        RequestJson = jsonReq,
                        PlatForm = "0",
                        MethodName = ControllerContext.RouteData.Values["action"].ToString(),
                        Status = "fail",
                        ActionName = "forgetpassword",
                        StatusCode = "500",
                        IsNeedPushNotiSent = false,
                        AdditionalReqJson = "",
                        Message = response.Message
                    };
                    _logService.Error(logReq, new Exception(response.Message));
                    return StatusCode(response.StatusCode, response);
                }
                return Ok(response);
            }
            catch (System.Exception e)
            {
                // The exception path builds the same record as the 500 branch, apart from PlatForm
                // and the missing Message.
                LogMsg.Error(ControllerContext.RouteData.Values["action"].ToString(), e);
                string jsonReq = JsonConvert.SerializeObject(request);
                InfoRequest logReq = new InfoRequest()
                {
                    Description = "Error occurred processing forget password at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                    RequestJson = jsonReq,
                    PlatForm = "1",
                    MethodName = ControllerContext.RouteData.Values["action"].ToString(),
                    Status = "fail",
                    ActionName = "forgetpassword",
                    StatusCode = "500",
                    IsNeedPushNotiSent = false,
                    AdditionalReqJson = ""
                };
                _logService.Error(logReq, e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The bare string parameter is a simple type, so under ApiController it binds from the
        /// query string, not the body. There is no try/catch, so an exception from the repository
        /// leaves this action unhandled instead of becoming a 500 here.
        /// </summary>
        [HttpPost("forgotpasswordseller")]
        [RequestLimit("LimitByIp", NoOfRequest = 100, Seconds = 5)]
        public async Task<IActionResult> ForgotPasswordSeller(string EmailorPhone)
        {
            var response = await _repo.ForgotPasswordSeller(EmailorPhone);
            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }

        /// <summary>
        /// Only 401 and 500 are mapped. Any other StatusCode from the repository, 400 included, is
        /// sent with 200 Ok. An exception is not caught in this action.
        /// </summary>
        [HttpPost("verifycode")]
        public async Task<IActionResult> VerifyCode(VerifyCodeRequest request)
        {
            var response = await _repo.VerifyCode(request);
            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }

        /// <summary>
        /// Maps 401, 500 and 400; since these codes are distinct, the order of the checks does not
        /// change the outcome. Every other code falls through to Ok. RequestLimit uses the same
        /// settings as ForgotPassword.
        /// </summary>
        [HttpPost("resendcode")]
        [RequestLimit("LimitByIp", NoOfRequest = 100, Seconds = 5)]
        public async Task<IActionResult> ResendCode(ResendCodeRequest request)
        {
            var response = await _repo.ResendCode(request);
            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            else if (response.StatusCode == 400)
            {
                return BadRequest(response);
            }
            return Ok(response);
        }

        /// <summary>
        /// Takes the user id from the caller's NameIdentifier claim, not from the request.
        /// FindFirst returns null when the claim is missing, so the .Value access throws, and with
        /// no try/catch the action fails unhandled.
        /// </summary>
        [HttpPost("passwordreset")]
        public async Task<IActionResult> PasswordReset(PasswordResetRequest request)
        {
            int userId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
            // The cross-user reset path is open only to callers whose Role claim, parsed as an
            // int, equals USER_TYPE_SELLER. Any other caller gets a 401 with no body, and the
            // repository is never called.
            if (request.isBuyerResetFromSeller == true)
            {
                var isSeller = int.Parse(User.FindFirst(ClaimTypes.Role).Value) == Const.AuthConst.USER_TYPE_SELLER;
                if (!isSeller)
                {
                    return Unauthorized();
                }
            }
            // The repository gets the caller's id in every case. Whose password actually changes
            // on the seller path is decided from the request inside the repository.
            var response = await _repo.PasswordReset(request, userId);
            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            else if (response.StatusCode == 400)
            {
                // Unlike the other branches, a 400 sends only the Message string rather than the
                // whole response object.
                return BadRequest(response.Message);
            }
            return Ok(response);
        }

        /// <summary>
        /// The user id comes from the NameIdentifier claim. Only 401 and 500 are mapped, so other
        /// codes return Ok, and exceptions are not caught here.
        /// </summary>
        [HttpPost("changepassword")]
        public async Task<IActionResult> ChangePassword(ChangePasswordRequest request)
        {
            int userId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
            var response = await _repo.ChangePassword(request, userId);
            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }

        /// <summary>
        /// Binds from form data, which lets the request carry file fields alongside text. Failures
        /// are logged with the Password property stripped from the JSON copy of the request.
        /// </summary>
        [HttpPost("registration")]
        public async Task<IActionResult> Registration([FromForm]RegistrationRequest request)
        {
            try
            {
                var response = await _repo.Registration(request);

                if (response.StatusCode == 401)
                {
                    return Unauthorized(response);
                }
                else if (response.StatusCode == 500)
                {
                    LogMsg.Error(ControllerContext.RouteData.Values["action"].ToString(), new Exception(response.Message));
                    // JObject.FromObject turns the request into a mutable JSON tree so the
                    // Password key can be dropped. Remove matches the exact property name
                    // Password, as the default serializer writes it.
                    var logObject = JObject.FromObject(request);
                    logObject.Remove("Password");
                    // Formatting.None writes the remaining JSON on a single line.
                    string jsonReq = logObject.ToString(Formatting.None);
                    InfoRequest logReq = new InfoRequest()
                    {
                        Description = "Error occurred processing in registration at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                        RequestJson = jsonReq,
                        PlatForm = "0",
                        MethodName = ControllerContext.RouteData.Values["action"].ToString(),
                        Status = "fail",
                        ActionName = "Registration",
                        StatusCode = "500",
                        IsNeedPushNotiSent = false,
                        AdditionalReqJson = "",
                        Message = response.Message
                    };
                    _logService.Error(logReq, new Exception(response.Message));
                    return StatusCode(response.StatusCode, response);
                }
                return Ok(response);
            }
            catch (System.Exception e)
            {
                LogMsg.Error(ControllerContext.RouteData.Values["action"].ToString(), e);
                // The catch path strips Password in the same way before logging. The record's
                // ActionName is written in lower case here, unlike in the 500 branch.
                var logObject = JObject.FromObject(request);
                logObject.Remove("Password");
                string jsonReq = logObject.ToString(Formatting.None);
                InfoRequest logReq = new InfoRequest()
                {
                    Description = "Error occurred processing in registration at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                    RequestJson = jsonReq,
                    PlatForm = "0",
                    MethodName = ControllerContext.RouteData.Values["action"].ToString(),
                    Status = "fail",
                    ActionName = "registration",
                    StatusCode = "500",
                    IsNeedPushNotiSent = false,
                    AdditionalReqJson = ""
                };
                _logService.Error(logReq, e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Calls the same repository method as CreateBuyerBySeller, but passes an empty token, user
        /// id 0 and false where that action passes the caller's header, id and true.
        /// </summary>
        [HttpPost("registration_V2")]
        public async Task<IActionResult> Registration_V2([FromForm]RegistrationRequest request)
        {
            var response = await _repo.Registration_V2(request, "", 0, false);

            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }

        /// <summary>
        /// Only callers whose Role claim equals USER_TYPE_SELLER get past the check. The seller's
        /// raw Authorization header and user id go to Registration_V2 with quickcreateBuyer set to
        /// true.
        /// </summary>
        [HttpPost("CreateBuyerBySeller")]
        public async Task<IActionResult> CreateBuyerBySeller([FromForm] RegistrationRequest request)
        {
            // The header value is passed on exactly as received, including any scheme prefix such
            // as Bearer.
            string token = Request.Headers[HeaderNames.Authorization];
            // int.Parse throws when the Role claim is missing or not numeric, and nothing here
            // catches it.
            var isSeller = int.Parse(User.FindFirst(ClaimTypes.Role).Value) == Const.AuthConst.USER_TYPE_SELLER;
            if (!isSeller)
            {
                return Unauthorized();
            }

            var loginedUserId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
            var quickcreateBuyer = true;
            var response = await _repo.Registration_V2(request, token, loginedUserId, quickcreateBuyer);

            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }

        /// <summary>
        /// Same status mapping as Registration_V2, calling _repo.RegistrationSeller with the form
        /// request only. No claims are read and no token is forwarded.
        /// </summary>
        [HttpPost("registrationseller")]
        public async Task<IActionResult> registrationseller([FromForm]RegistrationRequest request)
        {
            var response = await _repo.RegistrationSeller(request);

            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }



        /// <summary>
        /// Uses the same VerifyCodeRequest shape as VerifyCode but calls the repository's
        /// RegisterVerify. It maps statuses the same way, so codes other than 401 and 500 come back
        /// as Ok.
        /// </summary>
        [HttpPost("verifyregister")]
        public async Task<IActionResult> RegisterVerify(VerifyCodeRequest request)
        {
            var response = await _repo.RegisterVerify(request);
            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }

        /// <summary>
        /// Forwards the raw Authorization header and the NameIdentifier user id. The GroupSid claim
        /// must also exist and parse as an int, or the action throws before the repository is
        /// reached.
        /// </summary>
        [HttpPost("addandchangeuseraddress")]
        public async Task<IActionResult> AddAndChangeUserAddress(AddAndChangeUserAddressRequest request)
        {
            string token = Request.Headers[HeaderNames.Authorization];
            int userId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
            int appConfigId = int.Parse(User.FindFirst(ClaimTypes.GroupSid).Value);
            var response = await _repo.AddAndChangeUserAddress(request, userId, token);
            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }

        /// <summary>
        /// Same as AddAndChangeUserAddress but calls the custom-address repository method, and it
        /// does not read the GroupSid claim.
        /// </summary>
        [HttpPost("addandchangeusercustomaddress")]
        public async Task<IActionResult> AddAndChangeUserCustomAddress(AddAndChangeUserAddressRequest request)
        {
            string token = Request.Headers[HeaderNames.Authorization];
            int userId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
            var response = await _repo.AddAndChangeUserCustomAddress(request, userId, token);
            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }

        /// <summary>
        /// Unlike the add-and-change routes, this one forwards no Authorization header, only the
        /// request and the user id from the claims.
        /// </summary>
        [HttpPost("changeuseraddress")]
        public async Task<IActionResult> ChangeUserAddress(AddAndChangeUserAddressRequest request)
        {
            int userId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
            var response = await _repo.ChangeUserAddress(request, userId);
            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }

        /// <summary>
        /// The user id comes from the NameIdentifier claim, and the verification request is handed
        /// on unchanged. As with the other mapped actions, codes other than 401 and 500 give Ok.
        /// </summary>
        [HttpPost("changeuseraddressverify")]
        public async Task<IActionResult> ChangeUserAddressVerify(ChangeUserAddressVerifyRequest request)
        {
            int userId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
            var response = await _repo.ChangeUserAddressVerify(request, userId);
            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }

        /// <summary>
        /// The user id comes from the NameIdentifier claim. The repository result is mapped the
        /// same way, and exceptions are not caught.
        /// </summary>
        [HttpPost("changephonenumber")]
        public async Task<IActionResult> ChangePhoneNumber(ChangePhoneNumberRequest request)
        {
            int userId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
            var response = await _repo.ChangePhoneNumber(request, userId);
            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }

        /// <summary>
        /// No claim is read, so which user the language change applies to is decided from the
        /// request alone.
        /// </summary>
        [HttpPost("ChangeLanguage")]
        public async Task<IActionResult> ChangeLanguage(ChangeLanguageRequest request)
        {
            var response = await _repo.ChangeLanguage(request);
            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }

        /// <summary>
        /// Forwards the request, the user id from the claims and the raw Authorization header to
        /// the repository.
        /// </summary>
        [HttpPost("changeDateOfBirth")]
        public async Task<IActionResult> changeDateOfBirth(ChangeDateOfBirthRequest request)
        {
            string token = Request.Headers[HeaderNames.Authorization];
            int userId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
            var response = await _repo.ChangeDateOfBirth(request, userId, token);
            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }

        /// <summary>
        /// The user id comes from the NameIdentifier claim. Mapping is 401, then 500, then Ok for
        /// everything else.
        /// </summary>
        [HttpPost("verifychangedphonenumber")]
        public async Task<IActionResult> ChangePhoneNumberVerify(ChangePhoneNumberVerifyRequest request)
        {
            int userId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
            var response = await _repo.ChangePhoneNumberVerify(request, userId);
            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }

        /// <summary>
        /// The Id check runs first. A response with Id 0 therefore returns 200 with a No Result
        /// Found message whatever its StatusCode says, and 401 and 500 are mapped only for
        /// responses with a non-zero Id.
        /// </summary>
        [HttpGet("myaccount")]
        public async Task<IActionResult> GetUserDetails([FromQuery]GetUserDetailsRequest request)
        {
            string token = Request.Headers[HeaderNames.Authorization];
            var response = await _repo.GetUserDetails(request, token);
            if (response.Id == 0)
            {
                return Ok(new { Message = "No Result Found!" });
            }
            else if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }

        /// <summary>
        /// Binds from form data so a logo file can come with the name. The user id comes from the
        /// NameIdentifier claim.
        /// </summary>
        [HttpPost("changenameandlogo")]
        public async Task<IActionResult> ChangeNameAndLogo([FromForm]ChangeNameAndLogoRequest request)
        {
            int userId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
            var response = await _repo.ChangeNameAndLogo(request, userId);
            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }

        /// <summary>
        /// Authorize requires an authenticated caller before the action runs. ServiceFilter
        /// resolves ActionActivity from dependency injection, so that type must be registered as a
        /// service. Any exception becomes a bare 500, with nothing logged.
        /// </summary>
        [Authorize]
        [HttpGet("getuserinfo")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> GetUserInfo([FromQuery]int userId, int applicationConfigId)
        {
            try
            {
                string token = Request.Headers[HeaderNames.Authorization];
                var response = await _repo.GetUserInfo(userId, applicationConfigId, token);
                return Ok(response);
            }
            catch (Exception)
            {
                return StatusCode(500);
            }

        }

        /// <summary>
        /// A null or empty list returns 204 No Content instead of an empty 200. Exceptions become a
        /// bare 500 and are not logged.
        /// </summary>
        [Authorize]
        [HttpGet("GetCustomerList")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> GetCustomerList([FromQuery]GetCustomerListRequest request)
        {
            try
            {
                var userName = " ";
                // Identity.Name comes from the authenticated principal. The initial value is
                // always overwritten, so a null name leaves isTester false.
                userName = _httpContextAccessor.HttpContext.User.Identity.Name;
                bool isTester = false;
                // The name is lowercased before the prefix check, so the fixed prefix matches in
                // any letter case. The resulting flag is passed to the repository to shape the
                // results.
                if (userName != null)
                    isTester = userName.ToLower().StartsWith("norberatest");
                string token = Request.Headers[HeaderNames.Authorization];
                var response = await _repo.GetCustomerList(request, token, isTester);
                if (response == null || response.Count == 0)
                {
                    return StatusCode(204);
                }
                return Ok(response);
            }
            catch (Exception)
            {
                return StatusCode(500);
            }

        }

        /// <summary>
        /// Applies the same tester check as GetCustomerList, then returns the repository's count as
        /// 200. The query value binds by name to ApplicationConfigId.
        /// </summary>
        [Authorize]
        [HttpGet("GetCustomerCount")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> GetCustomerCount(int ApplicationConfigId)
        {
            try
            {
                var userName = " ";
                userName = _httpContextAccessor.HttpContext.User.Identity.Name;
                bool isTester = false;
                if (userName != null)
                    isTester = userName.ToLower().StartsWith("norberatest");
                string token = Request.Headers[HeaderNames.Authorization];
                var response = await _repo.GetCustomerCount(ApplicationConfigId, token, isTester);
                return Ok(response);
            }
            catch (Exception)
            {
                return StatusCode(500);
            }

        }
        /// <summary>
        /// Forwards the query's application config id and the raw token. A failure becomes a bare
        /// 500.
        /// </summary>
        [Authorize]
        [HttpGet("GetUserListByAppConfigId")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> GetUserListByAppConfigId([FromQuery]int applicationConfigId)
        {
            try
            {
                string token = Request.Headers[HeaderNames.Authorization];
                var response = await _repo.GetUserListByAppConfigId(applicationConfigId, token);
                return Ok(response);
            }
            catch (Exception)
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Has no Authorize attribute and forwards no token, so the repository gets only the two
        /// query values.
        /// </summary>
        [HttpGet("GetUserInfoForAnonymous")]
        public async Task<IActionResult> GetUserInfoForAnonymous([FromQuery]int userId, int applicationConfigId)
        {
            try
            {
                var response = await _repo.GetUserInfoForAnonymous(userId, applicationConfigId);
                return Ok(response);
            }
            catch (Exception)
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// isGetTesterSeller defaults to false when the query omits it. There is no try/catch, so a
        /// repository exception is not turned into a 500 here.
        /// </summary>
        [Authorize]
        [HttpGet("getallselleruserid")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> GetAllSellerUserId(int applicationConfigId, bool isGetTesterSeller = false)
        {
            var response = await _repo.GetAllSellerUserId(applicationConfigId, isGetTesterSeller);
            return Ok(response);
        }

        /// <summary>
        /// Passes the name, a UserId and the application config id, all from the query, and returns
        /// the result unmapped as 200.
        /// </summary>
        [Authorize]
        [HttpGet("searchuserbyname")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> SearchUserByName([FromQuery]string name, int UserId, int applicationConfigId)
        {
            var response = await _repo.SearchUserByName(name, UserId, applicationConfigId);
            return Ok(response);
        }

        /// <summary>
        /// ids arrives as one query string whose format is parsed by the repository. isShowAllUser
        /// defaults to false when absent.
        /// </summary>
        [Authorize]
        [HttpGet("getmultiuser")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> GetMultiUser([FromQuery]string ids, int applicationConfigId, bool isShowAllUser = false)
        {
            var userName = " ";

            userName = _httpContextAccessor.HttpContext.User.Identity.Name;
            bool isTester = false;
            if (userName != null)
                isTester = userName.ToLower().StartsWith("norberatest");
            string token = Request.Headers[HeaderNames.Authorization];
            var response = await _repo.GetMultiUser(ids, token, isShowAllUser, applicationConfigId);
            return Ok(response);
        }

        /// <summary>
        /// Binds the paging request from the query and passes the tester flag computed from the
        /// principal's name along with the raw token.
        /// </summary>
        [Authorize]
        [HttpGet("getmultiuserbypaging")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> GetMultiUserbyPaging([FromQuery]GetMultiUserRequest request)
        {
            var userName = " ";

            userName = _httpContextAccessor.HttpContext.User.Identity.Name;
            bool isTester = false;
            if (userName != null)
                isTester = userName.ToLower().StartsWith("norberatest");
            string token = Request.Headers[HeaderNames.Authorization];
            var response = await _repo.GetMultiUsers(request, token, isTester);
            return Ok(response);
        }

        /// <summary>
        /// Returns the repository's occupation data for the given application config id with no
        /// status mapping.
        /// </summary>
        [Authorize]
        [HttpGet("GetOccupation")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> GetOccupation(int applicationConfigId)
        {

            var response = await _repo.GetOccupation(applicationConfigId);
            return Ok(response);
        }

        /// <summary>
        /// A POST whose body binds to SearchUserRequest. Note that the token comes first in the
        /// repository's argument list here, unlike most other calls.
        /// </summary>
        [Authorize]
        [HttpPost("SearchUser")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> SearchUser(SearchUserRequest req)
        {
            string token = Request.Headers[HeaderNames.Authorization];
            var response = await _repo.SearchUsers(token, req);
            return Ok(response);
        }

        /// <summary>
        /// Forwards the body-bound request and the raw token, and returns the result as 200.
        /// </summary>
        [Authorize]
        [HttpPost("SearchUserByFieldName")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> SearchUserByFieldName(SearchUserByFieldNameRequest req)
        {
            string token = Request.Headers[HeaderNames.Authorization];
            var response = await _repo.SearchUserByFieldName(req, token);
            return Ok(response);
        }

        /// <summary>
        /// Calls _repo.GetOrderUser, so the route name and the repository method name differ.
        /// </summary>
        [Authorize]
        [HttpGet("GetCurrentUser")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> GetCurrentUser([FromQuery]string ids, int applicationConfigId)
        {
            string token = Request.Headers[HeaderNames.Authorization];
            var response = await _repo.GetOrderUser(ids, applicationConfigId, token);
            return Ok(response);
        }

        /// <summary>
        /// page and count come from the query together with the application config id and are
        /// forwarded unchanged to GetMOEUserList.
        /// </summary>
        [Authorize]
        [HttpGet("GetMOEBuyer")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> GetMOEBuyer([FromQuery]int page, int count, int applicationConfigId)
        {
            string token = Request.Headers[HeaderNames.Authorization];
            var response = await _repo.GetMOEUserList(page, count, applicationConfigId, token);
            return Ok(response);
        }

        /// <summary>
        /// Returns the repository count for the application config id with no token and no
        /// try/catch.
        /// </summary>
        [Authorize]
        [HttpGet("GetMOEBuyerCount")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> GetMOEBuyerCount([FromQuery]int applicationConfigId)
        {
            var response = await _repo.GetMOEBuyerCount(applicationConfigId);
            return Ok(response);
        }

        /// <summary>
        /// Looks users up by the registration number given in the query, forwarding the raw token.
        /// </summary>
        [Authorize]
        [HttpGet("SearchUserByRegNo")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> SearchUserByRegNo(string RegNo, int applicationConfigId)
        {
            string token = Request.Headers[HeaderNames.Authorization];
            var response = await _repo.SearchUserByRegNo(RegNo, applicationConfigId, token);
            return Ok(response);
        }
        /// <summary>
        /// Looks users up by occupation id within the given application config id, forwarding the
        /// raw token.
        /// </summary>
        [Authorize]
        [HttpGet("SearchUserByOccupationId")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> SearchUserByOccupationId(int OccupationId, int applicationConfigId)
        {
            string token = Request.Headers[HeaderNames.Authorization];
            var response = await _repo.SearchUserByOccupationId(OccupationId, applicationConfigId, token);
            return Ok(response);
        }

        /// <summary>
        /// Has no Authorize attribute and reads nothing but the query's application config id.
        /// </summary>
        [HttpGet("GetRegistrationNo")]
        public async Task<IActionResult> GetRegistrationNo([FromQuery]int applicationConfigId)
        {
            var response = await _repo.GetRegistrationNo(applicationConfigId);
            return Ok(response);
        }

        /// <summary>
        /// The UserAccount Delete permission check runs only for application config ids in
        /// AUTH_APP_CONFIG_ID_LIST. For any other id the delete goes straight to the repository,
        /// with the caller's id passed as the one performing it.
        /// </summary>
        [Authorize]
        [HttpDelete("DeleteUser")]
        public async Task<IActionResult> DeleteUser(int userId, int applicationConfigId)
        {
            try
            {
                int currentUserId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                string token = Request.Headers[HeaderNames.Authorization];
                // Example: with an applicationConfigId in the list and IsAuthorizedUser returning
                // false, the client gets 401 with the plain string Unauthorized and the repository
                // is never called.
                if (Const.AuthConst.AUTH_APP_CONFIG_ID_LIST.Contains(applicationConfigId))
                {
                    var isAuthorize = await _otherAppServices.IsAuthorizedUser("UserAccount", "Delete", token, applicationConfigId);
                    if (!isAuthorize)
                    {
                        return StatusCode(401, "Unauthorized");
                    }
                }
                var res = await _repo.DeleteUser(userId, applicationConfigId, currentUserId);
                return Ok(res);
            }
            catch (Exception)
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Has no input to log, so RequestJson holds only a serialized placeholder string. The
        /// failure record names GetReasonsForDeleteUserResponse as both method and action.
        /// </summary>
        [HttpGet("GetReasonForDeleteUser")]
        public async Task<IActionResult> GetReasonsForDeleteUser()
        {
            try
            {
                var res = await _repo.GetReasonsForDeleteUser();
                return Ok(res);
            }
            catch (Exception ex)
            {
                string jsonReq = JsonConvert.SerializeObject("");
                InfoRequest logReq = new InfoRequest()
                {
                    Description = "Error occurred processing GetReasonsForDeleteUserResponse at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                    RequestJson = jsonReq,
                    PlatForm = "1",
                    MethodName = "GetReasonsForDeleteUserResponse",
                    Status = "fail",
                    ActionName = "GetReasonsForDeleteUserResponse",
                    StatusCode = "500",
                    IsNeedPushNotiSent = false,
                    AdditionalReqJson = ""
                };
                _logService.Error(logReq, ex);
                return StatusCode(500);
            }
        }
        /// <summary>
        /// Its failure record reuses the method and action names of the GetReasonsForDeleteUser
        /// record, and the query request itself is not serialized into it.
        /// </summary>
        [HttpGet("GetUserReasons")]
        public async Task<IActionResult> GetUserReasons([FromQuery] GetUserDeleteReasonsRequest req)
        {
            try
            {
                var res = await _repo.GetUserReasons(req);
                return Ok(res);
            }
            catch (Exception ex)
            {
                string jsonReq = JsonConvert.SerializeObject("");
                InfoRequest logReq = new InfoRequest()
                {
                    Description = "Error occurred processing GetReasonsForDeleteUserResponse at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                    RequestJson = jsonReq,
                    PlatForm = "1",
                    MethodName = "GetReasonsForDeleteUserResponse",
                    Status = "fail",
                    ActionName = "GetReasonsForDeleteUserResponse",
                    StatusCode = "500",
                    IsNeedPushNotiSent = false,
                    AdditionalReqJson = ""
                };
                _logService.Error(logReq, ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// User id, role and application config id all come from claims. The permission check
        /// applies only when the role equals TYPE_SELLER and the claimed application config id is
        /// in AUTH_APP_CONFIG_ID_LIST. Any failure, including a missing claim, returns a bare 500.
        /// </summary>
        [Authorize]
        [HttpDelete("DeleteUserWithReason")]
        public async Task<IActionResult> DeleteUserWithReason(DeleteUserRequest req)
        {
            try
            {
                int currentUserId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                int userTypeId = int.Parse(User.FindFirst(ClaimTypes.Role).Value);
                int applicationConfigId = int.Parse(User.FindFirst(ClaimTypes.GroupSid).Value);
                bool isSeller = userTypeId == Const.AuthConst.TYPE_SELLER;
                string token = Request.Headers[HeaderNames.Authorization];
                if (isSeller && Const.AuthConst.AUTH_APP_CONFIG_ID_LIST.Contains(applicationConfigId))
                {
                    var isAuthorize = await _otherAppServices.IsAuthorizedUser("UserAccount", "Delete", token, applicationConfigId);
                    if (!isAuthorize)
                    {
                        return StatusCode(401, "Unauthorized");
                    }
                }
                // The request body says what to delete and why. The repository also gets the
                // caller's id.
                var res = await _repo.DeleteUserWithReason(req, currentUserId);
                return Ok(res);
            }
            catch (Exception)
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Has no Authorize attribute. Exceptions are logged with their own message and the inner
        /// exception's message, and the client gets a bare 500.
        /// </summary>
        [HttpGet("GetTermsAndConditions")]
        public async Task<IActionResult> GetTermsAndConditions(int ApplicationConfigId)
        {
            try
            {
                var response = await _repo.GetTermsAndConditions(ApplicationConfigId);
                return Ok(response);
            }
            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Fetches one terms record by Id within the given application config id, using the same
        /// error logging as GetTermsAndConditions.
        /// </summary>
        [HttpGet("GetTermsAndConditionsDetail")]
        public async Task<IActionResult> GetTermsAndConditionsDetail(int Id, int ApplicationConfigId)
        {
            try
            {
                var response = await _repo.GetTermsAndConditionsDetail(Id, ApplicationConfigId);
                return Ok(response);
            }
            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The creator id comes from the NameIdentifier claim. On failure the catch returns
        /// e.Message as the 500 body, so the exception text reaches the client.
        /// </summary>
        [HttpPost("CreateTermsAndConditions")]
        [Authorize]
        public async Task<IActionResult> CreateTermsAndConditions(CreateTermsAndConditionsRequest req)
        {
            try
            {
                var currentLoginID = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var response = await _repo.CreateTermsAndConditions(req, currentLoginID);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// Same pattern as CreateTermsAndConditions: the caller's id is passed with the update, and
        /// the exception text is returned with a 500.
        /// </summary>
        [HttpPost("UpdateTermsAndConditions")]
        [Authorize]
        public async Task<IActionResult> UpdateTermsAndConditions(UpdateTermsAndConditionsRequest req)
        {
            try
            {
                var currentLoginID = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var response = await _repo.UpdateTermsAndConditions(req, currentLoginID);
                return Ok(response);
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// Mapped as a POST despite its name. Id and ApplicationConfigId come from the query, and
        /// no caller id is passed to the repository.
        /// </summary>
        [HttpPost("DeleteTermsAndConditions")]
        [Authorize]
        public async Task<IActionResult> DeleteTermsAndConditions(int Id, int ApplicationConfigId)
        {
            try
            {
                var response = await _repo.DeleteTermsAndConditions(Id, ApplicationConfigId);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// The permission is checked against the Create/Edit action of UserAccount for the
        /// application config id in the request body, not the one in the caller's claims. There is
        /// no try/catch around the flow.
        /// </summary>
        [HttpPost("CreateUserByAdmin")]
        [Authorize]
        public async Task<IActionResult> CreateUserByAdmin(CreateUserByAdminRequest request)
        {
            string token = Request.Headers[HeaderNames.Authorization];
            var currentLoginID = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
            if (Const.AuthConst.AUTH_APP_CONFIG_ID_LIST.Contains(request.ApplicationConfigId))
            {
                var isAuthorize = await _otherAppServices.IsAuthorizedUser("UserAccount", "Create/Edit", token, request.ApplicationConfigId);
                if (!isAuthorize)
                {
                    return StatusCode(401, "Unauthorized");
                }
            }
            // After the permission step, the repository result is mapped as 401, then 500, then Ok
            // for any other code.
            var response = await _repo.CreateUserByAdmin(request, currentLoginID);
            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }

        /// <summary>
        /// Mirrors CreateUserByAdmin: same Create/Edit permission check on the request's
        /// application config id, then the same status mapping.
        /// </summary>
        [HttpPost("UpdateUserByAdmin")]
        [Authorize]
        public async Task<IActionResult> UpdateUserByAdmin(UpdateUserByAdminRequest request)
        {
            string token = Request.Headers[HeaderNames.Authorization];
            var currentLoginID = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
            if (Const.AuthConst.AUTH_APP_CONFIG_ID_LIST.Contains(request.ApplicationConfigId))
            {
                var isAuthorize = await _otherAppServices.IsAuthorizedUser("UserAccount", "Create/Edit", token, request.ApplicationConfigId);
                if (!isAuthorize)
                {
                    return StatusCode(401, "Unauthorized");
                }
            }
            var response = await _repo.UpdateUserByAdmin(request, currentLoginID);
            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }

        /// <summary>
        /// The View permission is checked first, for listed application config ids only. The tester
        /// flag is then computed from the principal's name and passed to GetAllSellers with the raw
        /// token.
        /// </summary>
        [Authorize]
        [HttpGet("GetSellerList")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> GetSellerList(int applicationConfigId)
        {
            try
            {
                string token = Request.Headers[HeaderNames.Authorization];
                if (Const.AuthConst.AUTH_APP_CONFIG_ID_LIST.Contains(applicationConfigId))
                {
                    var isAuthorize = await _otherAppServices.IsAuthorizedUser("UserAccount", "View", token, applicationConfigId);
                    if (!isAuthorize)
                    {
                        return StatusCode(401, "Unauthorized");
                    }
                }
                var userName = " ";
                userName = _httpContextAccessor.HttpContext.User.Identity.Name;
                bool isTester = false;
                if (userName != null)
                    isTester = userName.ToLower().StartsWith("norberatest");
                var response = await _repo.GetAllSellers(applicationConfigId, token, isTester);
                return Ok(response);
            }
            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Applies the same View permission check as GetSellerList, then fetches one seller by
        /// userId.
        /// </summary>
        [Authorize]
        [HttpGet("GetSellerInfo")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> GetSellerInfo(int userId, int applicationConfigId)
        {
            try
            {
                string token = Request.Headers[HeaderNames.Authorization];
                if (Const.AuthConst.AUTH_APP_CONFIG_ID_LIST.Contains(applicationConfigId))
                {
                    var isAuthorize = await _otherAppServices.IsAuthorizedUser("UserAccount", "View", token, applicationConfigId);
                    if (!isAuthorize)
                    {
                        return StatusCode(401, "Unauthorized");
                    }
                }
                var response = await _repo.GetSellerById(userId, applicationConfigId, token);
                return Ok(response);
            }
            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }

        /// <summary>
        /// AllowAnonymous lets callers through without a token even if authorization is applied
        /// globally.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("GetSellerAppVersion")]
        public async Task<IActionResult> GetSellerAppVersion()
        {
            try
            {
                var response = await _repo.GetSellerAppVersion();
                return Ok(response);
            }
            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Binds from form data so the uploaded file arrives with the request. The repository
        /// result is returned as-is.
        /// </summary>
        [Authorize]
        [HttpPost("UploadSellerApp")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> UploadSellerApp([FromForm] UploadSellerAppRequest request)
        {
            try
            {
                var response = await _repo.UploadSellerApp(request);
                return Ok(response);
            }
            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Sends one SMS through an HTTP GET to the configured gateway and returns the gateway's
        /// raw reply text as 200.
        /// </summary>
        [Authorize]
        [HttpGet("TestSMS")]
        public async Task<IActionResult> TestSMS(string message, string toPhoneNo)
        {
            try
            {
                // A number starting with 0 has that digit replaced by 95, so 0912345678 becomes
                // 95912345678. An empty toPhoneNo makes Substring throw, and a null one throws on
                // access; both end in the catch with a 500.
                var first_xter = toPhoneNo.Substring(0, 1);
                if (first_xter == "0")
                {
                    toPhoneNo = "95" + toPhoneNo.Substring(1);
                }
                string response = string.Empty;
                WebClient w = new WebClient();
                // Each value is URL-encoded before going into the query string, so spaces and
                // symbols in the message survive the trip.
                message = WebUtility.UrlEncode(message);
                toPhoneNo = WebUtility.UrlEncode(toPhoneNo);
                var brandname = WebUtility.UrlEncode(Const.AuthConst.MESSAGE_VMG_BRAND_NAME);
                string request = $"{Const.AuthConst.MESSAGE_VMG_URL}api/VMGAPI.asmx/BulkSendSms?msisdn={toPhoneNo}&alias={brandname}&message={message}&sendTime=&authenticateUser={Const.AuthConst.MESSAGE_VMG_USER_NAME}&authenticatePass={Const.AuthConst.MESSAGE_VMG_PASSWORD}";
                // Logs the URL up to, but not including, the &authenticatePass= marker, which
                // keeps the password and everything after it out of the log. The marker is always
                // present because the string above builds it in.
                log.Info("SMS request => " + request.Substring(0, request.IndexOf("&authenticatePass=")));
                // DownloadString is synchronous and holds the request thread until the gateway
                // answers; nothing in this method is awaited.
                string ret = w.DownloadString(request);
                log.Info("SMS response => " + ret);
                return Ok(ret);
            }
            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }
        /// <summary>
        /// Forwards the query's application config id and the raw token, and returns the count
        /// unmapped.
        /// </summary>
        [Authorize]
        [HttpGet("GetBuyerCount")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> GetBuyerCount([FromQuery]int applicationConfigId)
        {
            string token = Request.Headers[HeaderNames.Authorization];
            var response = await _repo.GetBuyerCount(applicationConfigId, token);
            return Ok(response);
        }

        /// <summary>
        /// Only the body-bound request and the tester flag reach the repository.
        /// </summary>
        [Authorize]
        [HttpPost("GetBuyerDependOnDate")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> GetBuyerDependOnDate(GetBuyerDependOnDateRequest request)
        {
            var userName = " ";
            userName = _httpContextAccessor.HttpContext.User.Identity.Name;
            bool isTester = false;
            if (userName != null)
                isTester = userName.ToLower().StartsWith("norberatest");
            string token = Request.Headers[HeaderNames.Authorization];
            var response = await _repo.GetBuyerDependOnDate(request, isTester);
            return Ok(response);
        }

        /// <summary>
        /// Returns a fixed body without touching any dependency, so a 200 shows only that the app
        /// is serving requests.
        /// </summary>
        [HttpGet("ServiceTest")]
        public async Task<IActionResult> ServiceTest()
        {
            return Ok(new { Message = "ok" });
        }

        /// <summary>
        /// Has no Authorize attribute. The apiKey comes from the query, and the repository's answer
        /// is returned as 200.
        /// </summary>
        [HttpGet("IsValidAPIKey")]
        public async Task<IActionResult> IsValidAPIKey(string apiKey)
        {
            var response = await _repo.IsValidAPIKey(apiKey);
            return Ok(response);
        }

        /// <summary>
        /// The creator id comes from the NameIdentifier claim. On failure the exception message is
        /// returned with the 500.
        /// </summary>
        [HttpPost("CreateRole")]
        [Authorize]
        public async Task<IActionResult> CreateRole(CreateRoleRequest request)
        {
            try
            {
                int currentLoginId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var response = await _repo.CreateRole(request, currentLoginId);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// Same pattern as CreateRole: the caller's id is passed with the update, and a failure
        /// returns the exception text.
        /// </summary>
        [HttpPost("UpdateRole")]
        [Authorize]
        public async Task<IActionResult> UpdateRole(UpdateRoleRequest request)
        {
            try
            {
                int currentLoginId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var response = await _repo.UpdateRole(request, currentLoginId);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// Also forwards the raw Authorization header, which CreateRole and UpdateRole do not.
        /// </summary>
        [HttpPost("DeleteRole")]
        [Authorize]
        public async Task<IActionResult> DeleteRole(DeleteRoleRequest request)
        {
            try
            {
                int currentLoginId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                string token = Request.Headers[HeaderNames.Authorization];
                var response = await _repo.DeleteRole(request, currentLoginId, token);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// Returns the roles for the given application config id. The exception text goes back with
        /// a 500 on failure.
        /// </summary>
        [HttpGet("GetRole")]
        [Authorize]
        public async Task<IActionResult> GetRole(int applicationConfigId)
        {
            try
            {
                var response = await _repo.GetRole(applicationConfigId);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// Forwards the raw token along with the application config id.
        /// </summary>
        [HttpGet("GetRoleWithUserCount")]
        [Authorize]
        public async Task<IActionResult> GetRoleWithUserCount(int applicationConfigId)
        {
            try
            {
                string token = Request.Headers[HeaderNames.Authorization];
                var response = await _repo.GetRoleWithUserCount(applicationConfigId, token);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// Binds the request from the query and adds the tester flag, computed as in
        /// GetCustomerList, before calling the repository.
        /// </summary>
        [HttpGet("GetRoleInfoByRoleId")]
        [Authorize]
        public async Task<IActionResult> GetRoleInfoByRoleId([FromQuery] GetRoleInfoByRoleIdRequest request)
        {
            try
            {
                string token = Request.Headers[HeaderNames.Authorization];
                var userName = " ";
                userName = _httpContextAccessor.HttpContext.User.Identity.Name;
                bool isTester = false;
                if (userName != null)
                    isTester = userName.ToLower().StartsWith("norberatest");
                var response = await _repo.GetRoleInfoByRoleId(request, token, isTester);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// The NameIdentifier parse runs before the repository call, so a missing or non-numeric
        /// claim ends in the 500 path with its message.
        /// </summary>
        [HttpGet("GetMemberPointSetting")]
        [Authorize]
        public async Task<IActionResult> GetMemberPointSetting(int applicationConfigId)
        {
            try
            {
                int currentLoginId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var response = await _repo.GetMemberPointSetting(applicationConfigId);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// Both values bind from the query string. The caller's id is passed along with the change.
        /// </summary>
        [HttpPost("SetMemberPointSetting")]
        [Authorize]
        public async Task<IActionResult> SetMemberPointSetting(int applicationConfigId, bool IsMemberpoint)
        {
            try
            {
                int currentLoginId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var response = await _repo.SetMemberPointSetting(applicationConfigId, IsMemberpoint, currentLoginId);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// Reads the setting for the given application config id. The claim parse can still send
        /// the call to the 500 path.
        /// </summary>
        [HttpGet("GetWishListCountSetting")]
        [Authorize]
        public async Task<IActionResult> GetWishListCountSetting(int applicationConfigId)
        {
            try
            {
                int currentLoginId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var response = await _repo.GetWishListCountSetting(applicationConfigId);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// Same pattern as SetMemberPointSetting, for the wish-list setting. The flag binds from
        /// the query as IsWishListAndSoldCount.
        /// </summary>
        [HttpPost("SetWishListCountSetting")]
        [Authorize]
        public async Task<IActionResult> SetWishListCountSetting(int applicationConfigId, bool IsWishListAndSoldCount)
        {
            try
            {
                int currentLoginId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var response = await _repo.SetWishListCountSetting(applicationConfigId, IsWishListAndSoldCount, currentLoginId);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// Same as GetWishListCountSetting but calls the sold-count repository method.
        /// </summary>
        [HttpGet("GetSoldCountSetting")]
        [Authorize]
        public async Task<IActionResult> GetSoldCountSetting(int applicationConfigId)
        {
            try
            {
                int currentLoginId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var response = await _repo.GetSoldCountSetting(applicationConfigId);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// Takes the flag under the same query name, IsWishListAndSoldCount, as
        /// SetWishListCountSetting but writes the sold-count setting.
        /// </summary>
        [HttpPost("SetSoldCountSetting")]
        [Authorize]
        public async Task<IActionResult> SetSoldCountSetting(int applicationConfigId, bool IsWishListAndSoldCount)
        {
            try
            {
                int currentLoginId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var response = await _repo.SetSoldCountSetting(applicationConfigId, IsWishListAndSoldCount, currentLoginId);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// Reports the remote and local IP addresses of the connection. RequestLimit is applied
        /// with LimitByIp, NoOfRequest 1 and Seconds 5. If RemoteIpAddress is null, ToString throws
        /// and the catch returns 500 with the message.
        /// </summary>
        [HttpGet("LimitCallTest")]
        [RequestLimit("LimitByIp", NoOfRequest = 1, Seconds = 5)]
        public async Task<IActionResult> LimitCallTest()
        {
            try
            {
                String remoteIP = HttpContext.Request.HttpContext.Connection.RemoteIpAddress.ToString();
                String localIP = HttpContext.Request.HttpContext.Connection.LocalIpAddress.ToString();

                return StatusCode(200, $"remoteIP  ip is {remoteIP}. localIP ip is {localIP}");
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// The user id and application config id both come from claims. Only 400 is mapped, to
        /// BadRequest, so any other StatusCode comes back as 200.
        /// </summary>
        [HttpPost("UpdatePhoneNumber")]
        [Authorize]
        public async Task<IActionResult> UpdatePhoneNumber(UpdatePhoneNumberRequest req)
        {
            try
            {
                var currentLoginId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var applicatinConfigId = int.Parse(User.FindFirst(ClaimTypes.GroupSid).Value);
                var response = await _repo.UpdatePhoneNumber(req, currentLoginId, applicatinConfigId);
                if (response.StatusCode == 400)
                {
                    return BadRequest(response);
                }
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// Same claim reads and the same single 400 mapping as UpdatePhoneNumber, calling the
        /// shopping-cart variant.
        /// </summary>
        [HttpPost("UpdatePhoneNumberInShoppingCart")]
        [Authorize]
        public async Task<IActionResult> UpdatePhoneNumberInShoppingCart(UpdatePhoneNumberInShoppingCartRequest req)
        {
            try
            {
                var currentLoginId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var applicatinConfigId = int.Parse(User.FindFirst(ClaimTypes.GroupSid).Value);
                var response = await _repo.UpdatePhoneNumberInShoppingCart(req, currentLoginId, applicatinConfigId);
                if (response.StatusCode == 400)
                {
                    return BadRequest(response);
                }
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// Calls the repository's EditImage for the given application config id. Exception text is
        /// returned with a 500.
        /// </summary>
        [HttpPost("ImageRecovery")]
        [Authorize]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> ImageRecovery(int appConfigId)
        {
            try
            {
                var response = await _repo.EditImage(appConfigId);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// The background image is uploaded first, labelled DigitalMemberCard, and the resulting
        /// ImageUrlResponse is then passed with the request to the repository. If the upload
        /// throws, the repository is never called.
        /// </summary>
        [Authorize]
        [HttpPost("CreateAndUpdateDigitalMemberCard")]
        public async Task<IActionResult> CreateAndUpdateDigitalMemberCard(CreateAndUpdateDigitalMemberCardRequest request)
        {
            try
            {
                ImageUrlResponse img = new ImageUrlResponse();
                img = await authServices.UploadToS3NoFixedSize(request.bgImageContent, request.bgImageExtension, "DigitalMemberCard");

                var response = await _repo.CreateAndUpdateDigitalMemberCard(request, img);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// Has no Authorize attribute. It returns the repository's background image data for the
        /// query's AppConfigId.
        /// </summary>
        [HttpGet("GetBGImageForMemberCard")]
        public async Task<IActionResult> GetBGImageForMemberCard(int AppConfigId)
        {
            try
            {
                var response = await _repo.GetBGImageForMemberCard(AppConfigId);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// The user id and application config id come from claims, and the raw token is forwarded.
        /// A null result gives 400 with a No Result Found body instead of 200.
        /// </summary>
        [Authorize]
        [HttpGet("GetUserInfoForDigitalMemberCard")]
        public async Task<IActionResult> GetUserInfoForDigitalMemberCard()
        {
            try
            {
                string token = Request.Headers[HeaderNames.Authorization];
                var userId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var applicatinConfigId = int.Parse(User.FindFirst(ClaimTypes.GroupSid).Value);
                GetUserInfoForDigitalMemberCardResponse response = await _repo.GetUserInfoForDigitalMemberCard(userId, token, applicatinConfigId);
                if (response == null)
                {
                    return BadRequest(new { StatusCode = 400, Message = "No Result Found!" });
                };
                return Ok(response);
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }


        /// <summary>
        /// Has no Authorize attribute. A null result from the repository gives 400 with a No Result
        /// Found body.
        /// </summary>
        [HttpPost("EncodeStringToUserId")]
        public async Task<IActionResult> EncodeStringToUserId(EncodeStringToUserIdRequest request)
        {
            try
            {
                EncodeStringToUserIdResponse response = await _repo.EncodeStringToUserId(request);
                if (response == null)
                {
                    return BadRequest(new { StatusCode = 400, Message = "No Result Found!" });
                };
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// The creator id comes from the NameIdentifier claim. The exception text goes back with a
        /// 500.
        /// </summary>
        [HttpPost("CreateApplicationSetting")]
        [Authorize]
        public async Task<IActionResult> CreateApplicationSetting(CreateApplicationSettingRequest req)
        {
            try
            {
                var currentLoginID = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var response = await _repo.CreateApplicationSetting(req, currentLoginID);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// Has no Authorize attribute. On failure it logs the message and the inner exception's
        /// message and returns a bare 500.
        /// </summary>
        [HttpGet("GetApplicationSetting")]
        public async Task<IActionResult> GetApplicationSetting(int applicationConfigId)
        {
            try
            {
                var response = await _repo.GetApplicationSetting(applicationConfigId);
                return Ok(response);
            }
            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Same unauthenticated read pattern as GetApplicationSetting, for the website URL.
        /// </summary>
        [HttpGet("GetWebsiteUrl")]
        public async Task<IActionResult> GetWebsiteUrl(int applicationConfigId)
        {
            try
            {
                var response = await _repo.GetWebsiteUrl(applicationConfigId);
                return Ok(response);
            }
            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Takes no parameters and returns the repository's whole settings list to any
        /// authenticated caller.
        /// </summary>
        [HttpGet("GetApplicationSettingList")]
        [Authorize]
        public async Task<IActionResult> GetApplicationSettingList()
        {
            try
            {
                var response = await _repo.GetApplicationSettingList();
                return Ok(response);
            }
            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Passes the body-bound request straight to the repository. No caller id is recorded.
        /// </summary>
        [HttpPost("UpdateApplicationSetting")]
        [Authorize]
        public async Task<IActionResult> UpdateApplicationSetting(UpdateApplicationSettingRequest request)
        {
            try
            {
                var response = await _repo.UpdateApplicationSetting(request);
                return Ok(response);
            }
            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }


        /// <summary>
        /// Has no Authorize attribute. It returns the repository's value for the given application
        /// config id.
        /// </summary>
        [HttpGet("GetSellerAndroidVersion")]
        public async Task<IActionResult> GetSellerAndroidVersion(int applicationConfigId)
        {
            try
            {
                var response = await _repo.GetSellerAndroidVersion(applicationConfigId);
                return Ok(response);
            }
            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Unauthenticated read of one application config. Failures return a bare 500 after
        /// logging.
        /// </summary>
        [HttpGet("GetApplicationConfig")]
        public async Task<IActionResult> GetApplicationConfig(int applicationConfigId)
        {
            try
            {
                var response = await _repo.GetApplicationConfig(applicationConfigId);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }
        /// <summary>
        /// Authorize and ActionActivity both apply before the repository returns the full config
        /// list.
        /// </summary>
        [Authorize]
        [HttpGet("GetApplicationConfigList")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> GetApplicationConfigList()
        {
            try
            {
                var response = await _repo.GetApplicationConfigList();
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Carries the ActionActivity filter but no Authorize attribute.
        /// </summary>
        [HttpGet("GetApplicationConfigNameList")]
        [ServiceFilter(typeof(ActionActivity))]
        public async Task<IActionResult> GetApplicationConfigNameList()
        {
            try
            {
                var response = await _repo.GetApplicationConfigNameList();
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }


        /// <summary>
        /// The caller's id comes from the NameIdentifier claim and is passed with the update. The
        /// exception text goes back with a 500.
        /// </summary>
        [HttpPost("UpdateApplicationConfig")]
        [Authorize]
        public async Task<IActionResult> UpdateApplicationConfig(UpdateApplicationConfigRequest req)
        {
            try
            {
                var currentLoginID = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var response = await _repo.UpdateApplicationConfig(req, currentLoginID);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// Has no Authorize attribute and takes no input.
        /// </summary>
        [HttpGet("GetSendingActionType")]
        public async Task<IActionResult> GetSendingActionType()
        {
            try
            {
                var response = await _repo.GetSendingActionType();
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }


        /// <summary>
        /// The complex request binds from the query string because of FromQuery. The seller check
        /// sits inside the try, so a missing or non-numeric Role claim ends in the 500 path rather
        /// than escaping.
        /// </summary>
        [HttpPost("CreateSendingSetting")]
        [Authorize]
        public async Task<IActionResult> CreateSendingSetting([FromQuery] CreateSendingSettingRequest request)
        {
            try
            {
                var isSeller = int.Parse(User.FindFirst(ClaimTypes.Role).Value) == Const.AuthConst.USER_TYPE_SELLER;
                if (!isSeller)
                {
                    return Unauthorized();
                }
                var currentLoginId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var response = await _repo.CreateSendingSetting(request, currentLoginId);
                if (response.StatusCode == 400)
                {
                    return BadRequest(response);
                }
                return Ok(response);
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }



        /// <summary>
        /// The seller check runs before the try, so a missing or non-numeric Role claim is not
        /// caught by it.
        /// </summary>
        [HttpGet("GetAllSendingSetting")]
        [Authorize]
        public async Task<IActionResult> GetAllSendingSetting([FromQuery] GetAllSendingSettingRequest request)
        {
            var isSeller = int.Parse(User.FindFirst(ClaimTypes.Role).Value) == Const.AuthConst.USER_TYPE_SELLER;
            if (!isSeller)
            {
                return Unauthorized();
            }
            try
            {
                var response = await _repo.GetAllSendingSetting(request);
                return Ok(response);
            }
            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }


        /// <summary>
        /// Both claim reads happen before the try, so a missing or non-numeric claim is not caught
        /// by it. Only a repository failure becomes a 500.
        /// </summary>
        [HttpGet("UpdateSendingSetting")]
        public async Task<IActionResult> UpdateSendingSetting(UpdateSendingSettingRequest request)
        {
            var isSeller = int.Parse(User.FindFirst(ClaimTypes.Role).Value) == Const.AuthConst.USER_TYPE_SELLER;
            if (!isSeller)
            {
                return Unauthorized();
            }
            var currentLoginID = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
            try
            {
                var response = await _repo.UpdateSendingSetting(request, currentLoginID);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }

        /// <summary>
        /// UserId and applicatinConfigId come from the query and go straight to the repository. No
        /// claim is read.
        /// </summary>
        [HttpPost("SendNotification")]
        [Authorize]
        public async Task<IActionResult> SendNotification(int UserId, int applicatinConfigId)
        {
            try
            {
                var response = await _repo.SendNotification(UserId, applicatinConfigId);
                return Ok(response);
            }
            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Returns the repository's key for the query's application config id to any authenticated
        /// caller.
        /// </summary>
        [HttpGet("GetFCMKey")]
        [Authorize]
        public async Task<IActionResult> GetFCMKey(int applicatinConfigId)
        {
            try
            {
                var response = await _repo.GetFCMKey(applicatinConfigId);
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The user id and application config id come from claims, and the raw token is forwarded.
        /// The result is mapped as 401, then 500, then Ok.
        /// </summary>
        [HttpGet("GetLoginInfo")]
        [Authorize]
        public async Task<IActionResult> GetLoginInfo()
        {
            string token = Request.Headers[HeaderNames.Authorization];
            int userId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
            int applicationConfigId = int.Parse(User.FindFirst(ClaimTypes.GroupSid).Value);
            var response = await _repo.GetLoginInfo(userId, token, applicationConfigId);
            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }

        /// <summary>
        /// Reads the same two claims as GetLoginInfo, but forwards no token.
        /// </summary>
        [HttpGet("CheckUserAccess")]
        [Authorize]
        public async Task<IActionResult> CheckUserAccess()
        {
            int userId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
            int applicationConfigId = int.Parse(User.FindFirst(ClaimTypes.GroupSid).Value);
            var response = await _repo.CheckUserAccess(userId, applicationConfigId);
            if (response.StatusCode == 401)
            {
                return Unauthorized(response);
            }
            else if (response.StatusCode == 500)
            {
                return StatusCode(response.StatusCode, response);
            }
            return Ok(response);
        }

        /// <summary>
        /// Has no Authorize attribute and takes no input.
        /// </summary>
        [HttpGet("GetAllSocialMedia")]
        public async Task<IActionResult> GetAllSocialMedia()
        {
            try
            {
                var response = await _repo.GetAllSocialMedia();
                return Ok(response);
            }

            catch (Exception e)
            {
                log.Error($"error => {e.Message}, inner exception => {e.InnerException?.Message}");
                return StatusCode(500);
            }
        }


        /// <summary>
        /// The request binds from the query string. Only sellers pass, and a repository 400 becomes
        /// BadRequest while other codes return Ok.
        /// </summary>
        [HttpPost("AddAndChangeSocialMedia")]
        [Authorize]
        public async Task<IActionResult> AddAndChangeSocialMedia([FromQuery] AddAndChangeSocialMediaRequest request)
        {
            try
            {
                var isSeller = int.Parse(User.FindFirst(ClaimTypes.Role).Value) == Const.AuthConst.USER_TYPE_SELLER;
                if (!isSeller)
                {
                    return Unauthorized();
                }
                var currentLoginId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var response = await _repo.AddAndChangeSocialMedia(request, currentLoginId);
                if (response.StatusCode == 400)
                {
                    return BadRequest(response);
                }
                return Ok(response);
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// Same seller check and 400 mapping as AddAndChangeSocialMedia, calling the
        /// application-info repository method.
        /// </summary>
        [HttpPost("AddAndChangeApplicationInfo")]
        [Authorize]
        public async Task<IActionResult> AddAndChangeApplicationInfo([FromQuery] AddAndChangeApplicationInfoRequest request)
        {
            try
            {
                var isSeller = int.Parse(User.FindFirst(ClaimTypes.Role).Value) == Const.AuthConst.USER_TYPE_SELLER;
                if (!isSeller)
                {
                    return Unauthorized();
                }
                var currentLoginId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var response = await _repo.AddAndChangeApplicationInfo(request, currentLoginId);
                if (response.StatusCode == 400)
                {
                    return BadRequest(response);
                }
                return Ok(response);
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                return StatusCode(500, e.Message);
            }
        }

        /// <summary>
        /// The repository's StatusCode is passed straight through as the HTTP status, with no
        /// mapping. Only EmailOrPhoneNo is serialized into the failure record.
        /// </summary>
        [HttpPost("ExternalSellerLogin")]
        public async Task<IActionResult> ExternalSellerLogin(SellerLoginRequest request)
        {
            try
            {
                var response = await _repo.ExternalSellerLogin(request);
                return StatusCode(response.StatusCode, response);
            }
            catch (Exception ex)
            {
                string jsonReq = JsonConvert.SerializeObject(new { request.EmailOrPhoneNo });
                InfoRequest logReq = new InfoRequest()
                {
                    Description = "Error occurred processing ExternalSellerLogin at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                    RequestJson = jsonReq,
                    PlatForm = "1",
                    MethodName = "ExternalSellerLogin",
                    Status = "fail",
                    ActionName = "ExternalSellerLogin",
                    StatusCode = "500",
                    IsNeedPushNotiSent = false,
                    AdditionalReqJson = ""
                };
                _logService.Error(logReq, ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Passes the repository's StatusCode straight through. On failure the whole request is
        /// serialized into the log record.
        /// </summary>
        [HttpPost("IsSellerAccountExist")]
        public async Task<IActionResult> IsSellerAccountExist(IsSellerAccountExistRequest request)
        {
            try
            {
                var response = await _repo.IsSellerAccountExist(request);
                return StatusCode(response.StatusCode, response);
            }
            catch (Exception ex)
            {
                string jsonReq = JsonConvert.SerializeObject(request);
                InfoRequest logReq = new InfoRequest()
                {
                    Description = "Error occurred processing IsSellerAccountExist at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                    RequestJson = jsonReq,
                    PlatForm = "1",
                    MethodName = "IsSellerAccountExist",
                    Status = "fail",
                    ActionName = "IsSellerAccountExist",
                    StatusCode = "500",
                    IsNeedPushNotiSent = false,
                    AdditionalReqJson = ""
                };
                _logService.Error(logReq, ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The bare catch swallows every exception without logging and returns a 500 with no body.
        /// </summary>
        [HttpGet("GetQuestions")]
        public async Task<IActionResult> GetQuestions(int ApplicationConfigId)
        {
            try
            {
                var response = await _repo.GetQuestionsAndAnswers(ApplicationConfigId);
                return Ok(response);
            }

            catch
            {
                return StatusCode(500);
            }
        }
        /// <summary>
        /// The user id and application config id come from claims. The bare catch turns any failure
        /// into an unlogged 500.
        /// </summary>
        [HttpPost("AddToRecord")]
        [Authorize]
        public async Task<IActionResult> AddToRecord(AddRecordsRequest req)
        {
            try
            {
                string token = Request.Headers[HeaderNames.Authorization];
                var userId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var appConfigId = int.Parse(User.FindFirst(ClaimTypes.GroupSid).Value);
                var response = await _repo.AddToRecord(req, userId, appConfigId);
                return Ok(response);
            }

            catch
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The userID from the query decides whose records are read. The caller only needs the
        /// seller role, and the application config id comes from the caller's claims.
        /// </summary>
        [HttpGet("GetRecord")]
        [Authorize]
        public async Task<IActionResult> GetRecords([FromQuery] int userID)
        {
            try
            {

                string token = Request.Headers[HeaderNames.Authorization];
                var isSeller = int.Parse(User.FindFirst(ClaimTypes.Role).Value) == Const.AuthConst.USER_TYPE_SELLER;
                var appConfigId = int.Parse(User.FindFirst(ClaimTypes.GroupSid).Value);
                if (!isSeller)
                {
                    return Unauthorized();
                }
                var response = await _repo.GetRecords(userID, appConfigId);
                return Ok(response);
            }

            catch
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The seller check runs inside the try, so a bad Role claim also becomes a 500. The
        /// application config id comes from the caller's claims.
        /// </summary>
        [HttpGet("GetUsers")]
        [Authorize]
        public async Task<IActionResult> GetUsers([FromQuery] GetUsersRequest req)
        {
            try
            {
                string token = Request.Headers[HeaderNames.Authorization];
                var appConfigId = int.Parse(User.FindFirst(ClaimTypes.GroupSid).Value);
                var isSeller = int.Parse(User.FindFirst(ClaimTypes.Role).Value) == Const.AuthConst.USER_TYPE_SELLER;
                if (!isSeller)
                {
                    return Unauthorized();
                }
                var response = await _repo.GetUsers(appConfigId, req);
                return Ok(response);
            }

            catch
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Only sellers pass. The name list is read within the caller's claimed application config
        /// id.
        /// </summary>
        [HttpGet("GetUserNameList")]
        [Authorize]
        public async Task<IActionResult> GetUserNameList([FromQuery] GetUserNameListRequest req)
        {
            try
            {
                var isSeller = int.Parse(User.FindFirst(ClaimTypes.Role).Value) == Const.AuthConst.USER_TYPE_SELLER;
                if (!isSeller)
                {
                    return Unauthorized();
                }
                var appConfigId = int.Parse(User.FindFirst(ClaimTypes.GroupSid).Value);
                var response = await _repo.GetUserNameList(req, appConfigId);
                return Ok(response);
            }

            catch
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Every input comes from the query except the application config id, which comes from the
        /// caller's GroupSid claim.
        /// </summary>
        [HttpPost("UpdateIsFav")]
        public async Task<IActionResult> UpdateIsFavorite(int sellerID, int userID, bool isFav)
        {
            try
            {
                var isSeller = int.Parse(User.FindFirst(ClaimTypes.Role).Value) == Const.AuthConst.USER_TYPE_SELLER;
                if (!isSeller)
                {
                    return Unauthorized();
                }
                var appConfigId = int.Parse(User.FindFirst(ClaimTypes.GroupSid).Value);
                var response = await _repo.UpdateIsFavorite(sellerID, userID, isFav, appConfigId);
                return Ok(response);
            }

            catch
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The user id and application config id come from claims. Any failure becomes an unlogged
        /// 500.
        /// </summary>
        [HttpPost("AddSpecialDays")]
        [Authorize]
        public async Task<IActionResult> AddSpecialDays(AddSpecialDayRequest req)
        {
            try
            {
                string token = Request.Headers[HeaderNames.Authorization];
                var userId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var appConfigId = int.Parse(User.FindFirst(ClaimTypes.GroupSid).Value);
                var response = await _repo.AddSpecialDays(req, userId, appConfigId);
                return Ok(response);
            }

            catch
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Reads special days for the request within the caller's claimed application config id.
        /// </summary>
        [HttpGet("GetSpecialDays")]
        [Authorize]
        public async Task<IActionResult> GetSpecialDays([FromQuery] GetSpecialDayRequest req)
        {
            try
            {
                string token = Request.Headers[HeaderNames.Authorization];
                var appConfigId = int.Parse(User.FindFirst(ClaimTypes.GroupSid).Value);
                var response = await _repo.GetSpecialDays(req, appConfigId);
                return Ok(response);
            }

            catch
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Same claim reads as AddSpecialDays, calling the update method with the body-bound
        /// request.
        /// </summary>
        [HttpPost("UpdateSpecialDay")]
        [Authorize]
        public async Task<IActionResult> UpdateSpecialDay(UpdateSpecialDayRequest req)
        {
            try
            {
                string token = Request.Headers[HeaderNames.Authorization];
                var userId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var appConfigId = int.Parse(User.FindFirst(ClaimTypes.GroupSid).Value);
                var response = await _repo.UpdateSpecialDay(req, userId, appConfigId);
                return Ok(response);
            }

            catch
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Mapped as DELETE with the specialDayID taken from the query. The caller's user id and
        /// application config id come from claims, and a failure becomes an unlogged 500.
        /// </summary>
        [HttpDelete("DeleteSpecialDay")]
        public async Task<IActionResult> DeleteSpecialDay(int specialDayID)
        {
            try
            {
                string token = Request.Headers[HeaderNames.Authorization];
                var userId = int.Parse(User.FindFirst(ClaimTypes.NameIdentifier).Value);
                var appConfigId = int.Parse(User.FindFirst(ClaimTypes.GroupSid).Value);
                var response = await _repo.DeleteSpecialDay(specialDayID, userId, appConfigId);
                return Ok(response);
            }

            catch
            {
                return StatusCode(500);
            }
        }
    }
}
