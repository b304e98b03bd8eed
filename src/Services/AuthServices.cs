/*
 * Provides the service-layer helpers behind an authentication API. It issues HMAC-SHA512 signed
 * JWT access tokens with random refresh tokens, reads the user id back out of a token, checks
 * salted password hashes and checks e-mail syntax. SendSMSMessage reads a user's verification-code
 * history and per-application limits from the AuthContext, bumps a per-application daily counter,
 * then posts the text through one of two HTTP gateways chosen by AuthConst flags. Other methods
 * make six-digit codes and random passwords, map phone prefixes to carrier names, letterbox images
 * with System.Drawing, upload the JPEGs to S3 or delete them, and format relative dates and
 * percentages. SendSMSMessage and GetAutoVerifyStatus read _context, so they need the constructor
 * that takes an AuthContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing;
using System.Drawing.Imaging;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Reflection;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Auth.API.Const;
using Auth.API.Context;
using Auth.API.Dtos;
using Auth.API.Dtos.AuthDto;
using Auth.API.Helpers;
using Auth.API.Interfaces.Services;
using Auth.API.Models;
using log4net;
using log4net.Repository.Hierarchy;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using QRCoder;
using RestSharp;

namespace Auth.API.Services
{
    /// <summary>
    /// Instance state is only the optional database context; keys, URLs, limits and credentials are
    /// read from AuthConst on each call.
    /// </summary>
    public class AuthServices : IAuthServices
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, and the two database-reading
        /// methods dereference it without a check.
        /// </summary>
        private readonly AuthContext _context = null;
        /// <summary>
        /// One logger shared by all instances, named after this class through reflection on the
        /// static initializer's declaring type.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Suits callers that only need the token, hashing, image or formatting helpers, which
        /// never touch _context.
        /// </summary>
        public AuthServices()
        {
        }

        public AuthServices(AuthContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Generate Token and Refresh toeken (Don't save Refresh token here)
        /// </summary>
        /// <param name="userFromRepo"></param>
        /// <param name="secretKey"></param>
        /// <returns></returns>
        public TokenResponse GenerateToken(User userFromRepo, string secretKey, int applicationConfigId)
        {
            // GetUserIdFromAccessToken reads NameIdentifier back out. GroupSid carries the
            // application config id, Role the user type id and PrimarySid the customized role id,
            // all as strings.
            var claims = new[] //Set the Values 
            {
                new Claim(ClaimTypes.NameIdentifier ,userFromRepo.Id.ToString()),
                new Claim(ClaimTypes.Name , userFromRepo.Name),
                new Claim(ClaimTypes.GroupSid , applicationConfigId.ToString()),
                new Claim(ClaimTypes.Role , userFromRepo.UserTypeId.ToString()),
                new Claim(ClaimTypes.PrimarySid, userFromRepo.CustomizeRoleId.ToString())
            };

            // The signing key is the UTF-8 bytes of the secretKey argument, while
            // GetUserIdFromAccessToken checks signatures with the ASCII bytes of
            // AuthConst.TOKEN_SECRET. A token therefore validates there only when both hold the
            // same ASCII text.
            SymmetricSecurityKey key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(secretKey));

            // The handler writes this algorithm into the JWT header as "HS512", which is the value
            // a caller passes as alg when reading the token back.
            var creds = new SigningCredentials(key, SecurityAlgorithms.HmacSha512Signature);

            //Create the Access token with Expired Time
            DateTime tokenIssueAt = DateTime.UtcNow;
            // The expiry is the UTC issue time plus TOKEN_EXPIRATION_MINUTES. With 60 minutes, a
            // token issued at 10:00 UTC expires at 11:00 UTC.
            DateTime tokenExpireAt = tokenIssueAt.AddMinutes(Auth.API.Const.AuthConst.TOKEN_EXPIRATION_MINUTES);
            Int64 epochDateTicks = DateTime.UnixEpoch.Ticks;
            // Unix seconds of the expiry: the ticks since DateTime.UnixEpoch (1970-01-01), and
            // dividing by 10,000,000 ticks per second gives seconds. The value starts from
            // DateTime.UtcNow, so it is the same whatever the server's time zone.
            long TokenExpiredAt = (tokenExpireAt.Ticks - epochDateTicks)/TimeSpan.TicksPerSecond;

            // No audience is set, and Expires becomes the token's exp claim, which ValidateToken
            // checks when TOKEN_VALIDATELIFETIME is on.
            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(claims),
                Issuer = Auth.API.Const.AuthConst.TOKEN_ISSUER,
                Expires = tokenExpireAt,
                SigningCredentials = creds
            };

            var tokenHandler = new JwtSecurityTokenHandler();

            var token = tokenHandler.CreateToken(tokenDescriptor);

            // AccessTokenExpiration is the lifetime in seconds (60 minutes gives 3600), while
            // TokenExpired is the absolute Unix second computed above. The refresh token is
            // freshly generated here, and storing it is left to the caller.
            var response = new TokenResponse
            {
                AccessToken = tokenHandler.WriteToken(token),
                AccessTokenExpiration = (tokenExpireAt - tokenIssueAt).TotalSeconds,
                RefreshToken = GenerateRefreshToken(),
                TokenExpired = TokenExpiredAt
            };

            return response;
        }

        /// <summary>
        /// Fills REFRESH_TOKEN_BYTE bytes from the cryptographic generator and Base64-encodes them.
        /// The result has 4 × ceil(n / 3) characters, so 32 bytes give a 44-character string ending
        /// in "=".
        /// </summary>
        private string GenerateRefreshToken()
        {
            var randomByte = new Byte[Auth.API.Const.AuthConst.REFRESH_TOKEN_BYTE];
            using (var cypto = RandomNumberGenerator.Create())
            {
                cypto.GetBytes(randomByte);
                return Convert.ToBase64String(randomByte);
            }
        }


        /// <summary>
        /// Get UserId From Access Token
        /// </summary>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public string GetUserIdFromAccessToken(string accessToken, string secretKey, string alg)
        {
            // Validation settings all come from AuthConst, including the key, so the secretKey
            // argument plays no part in the check.
            try
            {
                var tokenValidationParameters = new TokenValidationParameters
                {
                    ValidateLifetime = Auth.API.Const.AuthConst.TOKEN_VALIDATELIFETIME,
                    ValidateIssuerSigningKey = Auth.API.Const.AuthConst.TOKEN_VALIDATEISSUERSIGNINGKEY,
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(Auth.API.Const.AuthConst.TOKEN_SECRET)),
                    ValidateIssuer = Auth.API.Const.AuthConst.TOKEN_VALIDATEISSUER,
                    ValidateAudience = Auth.API.Const.AuthConst.TOKEN_VALIDATEAUDIENCE,
                    ValidIssuer = Auth.API.Const.AuthConst.TOKEN_ISSUER,
                };

                var tokenHandler = new JwtSecurityTokenHandler();
                // ValidateToken throws for a bad signature, a wrong issuer or, when lifetime
                // checking is on, an expired token. The catch below turns every such case into
                // null.
                var principal =
                    tokenHandler.ValidateToken(accessToken, tokenValidationParameters, out var securityToken);
                var jwtSecurityToken = securityToken as JwtSecurityToken;
                // The header algorithm must equal alg, ignoring case. For example, "hs512" matches
                // a token whose header says "HS512", and a token with any other algorithm yields
                // null even if its signature passed.
                if (jwtSecurityToken == null ||
                    !jwtSecurityToken.Header.Alg.Equals(alg, StringComparison.InvariantCultureIgnoreCase))
                {
                    return null;
                }

                // The handler writes ClaimTypes.NameIdentifier as the short "nameid" claim and
                // maps it back when reading, so this lookup finds the id that GenerateToken put
                // in.
                var userId =
                    principal.FindFirst(ClaimTypes.NameIdentifier)?.Value;
                if (string.IsNullOrEmpty(userId)) return null;

                return userId;
            }
            catch (Exception)
            {
                // Malformed, expired, wrongly signed and wrong-issuer tokens all look alike to the
                // caller: null.
                return null;
            }
        }


        /// <summary>
        /// Recomputes HMAC-SHA512 of the UTF-8 password, keyed with the stored salt, and compares
        /// the 64 resulting bytes in order, returning false at the first mismatch. passwordHash
        /// must hold at least 64 bytes, or the indexing throws.
        /// </summary>
        public bool VerifyPasswordHash(string password, byte[] passwordHash, byte[] passwordSalt)
        {
            using (var hmac = new System.Security.Cryptography.HMACSHA512(passwordSalt))
            {
                var computedHash = hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(password));
                for (int i = 0; i < computedHash.Length; i++)
                {
                    if (computedHash[i] != passwordHash[i]) return false;
                }
            }

            return true;
        }

        public bool ValidateEmail(string email)
        {
            try
            {
                var address = new System.Net.Mail.MailAddress(email);
                return (address.Address == email);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the gateway's response body when a message is sent, a limit message when a daily
        /// limit is hit, and an empty string when nothing is sent. Exceptions are logged and
        /// rethrown to the caller.
        /// </summary>
        public async Task<string> SendSMSMessage(string toPhoneNo, string message, int userId,
            int applicationConfigId = 0)
        {
            try
            {
                bool isOkayToSent = false;

                // A userId with no row leaves user null, so the next line throws and the outer
                // catch rethrows.
                var user = _context.User.Where(x => x.Id == userId).FirstOrDefault();
                // Accounts whose lower-cased name starts with NORBERATESTER skip every check,
                // counter and gateway call, and get an empty string from the final return.
                var isTesterAcc = user.Name.ToLower().StartsWith(Auth.API.Const.AuthConst.NORBERATESTER);
                if (isTesterAcc == false)
                {
                    // The server's local date defines "today" for both the code count and the
                    // daily SMS counter. The counter rows are also stamped with DateTime.Now, so
                    // the two comparisons agree.
                    var now = DateTime.Now;
                    // Counts this user's codes created today whose IsDeleted is not true. A null
                    // IsDeleted also counts.
                    var codeTodayCount = _context.UserVerificationCode
                        .Where(x => x.UserId == user.Id && x.CreatedDate.Date == now.Date && x.IsDeleted != true)
                        .AsNoTracking()
                        .Count();
                    var lastCode = _context.UserVerificationCode
                        .Where(x => x.UserId == user.Id && x.IsDeleted != true)
                        .OrderByDescending(x => x.Id)
                        .AsNoTracking()
                        .FirstOrDefault();
                    // Only an active verification config for the user's application enables
                    // sending. Without one, isOkayToSent stays false and the method returns an
                    // empty string without touching the counter.
                    var _configVerification = _context.Config_VerificationCode
                        .Where(x => x.ApplicationConfigId == user.ApplicationConfigId && x.IsActive == true)
                        .AsNoTracking()
                        .FirstOrDefault();

                    if (_configVerification != null)
                    {
                        // Supplies the application's daily limit and name. SingleOrDefault throws
                        // if two rows share the Id.
                        var _appConfig = _context.ApplicationConfig.SingleOrDefault(x =>
                            x.Id == user.ApplicationConfigId);
                        // This row is read only to check the limit. The increment below re-reads
                        // it, so the check and the update are separate queries.
                        var _dailySMS = _context.DailySMSCount
                            .Where(x => x.ApplicationConfigId == user.ApplicationConfigId && x.LatestDateTime.Date == now.Date)
                            .FirstOrDefault();
                        // When there is no counter row for today, the application limit is not
                        // checked at all, so the first message of each day always passes this
                        // step.
                        if (_dailySMS != null)
                        {
                            int smsTodayCount = _dailySMS.Count;
                            // Sending is allowed while the application's count equals the limit.
                            // With a limit of 100, the message at count 100 still goes out and the
                            // counter becomes 101.
                            if (smsTodayCount <= _appConfig.DailySMSLimitCount)
                            {
                                isOkayToSent = true;
                            }
                            else
                            {
                                // Goes through the LogMsg helper, while the per-user limit below
                                // writes to the class logger. The caller receives the text below
                                // as an ordinary return value, not an exception.
                                LogMsg.Error(nameof(SendSMSMessage),
                                    new Exception($"exceed limit today for {user.Name}. Id is => {user.Id}"));
                                return $"{_appConfig.Name} exceed limit today";
                            }
                        }

                        // The user's own LimitPerDay holds whether or not the application has a
                        // counter row for today. The callers store the new code before sending, so
                        // the count includes it: with LimitPerDay 5 the fifth code of the day goes
                        // out and the sixth does not.
                        if (codeTodayCount > _configVerification.LimitPerDay)
                        {
                            log.Error($"exceed limit today for {user.Name}. Id is => {user.Id}");
                            return $"exceed limit today";
                        }

                        isOkayToSent = true;
                    }

                    if (isOkayToSent)
                    {
                        //Daily SMS Count
                        try
                        {
                            // Takes the newest of today's counter rows for the application. The
                            // row is tracked, so changing Count and saving writes the increment.
                            var dailySMSCount = await _context.DailySMSCount
                                .Where(x => x.ApplicationConfigId == user.ApplicationConfigId &&
                                            x.LatestDateTime.Date == now.Date).OrderByDescending(x => x.Id)
                                .FirstOrDefaultAsync();
                            if (dailySMSCount == null)
                            {
                                // The first message of the day creates the row with Count 1, and
                                // its local timestamp makes the row match the date filter on later
                                // calls that day.
                                var dailySMSCountCreate = new DailySMSCount
                                {
                                    ApplicationConfigId = user.ApplicationConfigId,
                                    Count = 1,
                                    LatestDateTime = DateTime.Now
                                };
                                _context.DailySMSCount.Add(dailySMSCountCreate);
                                await _context.SaveChangesAsync();
                            }
                            else
                            {
                                dailySMSCount.Count += 1;
                                await _context.SaveChangesAsync();
                            }
                        }
                        catch (Exception e)
                        {
                            // A failed counter update is only logged, and the message is still
                            // sent.
                            LogMsg.Error(nameof(SendSMSMessage), e);
                        }

                        // MESSAGE_USE_SMS_PHO is checked first and wins if both flags are set.
                        // With neither set, the counter has already been incremented, but nothing
                        // is sent and the method returns an empty string.
                        if (Auth.API.Const.AuthConst.MESSAGE_USE_SMS_PHO)
                        {
                            log.Info("SMS Type => SMSPoh");
                            var uri = new Uri(AuthConst.MESSAGE_SMS_POH_URL);
                            // The payload is serialized to JSON with the fields to, message and
                            // sender, and authorized with a bearer key from AuthConst.
                            var d = new
                            {
                                to = toPhoneNo, message = message, sender = "CalvaNex"
                            };
                            var data = JsonConvert.SerializeObject(d);
                            var response = string.Empty;
                            using (var client = new HttpClient())
                            {
                                client.DefaultRequestHeaders.Authorization =
                                    new AuthenticationHeaderValue("Bearer", Auth.API.Const.AuthConst.MESSAGE_API_KEY);
                                // StringContent built from a string alone is sent as text/plain
                                // with UTF-8, even though the body holds JSON.
                                HttpContent content = new StringContent(data);
                                var result = await client.PostAsync(uri, content);
                                // A non-success status leaves response empty, so the caller gets
                                // an empty string and no error detail.
                                if (result.IsSuccessStatusCode)
                                {
                                    response = await result.Content.ReadAsStringAsync();
                                }
                            }

                            return response;
                        }
                        else if (Auth.API.Const.AuthConst.MESSAGE_USE_VMG)
                        {
                            log.Info(new StringBuilder().Append("SMS Type => VMG, PhoneNo= ").Append(toPhoneNo)
                                .ToString());
                            // A number in leading-zero form is rewritten: "0965123456" becomes
                            // "95965123456". An empty toPhoneNo makes Substring throw, and the
                            // outer catch rethrows.
                            var first_xter = toPhoneNo.Substring(0, 1);
                            if (first_xter == "0")
                            {
                                toPhoneNo = "95" + toPhoneNo.Substring(1);
                            }

                            // After rewriting, index 3 is the digit after the first three
                            // characters: for "95965123456" phnoPrefixNew is "6". Numbers shorter
                            // than five characters make this line throw.
                            var phnoPrefix = toPhoneNo.Substring(3, 2);
                            var phnoPrefixNew = toPhoneNo.Substring(3, 1);

                            // The list holds only "6", so the branches below test whether that
                            // fourth digit is 6.
                            List<string> myTelPrefixList = new List<string> {"6"};
                            var shortCode = Auth.API.Const.AuthConst.MESSAGE_VMG_SHORT_CODE;
                            var appConfig = _context.ApplicationConfig.Where(x => x.Id == applicationConfigId)
                                .FirstOrDefault();
                            // For ids 42 and 45 the sender depends on whether the digit is "6".
                            // Every other id uses the application's SMSShortCodeVMG when it is
                            // non-empty and otherwise keeps MESSAGE_VMG_SHORT_CODE.
                            if (applicationConfigId == 42)
                            {
                                if (myTelPrefixList.Contains(phnoPrefixNew))
                                {
                                    shortCode = "Fabrikam Brand";
                                }
                                else
                                {
                                    shortCode = "Fabrikam Group";
                                }
                            }
                            else if (applicationConfigId == 45)
                            {
                                if (myTelPrefixList.Contains(phnoPrefixNew))
                                {
                                    shortCode = "Auth MM";
                                }
                                else
                                {
                                    shortCode = appConfig.SMSShortCodeVMG;
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(appConfig.SMSShortCodeVMG))
                                {
                                    shortCode = appConfig.SMSShortCodeVMG;
                                }
                            }

                            var sender = shortCode;

                            log.Info($"SMS request => {AuthConst.MESSAGE_VMG_URL}api/SMSBrandname/SendSMS");
                            // RestSharp's synchronous Execute runs inside this async method, and
                            // it does not throw on HTTP error statuses. Whatever body arrives is
                            // logged and returned, success or not.
                            var client = new RestClient($"{AuthConst.MESSAGE_VMG_URL}api/SMSBrandname/SendSMS");
                            var request = new RestRequest(Method.POST);
                            request.AddHeader("Content-Type", "application/json; charset=utf-8");
                            request.AddHeader("token", "<VMG_API_TOKEN>");

                            // Formatting.Indented only adds whitespace to the JSON. The numeric
                            // fields are sent exactly as written.
                            var vmgBody = JsonConvert.SerializeObject(new
                            {
                                to = toPhoneNo,
                                from = sender,
                                message = message,
                                scheduled = "",
                                requestId = "",
                                useUnicode = 1,
                                type = 1
                            }, Formatting.Indented);
                            request.AddParameter("application/json; charset=utf-8",
                                vmgBody,
                                ParameterType.RequestBody);
                            var response = client.Execute(request);

                            log.Info($"SMS response => {response.Content}");
                            return response.Content;
                        }

                        return string.Empty;
                    }

                    return string.Empty;
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // Every failure on the send path, including a missing user, bad phone string or
                // configuration lookup, is logged here and passed up.
                throw ex;
            }
        }

        /// <summary>
        /// Background Task to send the reset code through Email
        /// </summary>
        /// <param name="code"></param>
        /// <param name="toEmail"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        public Task<string> SendEmailForReset(string code, string toEmail, string subject, string body)
        {
            // The SMTP send runs synchronously on a thread-pool thread. A failure, such as a
            // non-numeric EMAIL_PORT making int.Parse throw, faults the returned task instead of
            // throwing at the call. The code argument is not placed in the message, so body must
            // already contain it.
            return Task.Run(() =>
            {
                MailMessage mail = new MailMessage();
                var emailSender = Auth.API.Const.AuthConst.EMAIL_SENDER;
                var emailPassword = Auth.API.Const.AuthConst.EMAIL_PASSWORD;

                mail.From = new MailAddress(emailSender);

                // A single address string here may list several recipients separated by commas.
                mail.To.Add(toEmail); //To Multiple Email Can be Added .

                mail.Subject = subject;
                mail.Body = body;

                SmtpClient smtp = new SmtpClient();
                smtp.Host = Auth.API.Const.AuthConst.EMAIL_HOST;
                smtp.EnableSsl = true;
                NetworkCredential NetworkCred = new NetworkCredential(emailSender, emailPassword);

                // The order matters: setting UseDefaultCredentials assigns default credentials,
                // and the next line replaces them. The explicit sender credentials are the ones
                // used, as long as they are assigned last.
                smtp.UseDefaultCredentials = true;
                smtp.Credentials = NetworkCred;
                smtp.Port = int.Parse(Auth.API.Const.AuthConst.EMAIL_PORT);
                smtp.Send(mail);
                return "Successfully";
            });
        }


        /// <summary>
        /// Get Random Number from System for Reset Code
        /// </summary>
        /// <returns></returns>
        public string GetRandonNumberFor6Digit()
        {
            // GetInt32 excludes its upper bound, so values run from 0 to 999998. "D6" pads with
            // zeros, so 42 becomes "000042" and the string is always six digits.
            string randomNumber = RandomNumberGenerator.GetInt32(0, 999999).ToString("D6");
            return randomNumber;
        }

        /// <summary>
        /// Classifies a number in leading-zero national form by its length band and then its
        /// prefix. The first matching group wins, and anything unmatched, including numbers in the
        /// "95…" form or other lengths, returns "Unknown". A null number throws.
        /// </summary>
        public string CheckOperators(string phoneNumber)
        {
            string operators = "Unknown";
            // For lengths 11 to 15, "09651234567" matches "0965" and returns the third group's
            // name. Four-digit prefixes are tested before the three-digit "098".
            if (phoneNumber.Length == 11 || phoneNumber.Length == 12 || phoneNumber.Length == 13 ||
                phoneNumber.Length == 14 || phoneNumber.Length == 15)
            {
                if (
                    phoneNumber.StartsWith("0998") ||
                    phoneNumber.StartsWith("0997") ||
                    phoneNumber.StartsWith("0996") ||
                    phoneNumber.StartsWith("0995") ||
                    phoneNumber.StartsWith("0994")
                )
                {
                    operators = "Ooredoo";
                    return operators;
                }
                else if (
                    phoneNumber.StartsWith("0974") ||
                    phoneNumber.StartsWith("0975") ||
                    phoneNumber.StartsWith("0976") ||
                    phoneNumber.StartsWith("0977") ||
                    phoneNumber.StartsWith("0978") ||
                    phoneNumber.StartsWith("0979")
                )
                {
                    operators = "Telenor";
                    return operators;
                }

                else if (
                    phoneNumber.StartsWith("0969") ||
                    phoneNumber.StartsWith("0968") ||
                    phoneNumber.StartsWith("0967") ||
                    phoneNumber.StartsWith("0966") ||
                    phoneNumber.StartsWith("0965")
                )
                {
                    operators = "Mytel";
                    return operators;
                }

                else if (
                    phoneNumber.StartsWith("098") ||
                    phoneNumber.StartsWith("0925") ||
                    phoneNumber.StartsWith("0926") ||
                    phoneNumber.StartsWith("0940") ||
                    phoneNumber.StartsWith("0942") ||
                    phoneNumber.StartsWith("0944") ||
                    phoneNumber.StartsWith("0945")
                )
                {
                    operators = "Mpt";
                    return operators;
                }

                else if (
                    phoneNumber.StartsWith("0934") ||
                    phoneNumber.StartsWith("0935") ||
                    phoneNumber.StartsWith("0936")
                )
                {
                    operators = "Mectel";
                    return operators;
                }
            }
            else if (phoneNumber.Length == 10)
            {
                if (
                    phoneNumber.StartsWith("0941") ||
                    phoneNumber.StartsWith("0943") ||
                    phoneNumber.StartsWith("0947") ||
                    phoneNumber.StartsWith("0949") ||
                    phoneNumber.StartsWith("0973") ||
                    phoneNumber.StartsWith("0991") ||
                    phoneNumber.StartsWith("098")
                )
                {
                    operators = "Mpt";
                    return operators;
                }
                else if (
                    phoneNumber.StartsWith("093")
                )
                {
                    operators = "Mectel";
                    return operators;
                }
            }
            else if (phoneNumber.Length == 9)
            {
                if (
                    phoneNumber.StartsWith("0920") ||
                    phoneNumber.StartsWith("0921") ||
                    phoneNumber.StartsWith("0922") ||
                    phoneNumber.StartsWith("0923") ||
                    phoneNumber.StartsWith("0924") ||
                    phoneNumber.StartsWith("095") ||
                    phoneNumber.StartsWith("0964") ||
                    phoneNumber.StartsWith("0966") ||
                    phoneNumber.StartsWith("098")
                )
                {
                    operators = "Mpt";
                    return operators;
                }
                else if (
                    phoneNumber.StartsWith("093")
                )
                {
                    operators = "Mectel";
                    return operators;
                }
            }

            return operators;
        }


        /// <summary>
        /// Letterboxes the image into exactly width × height. It scales by the smaller of the two
        /// ratios so the whole image fits, centres it, and fills the bars with a light grey. The
        /// caller owns and must dispose the returned bitmap.
        /// </summary>
        public System.Drawing.Image FixedSize(System.Drawing.Image imgPhoto, int width, int height)
        {
            int sourceWidth = imgPhoto.Width;
            int sourceHeight = imgPhoto.Height;
            int sourceX = 0;
            int sourceY = 0;
            int destX = 0;
            int destY = 0;

            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;

            nPercentW = ((float)width / (float)sourceWidth);
            nPercentH = ((float)height / (float)sourceHeight);

            // For a 400×200 source into 100×100, nPercentW is 0.25 and nPercentH is 0.5, so the
            // width ratio wins. destY becomes (100 − 50) / 2 = 25, and the image is drawn 100×50
            // at (0, 25).
            if (nPercentH < nPercentW)
            {
                nPercent = nPercentH;
                // Convert.ToInt16 rounds to the nearest value, ties to even, and throws
                // OverflowException for offsets beyond 32767.
                destX = System.Convert.ToInt16((width - (sourceWidth * nPercent)) / 2);
            }
            else
            {
                nPercent = nPercentW;
                destY = System.Convert.ToInt16((height - (sourceHeight * nPercent)) / 2);
            }

            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);

            // The 24-bit format has no alpha, so transparent source pixels end up over the grey
            // fill.
            Bitmap newPhoto = new Bitmap(width, height,
                PixelFormat.Format24bppRgb);
            // libgdiplus reads back the JPEGs it writes (JFIF density without units) with a
            // resolution of 0, which SetResolution refuses; such images keep the default.
            if (imgPhoto.HorizontalResolution > 0 && imgPhoto.VerticalResolution > 0)
            newPhoto.SetResolution(imgPhoto.HorizontalResolution,
                imgPhoto.VerticalResolution);

            Graphics grPhoto = Graphics.FromImage(newPhoto);
            // The clear colour is what shows in the unused bars, for example the 25-pixel strips
            // above and below in the 400×200 case.
            grPhoto.Clear(ColorTranslator.FromHtml("#f4f4f4"));
            grPhoto.InterpolationMode =
                System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            grPhoto.DrawImage(imgPhoto,
                new Rectangle(destX, destY, destWidth, destHeight),
                new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
                GraphicsUnit.Pixel);

            grPhoto.Dispose();
            return newPhoto;
        }


        /// <summary>
        /// Decodes the Base64 image, renders JPEG variants with FixedSize, and uploads each one to
        /// S3 as a public-read object under a fresh GUID. It returns their public URLs. Invalid
        /// Base64 throws FormatException and undecodable bytes throw from Image.FromStream. The
        /// content is always JPEG, whatever ext is.
        /// </summary>
        public async Task<ImgUrlResponse> UploadToS3(string base64encodedstring, string ext, string folder, int userId)
        {
            ImgUrlResponse imgUrlResponse = new ImgUrlResponse();
            using (var client = new AmazonS3Client(Auth.API.Const.AuthConst.AWS_KEY,
                Auth.API.Const.AuthConst.AWS_SECRET,
                RegionEndpoint.APSoutheast1))
            {
                byte[] bytes = Convert.FromBase64String(base64encodedstring);

                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    using (Image img = Image.FromStream(stream))
                    {
                        MemoryStream memoryStreamForMini = new MemoryStream();
                        MemoryStream memoryStreamForThumbnail = new MemoryStream();
                        MemoryStream memoryStreamForImg = new MemoryStream();

                        // Category and brand images are re-encoded at their own size with no
                        // scaling, and nothing is written to the mini stream. Other folders get
                        // 100, 220 and 1080 pixel squares.
                        if (folder.ToLower() == "category" || folder.ToLower() == "brand")
                        {
                            Image thumbnail = FixedSize(img, img.Width, img.Height);
                            Image fullSize = FixedSize(img, img.Width, img.Height);
                            thumbnail.Save(memoryStreamForThumbnail, ImageFormat.Jpeg);
                            fullSize.Save(memoryStreamForImg, ImageFormat.Jpeg);
                        }
                        else
                        {
                            Image miniSize = FixedSize(img, 100, 100);
                            Image thumbnail = FixedSize(img, 220, 220);
                            Image fullSize = FixedSize(img, 1080, 1080);
                            miniSize.Save(memoryStreamForMini, ImageFormat.Jpeg);
                            thumbnail.Save(memoryStreamForThumbnail, ImageFormat.Jpeg);
                            fullSize.Save(memoryStreamForImg, ImageFormat.Jpeg);
                        }

                        // Each variant gets its own GUID, so the three object keys never share a
                        // name and repeated uploads never overwrite each other.
                        Guid fileNameForMiniSize = Guid.NewGuid();
                        Guid fileNameForThumbnail = Guid.NewGuid();
                        Guid fileNameForFullSize = Guid.NewGuid();


                        // The object key is AWS_KEY_PATH/folder/guid.ext, while the returned URL
                        // is AWS_STATIC_IMG_PATH + folder/guid.ext. Both constants must point at
                        // the same place for the URLs to resolve.
                        var uploadRequestForMini = new TransferUtilityUploadRequest
                        {
                            InputStream = memoryStreamForMini,
                            Key = Auth.API.Const.AuthConst.AWS_KEY_PATH + "/" + folder + "/" +
                                  fileNameForMiniSize + "." + ext,
                            BucketName = "aws-garlalio-bucket",
                            CannedACL = S3CannedACL.PublicRead,
                        };
                        var uploadRequestForThumbnail = new TransferUtilityUploadRequest
                        {
                            InputStream = memoryStreamForThumbnail,
                            Key = Auth.API.Const.AuthConst.AWS_KEY_PATH + "/" + folder + "/" +
                                  fileNameForThumbnail + "." + ext,
                            BucketName = "aws-garlalio-bucket",
                            CannedACL = S3CannedACL.PublicRead,
                        };

                        var uploadRequestForFullSize = new TransferUtilityUploadRequest
                        {
                            InputStream = memoryStreamForImg,
                            Key = Auth.API.Const.AuthConst.AWS_KEY_PATH + "/" + folder + "/" +
                                  fileNameForFullSize + "." + ext,
                            BucketName = "aws-garlalio-bucket",
                            CannedACL = S3CannedACL.PublicRead,
                        };

                        var fileTransferUtility = new TransferUtility(client);

                        // Uploads run one after another, and each path is filled only after its
                        // own upload returns. If one throws, the exception leaves the method and
                        // no response is returned.
                        await fileTransferUtility.UploadAsync(uploadRequestForMini);

                        imgUrlResponse.MiniPath = AuthConst.AWS_STATIC_IMG_PATH + folder + "/"
                                                  + fileNameForMiniSize + "." + ext;

                        await fileTransferUtility.UploadAsync(uploadRequestForThumbnail);

                        imgUrlResponse.ThumbnailPath = AuthConst.AWS_STATIC_IMG_PATH + folder + "/"
                                                       + fileNameForThumbnail + "." + ext;

                        await fileTransferUtility.UploadAsync(uploadRequestForFullSize);

                        imgUrlResponse.ImgPath = AuthConst.AWS_STATIC_IMG_PATH + folder + "/"
                                                 + fileNameForFullSize + "." + ext;
                    }

                    stream.Flush();
                }
            }

            return imgUrlResponse;
        }

        /// <summary>
        /// Builds the password synchronously, so the returned task is already complete. Each
        /// character is drawn uniformly from the combined set with the cryptographic generator.
        /// With every flag false the set is empty and GetInt32(0) throws, and a passwordSize of 0
        /// returns an empty string.
        /// </summary>
        public async Task<string> RandomPasswordGenerator(bool useLowercase, bool useUppercase, bool useNumbers,
            bool useSpecial, int passwordSize)
        {
            char[] _password = new char[passwordSize];
            string charSet = ""; // Initialise to blank
            int counter;

            // Build up the character set to choose from
            if (useUppercase) charSet += "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

            // Digits start at 1, so "0" never appears.
            if (useNumbers) charSet += "123456789";

            if (useLowercase) charSet += "abcdefghijklmnopqursuvwxyz";

            // This set includes "£" and "€", which are not ASCII.
            if (useSpecial) charSet += "!@£$%^&*()#€";

            for (counter = 0; counter < passwordSize; counter++)
            {
                // Select random character and add to the password
                _password[counter] = charSet[RandomNumberGenerator.GetInt32(charSet.Length)];
            }

            // Passing null as the separator joins the characters with nothing between them.
            return string.Join(null, _password);
        }

        /// <summary>
        /// Turns a past local time into a relative phrase, or null when it is 31 or more days old.
        /// Because DateTime.Now is used, d should be local time.
        /// </summary>
        public string GetPrettyDate(DateTime d)
        {
            // 1.
            // Get time span elapsed since the date.
            TimeSpan s = DateTime.Now.Subtract(d);

            // 2.
            // Get total number of days elapsed.
            int dayDiff = (int)s.TotalDays;

            // 3.
            // Get total number of seconds elapsed.
            int secDiff = (int)s.TotalSeconds;

            // 4.
            // Don't allow out of range values.
            if (dayDiff < 0 || dayDiff >= 31)
            {
                return null;
            }

            // 5.
            // Handle same-day times.
            if (dayDiff == 0)
            {
                // A.
                // Less than one minute ago.
                if (secDiff < 60)
                {
                    return "just now";
                }

                // B.
                // Less than 2 minutes ago.
                if (secDiff < 120)
                {
                    return "1 minute ago";
                }

                // C.
                // Less than one hour ago.
                if (secDiff < 3600)
                {
                    // For 1500 seconds, 1500 / 60 = 25, giving "25 minutes ago".
                    return string.Format("{0} minutes ago",
                        Math.Floor((double)secDiff / 60));
                }

                // D.
                // Less than 2 hours ago.
                if (secDiff < 7200)
                {
                    return "1 hour ago";
                }

                // E.
                // Less than one day ago.
                if (secDiff < 86400)
                {
                    // For 9000 seconds, floor(9000 / 3600) = 2, giving "2 hours ago".
                    return string.Format("{0} hours ago",
                        Math.Floor((double)secDiff / 3600));
                }
            }

            // 6.
            // Handle previous days.
            if (dayDiff == 1)
            {
                return "yesterday";
            }

            if (dayDiff < 7)
            {
                // A span of 3.9 days truncates to dayDiff 3, giving "3 days ago".
                return string.Format("{0} days ago",
                    dayDiff);
            }

            if (dayDiff < 31)
            {
                // Rounds up: 7 days gives "1 weeks ago" and 10 days gives ceil(10 / 7) = 2, "2
                // weeks ago".
                return string.Format("{0} weeks ago",
                    Math.Ceiling((double)dayDiff / 7));
            }

            return null;
        }

        /// <summary>
        /// Turns the two public URLs into object keys by removing every occurrence of
        /// AWS_IMG_HOSTED, then deletes the full-size image and then the thumbnail. Failures are
        /// written to the console and swallowed, so the caller cannot tell whether the delete
        /// worked.
        /// </summary>
        public async Task DeleteFromS3(string ImgPath, string ThumbnailPath)
        {
            using (var client = new AmazonS3Client(Auth.API.Const.AuthConst.AWS_KEY,
                Auth.API.Const.AuthConst.AWS_SECRET,
                RegionEndpoint.APSoutheast1))
            {
                try
                {
                    var strImgPath = ImgPath;
                    strImgPath = strImgPath.Replace(Auth.API.Const.AuthConst.AWS_IMG_HOSTED, "");
                    var deleteObjectRequestForFullSize = new DeleteObjectRequest
                    {
                        BucketName = "aws-garlalio-bucket",
                        Key = strImgPath
                    };

                    var strThumbnailPath = ThumbnailPath;
                    strThumbnailPath = strThumbnailPath.Replace(Auth.API.Const.AuthConst.AWS_IMG_HOSTED, "");
                    var deleteObjectRequestForThumbnail = new DeleteObjectRequest
                    {
                        BucketName = "aws-garlalio-bucket",
                        Key = strThumbnailPath
                    };

                    Console.WriteLine("Deleting an fullsize");
                    // If this delete throws, the thumbnail delete is skipped. A null path makes
                    // Replace throw, which the general catch below handles.
                    await client.DeleteObjectAsync(deleteObjectRequestForFullSize);

                    Console.WriteLine("Deleting an Thumbnail");
                    await client.DeleteObjectAsync(deleteObjectRequestForThumbnail);
                }
                catch (AmazonS3Exception e)
                {
                    Console.WriteLine("Error encountered on server. Message:'{0}' when deleting an image",
                        e.Message);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Unknown encountered on server. Message:'{0}' when deleting an image",
                        e.Message);
                }
            }
        }


        /// <summary>
        /// Integer percent change, truncated toward zero. For example, 15 against 10 gives 50, 5
        /// against 10 gives −50, and 13 against 9 gives 400 / 9 = 44. A preCount of 0 returns 100
        /// whatever the current count.
        /// </summary>
        public int CalculatePercent(int currentCount, int preCount)
        {
            int difference = currentCount - preCount;
            if (preCount == 0)
            {
                return 100;
            }
            else
            {
                // difference × 100 is int arithmetic, so differences beyond about 21 million
                // exceed the int range.
                int answer = (difference * 100) / preCount;
                return answer;
            }
        }


        /// <summary>
        /// Re-encodes the decoded image as JPEG at its original size, without FixedSize, and
        /// uploads that single object. Only ImgPath is set on the response.
        /// </summary>
        public async Task<ImageUrlResponse> UploadToS3NoFixedSize(string base64encodedstring, string ext, string folder)
        {
            ImageUrlResponse imgUrlResponse = new ImageUrlResponse();
            using (var client = new AmazonS3Client(Auth.API.Const.AuthConst.AWS_KEY,
                Auth.API.Const.AuthConst.AWS_SECRET,
                RegionEndpoint.APSoutheast1))
            {
                byte[] bytes = Convert.FromBase64String(base64encodedstring);

                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    using (Image img = Image.FromStream(stream))
                    {
                        Image fullSize = img;
                        MemoryStream memoryStreamForImg = new MemoryStream();
                        fullSize.Save(memoryStreamForImg, ImageFormat.Jpeg);

                        Guid fileNameForFullSize = Guid.NewGuid();

                        var uploadRequestForFullSize = new TransferUtilityUploadRequest
                        {
                            InputStream = memoryStreamForImg,
                            Key = AuthConst.AWS_KEY_PATH + "/" + folder + "/" +
                                  fileNameForFullSize + "." + ext,
                            BucketName = "aws-garlalio-bucket",
                            CannedACL = S3CannedACL.PublicRead,
                        };

                        var fileTransferUtility = new TransferUtility(client);
                        await fileTransferUtility.UploadAsync(uploadRequestForFullSize);

                        imgUrlResponse.ImgPath = AuthConst.AWS_STATIC_IMG_PATH + folder + "/"
                                                 + fileNameForFullSize + "." + ext;
                    }

                    stream.Flush();
                }
            }

            return imgUrlResponse;
        }

        public bool GetAutoVerifyStatus(int ApplicationConfigId)
        {
            bool result =true;
            // When no ApplicationSetting row matches, FirstOrDefault on a bool yields false, so
            // the true set above never survives this assignment.
            var res_UsedAutoVerify = _context.ApplicationSetting.Where(x=>x.ApplicationCofigId == ApplicationConfigId).Select(x=>x.IsUsedAutoVerify).FirstOrDefault();
            result = res_UsedAutoVerify;
            return result;
        }
    }
}
