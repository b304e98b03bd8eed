/*
 * Registers a new seller account from an email address or a phone number and returns the new
 * user's details together with a generated password. The input is first classified as phone or
 * email and validated, then checked against existing active users. A hashed password, an access
 * and refresh token and, when a file is supplied, resized profile images in S3 are stored with the
 * new user. A six-digit verification code is then saved, and for email sign-ups it is sent through
 * an email template. Error messages are converted with Rabbit.Uni2Zg when IsZawgyi reports a
 * Zawgyi client, and the method returns early with status 401 on any rejection.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using Auth.API.Dtos;
using Auth.API.Interfaces.Services;
using Auth.API.Interfaces.Repos;
using Auth.API.Context;
using Auth.API.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Http;
using System.Security.Claims;
using Auth.API.Dtos.AuthDto;
using AutoMapper;
using System.Security.Cryptography;
using static Auth.API.Helpers.Rabbit;
using Auth.API.Const;
using Auth.API.Helpers;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Features;
using Amazon.S3;
using Amazon;
using Amazon.S3.Transfer;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net.Http;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// Returns a RegistrationResponse whose StatusCode is set to 401 on every rejection path
        /// and is left unset on success, where Message is empty and User is filled. The email and
        /// phone branches below are built the same way and differ in lookup keys, UniqueId and role
        /// fields.
        /// </summary>
        public async Task<RegistrationResponse> RegistrationSeller(RegistrationRequest request)
        {
            // Read once up front so every early-return message can be converted to Zawgyi with the
            // same flag.
            bool isZawgyi = IsZawgyi(_httpContextAccessor);
            // An OccupationId of 0 is turned into null, so the new user stores no occupation
            // instead of the value 0.
            if (request.OccupationId == 0)
            {
                request.OccupationId = null;
            }

            var response = new RegistrationResponse();
            var userResponse = new UserResponse();
            bool isEmail = false;

            // Input made only of digits is treated as a phone number and anything else as an
            // email. An empty string also takes the phone path, because All is true when there are
            // no characters to test.
            bool digitsOnly = request.EmailOrPhoneNo.All(x => char.IsDigit(x));
            User user;
            if (digitsOnly)
            {
                // CheckOperators classifies the number, and only the literal result "Unknown" is
                // rejected. Any other operator value lets the number through to the duplicate
                // lookup, which matches active users with the same phone number and application
                // config whose type is not Buyer.
                string _operator = _Services.CheckOperators(request.EmailOrPhoneNo);
                if (_operator == "Unknown")
                {
                    response.StatusCode = 401;
                    response.Message = "မှန်ကန်သော ဖုန်းနံပါတ် ထည့်သွင်းပါ";
                    response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                    return response;
                }
                // Got phone number registration
                user = await _context.User.Where(x => x.PhoneNo == request.EmailOrPhoneNo && x.IsActive == true && x.ApplicationConfigId == request.ApplicationConfigId && x.UserTypeId != (int)EnumType.UserType.Buyer).FirstOrDefaultAsync();
            }
            else
            {
                // Non-digit input must pass ValidateEmail. If it does, isEmail stays true and
                // decides every later branch: the user fields, the image path, the mail sending
                // and the response shape.
                isEmail = _Services.ValidateEmail(request.EmailOrPhoneNo);
                // Got email registartion
                if (isEmail)
                {
                    // The email duplicate check matches any active user with this email and login
                    // method "email". It does not filter by application config or user type,
                    // unlike the phone lookup.
                    user = await _context.User.Where(x => x.Email == request.EmailOrPhoneNo && x.IsActive == true && x.LoginMethod == "email").FirstOrDefaultAsync();
                }
                else
                {
                    response.StatusCode = 401;
                    response.Message = "မှန်ကန်သော အီးမေးလ်ကို ထည့်သွင်းပါ";
                    response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                    return response;
                }
            }


            // A match from either lookup stops registration with 401 and a message chosen by input
            // type. New users are saved with IsActive false, so a registration that was never
            // activated does not match these lookups.
            if (user != null)
            {
                response.StatusCode = 401;
                if (isEmail)
                {
                    response.Message = "ယခု အီးမေးလ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။ \r\n \r\n သင်ထည့်သွင်းထားသော အီးမေးလ်ဖြင့်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။";
                }
                else
                {
                    response.Message = "ယခု ဖုန်းနံပါတ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။\r\n \r\n သင်ထည့်သွင်းထားသော ဖုန်းနံပါတ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။";
                }
                response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;

                return response;
            }

            var file = request.File;
            // The plain password is kept in this local so it can be put into the response at the
            // end. Only its hash and salt, produced by Seed.CreatePasswordHash, are stored on the
            // user.
            string password = await _Services.RandomPasswordGenerator(true, true, true, false, 6);
            Seed.CreatePasswordHash(password, out byte[] passwordHash, out byte[] passwordSalt);
            if (isEmail)
            {
                string lastUniqueId = null;
                // Only application config 2 gets a generated UniqueId in the email branch. For any
                // other config UniqueId stays null.
                if (request.ApplicationConfigId == 2)
                {
                    lastUniqueId = await _context.User.Where(x => x.ApplicationConfigId == 2 && x.UserTypeId == (int)EnumType.UserType.Buyer)
                        .OrderByDescending(x => x.Id).Select(s => s.UniqueId).FirstOrDefaultAsync();
                    // The latest Buyer UniqueId in config 2, ordered by descending Id, is parsed,
                    // incremented and left-padded to nine digits. For example "000000041" becomes
                    // "000000042", and when no such user exists the result is "000000001". A value
                    // that is not numeric makes int.Parse throw.
                    lastUniqueId = !string.IsNullOrEmpty(lastUniqueId) ? (int.Parse(lastUniqueId) + 1).ToString().PadLeft(9, '0') : 1.ToString().PadLeft(9, '0');
                }
                // New email sellers get fixed CityId and TownshipId defaults, CreatedBy 1, and
                // IsActive false until they are verified.
                user = new User()
                {
                    Email = request.EmailOrPhoneNo,
                    UserTypeId = (int)EnumType.UserType.Seller,
                    Name = request.Name,
                    OccupationId = request.OccupationId,
                    CityId = 260,
                    TownshipId = 27,
                    PasswordHash = passwordHash,
                    PasswordSalt = passwordSalt,
                    CreatedDate = DateTime.Now,
                    CreatedBy = 1,
                    IsActive = false,
                    LoginMethod = "email",
                    UniqueId = lastUniqueId,
                    ApplicationConfigId = request.ApplicationConfigId
                };

                // The token is attached before the first save, so the user and its UserToken are
                // inserted by the same SaveChangesAsync. When the user already holds a token
                // object its two token strings are overwritten. Otherwise a new one is mapped from
                // tokenResponse.
                TokenResponse tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET, request.ApplicationConfigId);
                if (user.UserToken != null)
                {
                    user.UserToken.AccessToken = tokenResponse.AccessToken;
                    user.UserToken.RefreshToken = tokenResponse.RefreshToken;
                }
                else
                {
                    user.UserToken = _mapper.Map<UserToken>(tokenResponse);
                }
                // The user is saved before any image work because the S3 keys and the UserImage
                // row both use user.Id.
                _context.User.Add(user);
                await _context.SaveChangesAsync();

                // When a file is present a UserImage row is always added. If the file has zero
                // length, no upload happens and the row is saved with null URLs, because
                // imgResponse keeps its defaults.
                if (file != null)
                {

                    var imgResponse = new ImgUrlResponse();
                    var imgUrl = "";
                    if (file != null && file.Length > 0)
                    {
                        using (var client = new AmazonS3Client(AuthConst.AWS_KEY, AuthConst.AWS_SECRET, RegionEndpoint.APSoutheast1))
                        {
                            using (var memoryStream = new MemoryStream())
                            {

                                // The upload is buffered in memory and rewound to position 0 so
                                // that Image.FromStream reads it from the start.
                                await file.CopyToAsync(memoryStream);
                                memoryStream.Position = 0;
                                MemoryStream memoryStreamForImg = new MemoryStream();
                                MemoryStream memoryStreamForMini = new MemoryStream();
                                MemoryStream memoryStreamForThumbnail = new MemoryStream();
                                MemoryStream memoryStreamFullSize = new MemoryStream();

                                // Three copies are produced with _Services.FixedSize at 100, 220
                                // and 1080 pixels square. Each is encoded as JPEG into its own
                                // stream before the source image is disposed.
                                using (Image img = Image.FromStream(memoryStream))
                                {
                                    Image miniSize = _Services.FixedSize(img, 100, 100);
                                    Image thumbnail = _Services.FixedSize(img, 220, 220);
                                    Image fullSize = _Services.FixedSize(img, 1080, 1080);
                                    miniSize.Save(memoryStreamForMini, ImageFormat.Jpeg);
                                    thumbnail.Save(memoryStreamForThumbnail, ImageFormat.Jpeg);
                                    fullSize.Save(memoryStreamFullSize, ImageFormat.Jpeg);
                                }

                                // Four upload requests share one bucket and one folder under
                                // AWS_KEY_PATH and AWS_USER_PROFILE. They are distinguished by the
                                // suffixes none, _mini, _thumbnail and _url after the user id, and
                                // each is uploaded with a public-read ACL.
                                var uploadRequest = new TransferUtilityUploadRequest
                               {
                                   InputStream = memoryStreamForImg,
                                   Key = $"{AuthConst.AWS_KEY_PATH}/{AuthConst.AWS_USER_PROFILE}/{user.Id}.png",
                                   BucketName = "example-images-bucket",
                                   CannedACL = S3CannedACL.PublicRead
                               };

                               var uploadRequestForMini = new TransferUtilityUploadRequest
                               {
                                   InputStream = memoryStreamForMini,
                                   Key = $"{AuthConst.AWS_KEY_PATH}/{AuthConst.AWS_USER_PROFILE}/{user.Id}_mini.png",
                                   BucketName = "example-images-bucket",
                                   CannedACL = S3CannedACL.PublicRead
                               };

                               var uploadRequestForThumbnail = new TransferUtilityUploadRequest
                               {
                                   InputStream = memoryStreamForThumbnail,
                                   Key = $"{AuthConst.AWS_KEY_PATH}/{AuthConst.AWS_USER_PROFILE}/{user.Id}_thumbnail.png",
                                   BucketName = "example-images-bucket",
                                   CannedACL = S3CannedACL.PublicRead
                               };

                                var uploadRequestForFullSize = new TransferUtilityUploadRequest
                                {
                                    InputStream = memoryStreamFullSize,
                                    Key = $"{AuthConst.AWS_KEY_PATH}/{AuthConst.AWS_USER_PROFILE}/{user.Id}_url.png",
                                    BucketName = "example-images-bucket",
                                    CannedACL = S3CannedACL.PublicRead
                                };
                                // The uploads run one after another on one TransferUtility. Each
                                // public path is recorded only after its upload completes, so an
                                // exception leaves the remaining paths unset and skips the
                                // UserImage save.
                                var fileTransferUtility = new TransferUtility(client);
                                await fileTransferUtility.UploadAsync(uploadRequest);

                                imgUrl = $"{AuthConst.AWS_STATIC_IMG_PATH}{AuthConst.AWS_USER_PROFILE}/{user.Id}.png";


                                await fileTransferUtility.UploadAsync(uploadRequestForMini);
                                imgResponse.MiniPath = $"{AuthConst.AWS_STATIC_IMG_PATH}{AuthConst.AWS_USER_PROFILE}/{user.Id}_mini.png";


                                await fileTransferUtility.UploadAsync(uploadRequestForThumbnail);
                                imgResponse.ThumbnailPath = $"{AuthConst.AWS_STATIC_IMG_PATH}{AuthConst.AWS_USER_PROFILE}/{user.Id}_thumbnail.png";

                                await fileTransferUtility.UploadAsync(uploadRequestForFullSize);
                                imgResponse.ImgPath = $"{AuthConst.AWS_STATIC_IMG_PATH}{AuthConst.AWS_USER_PROFILE}/{user.Id}_url.png";
                            }
                        }
                    }                  

                   // The row stores the public URLs built from AWS_STATIC_IMG_PATH, not the S3
                   // keys. CreatedBy is the new user's own Id.
                   var userImage = new UserImage
                   {
                       Url = imgResponse.ImgPath,
                       ThumbnailUrl = imgResponse.ThumbnailPath,
                       MiniUrl = imgResponse.MiniPath,
                       CreatedDate = DateTime.Now,
                       CreatedBy = user.Id,
                       UserId = user.Id
                   };
                   _context.UserImage.Add(userImage);
                   await _context.SaveChangesAsync();
                }
            }
            else
            {
                // Picks the first non-deleted CustomizeRole for the request's application config.
                // FirstOrDefault yields 0 when none exists, so CustomizeRoleId is then stored as
                // 0.
                int customizeRoleId = _context.CustomizeRole.Where(x => x.ApplicationConfigId == request.ApplicationConfigId && x.IsDeleted != true).Select(x => x.Id).FirstOrDefault();

                string lastUniqueId = null;
                if (request.ApplicationConfigId == 2)
                {
                    lastUniqueId = await _context.User.Where(x => x.ApplicationConfigId == 2 && x.UserTypeId == (int)EnumType.UserType.Buyer)
                        .OrderByDescending(x => x.Id).Select(s => s.UniqueId).FirstOrDefaultAsync();
                    lastUniqueId = !string.IsNullOrEmpty(lastUniqueId) ? (int.Parse(lastUniqueId) + 1).ToString().PadLeft(9, '0') : 1.ToString().PadLeft(9, '0');
                }
                // Phone sellers take UniqueId from request.LoginName, get RoleId 1 and the same
                // fixed location defaults. PasswordReset is true only when the name contains the
                // marker string tested below.
                user = new User()
                {
                    PhoneNo = request.EmailOrPhoneNo,
                    UserTypeId = (int)EnumType.UserType.Seller,
                    Name = request.Name,
                    OccupationId = request.OccupationId,
                    CityId = 260,
                    TownshipId = 27,
                    PasswordHash = passwordHash,
                    PasswordSalt = passwordSalt,
                    UniqueId = request.LoginName,
                    CreatedDate = DateTime.Now,
                    CreatedBy = 1,
                    IsActive = false,
                    LoginMethod = "phone",
                    ApplicationConfigId = request.ApplicationConfigId,
                    RoleId =1,
                    PasswordReset = request.Name.Contains("NorberaTest") ? true : false,
                    CustomizeRoleId = customizeRoleId == 0 ? 0 : customizeRoleId
                };

                // Same token attach and save order as the email branch, which is needed again so
                // that user.Id exists before the image keys are built.
                TokenResponse tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET, request.ApplicationConfigId);
                if (user.UserToken != null)
                {
                    user.UserToken.AccessToken = tokenResponse.AccessToken;
                    user.UserToken.RefreshToken = tokenResponse.RefreshToken;
                }
                else
                {
                    user.UserToken = _mapper.Map<UserToken>(tokenResponse);
                }
                _context.User.Add(user);
                await _context.SaveChangesAsync();

                if (file != null)
                {

                    var imgResponse = new ImgUrlResponse();
                    var imgUrl = "";
                    // The image handling from here to the UserImage save works exactly like the
                    // email branch and writes to the same key pattern.
                    if (file != null && file.Length > 0)
                    {
                        using (var client = new AmazonS3Client(AuthConst.AWS_KEY, AuthConst.AWS_SECRET, RegionEndpoint.APSoutheast1))
                        {
                            using (var memoryStream = new MemoryStream())
                            {

                                await file.CopyToAsync(memoryStream);
                                memoryStream.Position = 0;
                                MemoryStream memoryStreamForImg = new MemoryStream();
                                MemoryStream memoryStreamForMini = new MemoryStream();
                                MemoryStream memoryStreamForThumbnail = new MemoryStream();
                                MemoryStream memoryStreamFullSize = new MemoryStream();

                                using (Image img = Image.FromStream(memoryStream))
                                {
                                    Image miniSize = _Services.FixedSize(img, 100, 100);
                                    Image thumbnail = _Services.FixedSize(img, 220, 220);
                                    Image fullSize = _Services.FixedSize(img, 1080, 1080);
                                    miniSize.Save(memoryStreamForMini, ImageFormat.Jpeg);
                                    thumbnail.Save(memoryStreamForThumbnail, ImageFormat.Jpeg);
                                    fullSize.Save(memoryStreamFullSize, ImageFormat.Jpeg);
                                }

                                var uploadRequest = new TransferUtilityUploadRequest
                                {
                                    InputStream = memoryStreamForImg,
                                    Key = $"{AuthConst.AWS_KEY_PATH}/{AuthConst.AWS_USER_PROFILE}/{user.Id}.png",
                                    BucketName = "example-images-bucket",
                                    CannedACL = S3CannedACL.PublicRead
                                };

                                var uploadRequestForMini = new TransferUtilityUploadRequest
                                {
                                    InputStream = memoryStreamForMini,
                                    Key = $"{AuthConst.AWS_KEY_PATH}/{AuthConst.AWS_USER_PROFILE}/{user.Id}_mini.png",
                                    BucketName = "example-images-bucket",
                                    CannedACL = S3CannedACL.PublicRead
                                };

                                var uploadRequestForThumbnail = new TransferUtilityUploadRequest
                                {
                                    InputStream = memoryStreamForThumbnail,
                                    Key = $"{AuthConst.AWS_KEY_PATH}/{AuthConst.AWS_USER_PROFILE}/{user.Id}_thumbnail.png",
                                    BucketName = "example-images-bucket",
                                    CannedACL = S3CannedACL.PublicRead
                                };

                                var uploadRequestForFullSize = new TransferUtilityUploadRequest
                                {
                                    InputStream = memoryStreamFullSize,
                                    Key = $"{AuthConst.AWS_KEY_PATH}/{AuthConst.AWS_USER_PROFILE}/{user.Id}_url.png",
                                    BucketName = "example-images-bucket",
                                    CannedACL = S3CannedACL.PublicRead
                                };
                                var fileTransferUtility = new TransferUtility(client);
                                await fileTransferUtility.UploadAsync(uploadRequest);

                                imgUrl = $"{AuthConst.AWS_STATIC_IMG_PATH}{AuthConst.AWS_USER_PROFILE}/{user.Id}.png";


                                await fileTransferUtility.UploadAsync(uploadRequestForMini);
                                imgResponse.MiniPath = $"{AuthConst.AWS_STATIC_IMG_PATH}{AuthConst.AWS_USER_PROFILE}/{user.Id}_mini.png";


                                await fileTransferUtility.UploadAsync(uploadRequestForThumbnail);
                                imgResponse.ThumbnailPath = $"{AuthConst.AWS_STATIC_IMG_PATH}{AuthConst.AWS_USER_PROFILE}/{user.Id}_thumbnail.png";

                                await fileTransferUtility.UploadAsync(uploadRequestForFullSize);
                                imgResponse.ImgPath = $"{AuthConst.AWS_STATIC_IMG_PATH}{AuthConst.AWS_USER_PROFILE}/{user.Id}_url.png";
                            }
                        }
                    }

                    var userImage = new UserImage
                    {
                        Url = imgResponse.ImgPath,
                        ThumbnailUrl = imgResponse.ThumbnailPath,
                        MiniUrl = imgResponse.MiniPath,
                        CreatedDate = DateTime.Now,
                        CreatedBy = user.Id,
                        UserId = user.Id
                    };
                    _context.UserImage.Add(userImage);
                    await _context.SaveChangesAsync();
                }



            }

            // GetInt32 excludes its upper bound, so the code ranges from 0 to 999999. "D6" pads it
            // to six characters, so 4821 becomes "004821".
            string code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            var userVerificationCode = new UserVerificationCode
            {
                UserId = user.Id,
                Code = code,
                CreatedDate = DateTime.Now,
                CreatedBy = user.Id
            };
            // SentCodeCount starts at 1 when it is null and is otherwise incremented. It is saved
            // together with the verification code row in the SaveChangesAsync below.
            user.SentCodeCount = user.SentCodeCount != null ? user.SentCodeCount + 1 : 1;
            _context.UserVerificationCode.Add(userVerificationCode);
            await _context.SaveChangesAsync();

            if (isEmail)
            {
                // SingleOrDefaultAsync throws if more than one template has this action name. The
                // body is filled in memory by replacing {accessCode} with the code, {username}
                // with the user's name and {enter} with a CRLF line break.
                var emailTemplate = await _context.EmailTemplate.Where(a => a.ActionName == "RegistrationPassword").SingleOrDefaultAsync();
                emailTemplate.Body = emailTemplate.Body.Replace("{accessCode}", code);
                emailTemplate.Body = emailTemplate.Body.Replace("{username}", user.Name);
                emailTemplate.Body = emailTemplate.Body.Replace("{enter}", "\r\n");
                // The filled subject and body go to SendEmailForReset along with the code and the
                // user's email address.
                await _Services.SendEmailForReset(code, user.Email, emailTemplate.Subject, emailTemplate.Body);
            }
            else
            {
                // Phone registrations load a message template by the same action name, but no
                // message is sent from this method.
                var smsTemplate = _context.MessageTemplate.Where(a => a.ActionName == "RegistrationPassword").SingleOrDefault();
            }
            // Both response shapes copy the same profile fields from the saved user. Email
            // sign-ups get an empty PhoneNo and phone sign-ups an empty Email.
            if (isEmail)
            {
                userResponse.Id = user.Id;
                userResponse.FacebookId = user.FacebookId;
                userResponse.Email = user.Email;
                userResponse.Name = user.Name;
                userResponse.Gender = user.Gender;
                userResponse.DateOfBirth = user.DateOfBirth;
                userResponse.CityId = user.CityId;
                userResponse.TownshipId = user.TownshipId;
                userResponse.Address = user.Address;
                userResponse.OccupationId = user.OccupationId;
                userResponse.PhoneNo = "";
                // The generated plain password is returned to the caller here, because it exists
                // nowhere else after hashing.
                userResponse.Password = password;
            }
            else
            {
                userResponse.Id = user.Id;
                userResponse.FacebookId = user.FacebookId;
                userResponse.PhoneNo = user.PhoneNo;
                userResponse.Name = user.Name;
                userResponse.Gender = user.Gender;
                userResponse.DateOfBirth = user.DateOfBirth;
                userResponse.CityId = user.CityId;
                userResponse.TownshipId = user.TownshipId;
                userResponse.Address = user.Address;
                userResponse.OccupationId = user.OccupationId;
                userResponse.Email = "";
                userResponse.Password = password;
            }

            // On success StatusCode keeps its default value and Message is cleared, so callers see
            // no message text on a completed registration.
            response.User = userResponse;
            response.Message = "";
            return response;
        }
    }
}
