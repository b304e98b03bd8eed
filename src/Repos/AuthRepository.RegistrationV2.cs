/*
 * Registers a buyer account from a phone number or e-mail address, and refuses bad input and
 * already-registered contacts with a localized 401 message. Whether EmailOrPhoneNo is all digits
 * decides the identifier type, which selects both the validation and the duplicate query against
 * the User table. For application configs other than 1, the user, its token, a phone-verify row
 * and an optional profile image are written inside one database transaction, and the image is
 * resized and sent to S3 before the commit. After the commit the member level service and the
 * optional activity log are called, and a freshly generated token is saved and returned.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Amazon.S3;
using Amazon.S3.Transfer;
using Auth.API.Const;
using Auth.API.Context;
using Auth.API.Dtos;
using Auth.API.Dtos.AuthDto;
using Auth.API.Helpers;
using Auth.API.Interfaces.Repos;
using Auth.API.Interfaces.Services;
using Auth.API.Models;
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using JWT.Builder;
using JWT;
using JWT.Serializers;
using JWT.Exceptions;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {

        /// <summary>
        /// Returns 401 with a localized message for an invalid identifier or an existing account,
        /// and 200 "success" otherwise. token is only forwarded to the activity log service, and
        /// loginedUserId is stored as CreatedBy of the new user. When quickcreateBuyer is true and
        /// a user was created, an online activity entry is logged for that user.
        /// </summary>
        public async Task<RegistrationResponse> Registration_V2(RegistrationRequest request, string token, int loginedUserId, bool quickcreateBuyer)
        {
            // Read once so every localized message below can be converted to Zawgyi before it is
            // returned.
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            // Zero is treated as "no occupation", so the stored OccupationId is null rather than
            // 0.
            if (request.OccupationId == 0)
                request.OccupationId = null;

            RegistrationResponse response = new RegistrationResponse();
            UserResponse userResponse = new UserResponse();
            bool isEmail = false;
            // All returns true for an empty string, so an empty EmailOrPhoneNo takes the phone
            // path and is judged by CheckOperators; a null value makes All throw before any check
            // runs.
            bool digitsOnly = request.EmailOrPhoneNo.All(char.IsDigit);
            User user;
            if (digitsOnly)
            {
                // A number for which CheckOperators returns "Unknown" is rejected before any
                // database lookup is made.
                string operatorName = _Services.CheckOperators(request.EmailOrPhoneNo);
                if (operatorName == "Unknown")
                {
                    // Validation failures use status 401, the same code as the duplicate-account
                    // replies further down. If Language matches none of the three constants,
                    // Message stays unset.
                    response.StatusCode = 401;
                    if (request.Language == (int)MultilingualConst.ENGLISH)
                    {
                        response.Message = "Enter the correct Phone Number!";
                    }
                    else if (request.Language == (int)MultilingualConst.MYANMAR)
                    {
                        response.Message = "မှန်ကန်သော ဖုန်းနံပါတ် ထည့်သွင်းပါ";
                    }
                    else if (request.Language == (int)MultilingualConst.CHINESE)
                    {
                        response.Message = "输入正确的电话号码";
                    }
                    // The conversion runs after the language choice, so the text of each language
                    // passes through it the same way.
                    response.Message = (isZawgyi == true) ? Rabbit.Uni2Zg(response.Message) : response.Message;
                    return response;
                }

                // A phone number counts as taken only by an active non-seller user of the same
                // application config. The login method is not part of the filter, which lets a
                // Facebook-linked account be detected below.
                user = await _context.User.Where(x => x.PhoneNo == request.EmailOrPhoneNo
                                                                    && x.IsActive == true
                                                                    && x.ApplicationConfigId == request.ApplicationConfigId
                                                                    && x.UserTypeId != (int)EnumType.UserType.Seller).FirstOrDefaultAsync();

            }
            else
            {
                // A separate Email field takes precedence over EmailOrPhoneNo, for validation, for
                // the duplicate lookup below and for the stored e-mail.
                isEmail = request.Email != null ? _Services.ValidateEmail(request.Email) : _Services.ValidateEmail(request.EmailOrPhoneNo);
                // An address that fails ValidateEmail is rejected. From here on isEmail stays true
                // and selects the e-mail branches both for creating the user and for filling the
                // response.
                if (isEmail)
                {
                    // Only active accounts whose LoginMethod is "email" in the same config count
                    // as duplicates, so the same address held by another login method does not
                    // block registration. Sellers are not excluded here, unlike in the phone
                    // lookup.
                    user = await _context.User.FirstOrDefaultAsync(x => x.Email == (request.Email != null ? request.Email : request.EmailOrPhoneNo)
                                                                && x.IsActive == true
                                                                && x.LoginMethod == "email"
                                                                && x.ApplicationConfigId == request.ApplicationConfigId);
                }
                else
                {
                    response.StatusCode = 401;
                    if (request.Language == (int)MultilingualConst.ENGLISH)
                    {
                        response.Message = "Enter the correct Email.";
                    }
                    else if (request.Language == (int)MultilingualConst.MYANMAR)
                    {
                        response.Message = "မှန်ကန်သော အီးမေးလ်ကို ထည့်သွင်းပါ";
                    }
                    else if (request.Language == (int)MultilingualConst.CHINESE)
                    {
                        response.Message = "输入正确的电子邮件";
                    }
                    response.Message = (isZawgyi == true) ? Rabbit.Uni2Zg(response.Message) : response.Message;
                    return response;
                }
            }

            // A found user always ends the request here, so after this block user is non-null only
            // if it is created below.
            if (user != null)
            {
                response.StatusCode = 401;
                // The e-mail lookup matches only LoginMethod "email", so the Facebook message can
                // only be reached on the phone path, where the lookup does not filter by login
                // method.
                if (isEmail)
                {
                    if(request.Language == (int)MultilingualConst.ENGLISH)
                    {
                        response.Message = "Email already registered. Please Login.";
                    }
                    else if(request.Language == (int)MultilingualConst.MYANMAR)
                    {
                        response.Message = "ယခု အီးမေးလ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။";
                    }
                    else if(request.Language == (int)MultilingualConst.CHINESE)
                    {
                        response.Message = "邮箱已经注册。请登录。";
                    }
                }
                else if (user.LoginMethod == "facebook")
                {
                    if (request.Language == (int)MultilingualConst.ENGLISH)
                    {
                        response.Message = "This Phone Number is linked with a Facebook account. Please login with Facebook account.";
                    }
                    else if (request.Language == (int)MultilingualConst.MYANMAR)
                    {
                        response.Message = "ဤဖုန်းနံပါတ်သည် Facebook အကောင့်နှင့် ချိတ်ဆက်ထားပြီး ဖြစ်သဖြင့် Facebook account ဖြင့် လော့ဂ်အင်၀င်ပေးပါ။";
                    }
                    else if (request.Language == (int)MultilingualConst.CHINESE)
                    {
                        response.Message = "此电话号码与 Facebook 帐户相关联。请使用 Facebook 帐户登录。";
                    }
                }
                else
                {
                    if (request.Language == (int)MultilingualConst.ENGLISH)
                    {
                        response.Message = "Phone Number already registered. Please Login.";
                    }
                    else if (request.Language == (int)MultilingualConst.MYANMAR)
                    {
                        response.Message = "ယခု ဖုန်းနံပါတ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။";
                    }
                    else if (request.Language == (int)MultilingualConst.CHINESE)
                    {
                        response.Message = "电话号码已经注册。请登录。";
                    }
                }

                // Same Zawgyi conversion as for the validation messages above.
                response.Message = (isZawgyi == true) ? Rabbit.Uni2Zg(response.Message) : response.Message;
                return response;
            }

            // Config 1 creates no account. user stays null, so the method skips the activity log
            // and token generation and returns 200 "success" with an empty UserResponse and no
            // token.
            if (request.ApplicationConfigId != 1)
            {
                // A failed image upload rolls the new account back, so the user can register again.
                using var transaction = await _context.Database.BeginTransactionAsync();
                // A null file skips only the image work; the user, the token and the phone-verify
                // row are still written.
                var file = request.File;
                byte[] passwordHash;
                byte[] passwordSalt;
                // One hash and salt pair is computed before branching and serves both the e-mail
                // and the phone branch.
                Seed.CreatePasswordHash(request.Password, out passwordHash, out passwordSalt);
                if (isEmail)
                {
                    string lastUniqueId = null;
                    if (request.ApplicationConfigId == 2)
                    {
                        // UniqueId is only assigned for config 2. It is the latest config-2 buyer's
                        // id, taken by highest Id, plus one and zero-padded to nine digits. For
                        // example, "000000041" becomes "000000042", and no previous value gives
                        // "000000001". int.Parse requires the stored value to be numeric. Two
                        // registrations running at the same time can read the same last value.
                        lastUniqueId = await _context.User.Where(x => x.ApplicationConfigId == 2 && x.UserTypeId == (int)EnumType.UserType.Buyer).OrderByDescending(x => x.Id).Select(s => s.UniqueId).FirstOrDefaultAsync();
                        lastUniqueId = (!string.IsNullOrEmpty(lastUniqueId)) ? (int.Parse(lastUniqueId) + 1).ToString().PadLeft(9, '0') : "1".PadLeft(9, '0');
                    }
                    // E-mail users are stored with LoginMethod "email", no phone number and
                    // UserTypeId Buyer, which matches the filters the duplicate lookups use on
                    // later registrations.
                    user = new User
                    {
                        Email = (request.Email != null) ? request.Email : request.EmailOrPhoneNo,
                        UserTypeId = (int)EnumType.UserType.Buyer,
                        Name = request.Name,
                        DateOfBirth = request.DateOfBirth,
                        OccupationId = request.OccupationId,
                        PasswordHash = passwordHash,
                        PasswordSalt = passwordSalt,
                        CreatedDate = DateTime.Now,
                        CreatedBy = loginedUserId,
                        IsActive = true,
                        LoginMethod = "email",
                        UniqueId = lastUniqueId,
                        ApplicationConfigId = request.ApplicationConfigId,
                        Language = request.Language,
                    };

                    _context.User.Add(user);
                    // Saved before the token and the phone-verify row because both use the
                    // database-assigned user.Id.
                    await _context.SaveChangesAsync();

                    // The UserToken set or mapped here hangs off the tracked user, so it is
                    // written by the next SaveChangesAsync together with the phone-verify row.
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

                    // On the e-mail path PhoneNo is null, because only Email was set on the user.
                    // IsVerified is whatever GetAutoVerifyStatus returns for this config.
                    UserPhoneVerify userPhoneVerify = new UserPhoneVerify()
                    {
                        UserId = user.Id,
                        IsVerified = _Services.GetAutoVerifyStatus(request.ApplicationConfigId),
                        PhoneNo = user.PhoneNo,
                        CreatedBy = user.Id,
                        CreatedDate = DateTime.Now
                    };
                    _context.UserPhoneVerify.Add(userPhoneVerify);
                    await _context.SaveChangesAsync();

                    // A non-null file of zero length skips the upload but still adds a UserImage
                    // row, and that row's three URLs are then null.
                    if (file != null)
                    {
                        ImgUrlResponse imgResponse = new ImgUrlResponse();
                        string imgUrl = "";
                        if (file != null && file.Length > 0)
                        {
                            // The client and the memory streams live only for this upload. S3
                            // objects uploaded before a later failure are not removed by the
                            // database rollback.
                            using (AmazonS3Client client = new Amazon.S3.AmazonS3Client(AuthConst.AWS_KEY, AuthConst.AWS_SECRET, Amazon.RegionEndpoint.APSoutheast1))
                            {
                                using (var memoryStream = new MemoryStream())
                                {
                                    // The upload is buffered in memory so that System.Drawing can
                                    // decode it. A file that is not an image makes FromStream
                                    // throw, and the new user is rolled back.
                                    await file.CopyToAsync(memoryStream);
                                    // Rewound after the copy so that FromStream decodes from the
                                    // first byte.
                                    memoryStream.Position = 0;
                                    MemoryStream memoryStream2 = new MemoryStream();
                                    MemoryStream memoryStreamForMini = new MemoryStream();
                                    MemoryStream memoryStreamForThumbnail = new MemoryStream();
                                    MemoryStream memoryStreamForImg = new MemoryStream();
                                    // Three renditions are produced with FixedSize at the sizes
                                    // 100, 220 and 1080, and each is encoded as JPEG into its own
                                    // stream.
                                    using (var img = System.Drawing.Image.FromStream(memoryStream))
                                    {
                                        var miniSize = _Services.FixedSize(img, 100, 100);
                                        var thumbnail = _Services.FixedSize(img, 220, 220);
                                        var fullSize = _Services.FixedSize(img, 1080, 1080);
                                        miniSize.Save(memoryStreamForMini, System.Drawing.Imaging.ImageFormat.Jpeg);
                                        thumbnail.Save(memoryStreamForThumbnail, System.Drawing.Imaging.ImageFormat.Jpeg);
                                        fullSize.Save(memoryStreamForImg, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    }
                                    // Every key is built from the same prefix and the user's Id,
                                    // with a suffix per rendition, so a user's images can be
                                    // located by Id alone.
                                    TransferUtilityUploadRequest uploadRequest = new TransferUtilityUploadRequest
                                    {
                                        InputStream = memoryStream2,
                                        Key = AuthConst.AWS_KEY_PATH + @"/" + AuthConst.AWS_USER_PROFILE + @"/" + user.Id + ".png",
                                        BucketName = "aws-mhsimages-bucket",
                                        CannedACL = S3CannedACL.PublicRead
                                    };
                                    TransferUtilityUploadRequest uploadRequestForMini = new TransferUtilityUploadRequest
                                    {
                                        InputStream = memoryStreamForMini,
                                        Key = AuthConst.AWS_KEY_PATH + @"/" + AuthConst.AWS_USER_PROFILE + @"/" + user.Id + "_mini.png",
                                        BucketName = "aws-mhsimages-bucket",
                                        CannedACL = S3CannedACL.PublicRead
                                    };
                                    TransferUtilityUploadRequest uploadRequestForThumbnail = new TransferUtilityUploadRequest
                                    {
                                        InputStream = memoryStreamForThumbnail,
                                        Key = AuthConst.AWS_KEY_PATH + @"/" + AuthConst.AWS_USER_PROFILE + @"/" + user.Id + "_thumbnail.png",
                                        BucketName = "aws-mhsimages-bucket",
                                        CannedACL = S3CannedACL.PublicRead
                                    };

                                    TransferUtilityUploadRequest uploadRequestForFullSize = new TransferUtilityUploadRequest
                                    {
                                        InputStream = memoryStreamForImg,
                                        Key = AuthConst.AWS_KEY_PATH + @"/" + AuthConst.AWS_USER_PROFILE + @"/" + user.Id + "_url.png",
                                        BucketName = "aws-mhsimages-bucket",
                                        CannedACL = S3CannedACL.PublicRead
                                    };
                                    // Uploads run one after another. Each public path is filled
                                    // only after its own upload returns, so an exception leaves
                                    // the later paths unset and rolls the user back.
                                    var fileTransferUtility = new TransferUtility(client);
                                    await fileTransferUtility.UploadAsync(uploadRequest);
                                    imgUrl = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/" + user.Id + ".png";
                                    await fileTransferUtility.UploadAsync(uploadRequestForMini);
                                    imgResponse.MiniPath = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/" + user.Id + "_mini.png";
                                    await fileTransferUtility.UploadAsync(uploadRequestForThumbnail);
                                    imgResponse.ThumbnailPath = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/" + user.Id + "_thumbnail.png";
                                    await fileTransferUtility.UploadAsync(uploadRequestForFullSize);
                                    imgResponse.ImgPath = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/" + user.Id + "_url.png";
                                }
                            }
                        }

                        // The stored URLs are the public paths built from AWS_STATIC_IMG_PATH, not
                        // the upload keys.
                        UserImage userImage = new UserImage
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
                    // Same UniqueId rule as in the e-mail branch: config 2 only, the previous
                    // config-2 buyer's value plus one, padded to nine digits.
                    string lastUniqueId = null;
                    if (request.ApplicationConfigId == 2)
                    {
                        lastUniqueId = await _context.User.Where(x => x.ApplicationConfigId == 2 && x.UserTypeId == (int)EnumType.UserType.Buyer).OrderByDescending(x => x.Id).Select(s => s.UniqueId).FirstOrDefaultAsync();
                        lastUniqueId = (!string.IsNullOrEmpty(lastUniqueId)) ? (int.Parse(lastUniqueId) + 1).ToString().PadLeft(9, '0') : "1".PadLeft(9, '0');
                    }
                    // Phone users keep the number in PhoneNo, take an Email only when the request
                    // carried a separate one, and get LoginMethod "phone".
                    user = new User
                    {
                        PhoneNo = request.EmailOrPhoneNo,
                        Email = (request.Email != null) ? request.Email : null,
                        UserTypeId = (int)EnumType.UserType.Buyer,
                        Name = request.Name,
                        DateOfBirth = request.DateOfBirth,
                        OccupationId = request.OccupationId,
                        PasswordHash = passwordHash,
                        PasswordSalt = passwordSalt,
                        UniqueId = lastUniqueId,
                        CreatedDate = DateTime.Now,
                        CreatedBy = loginedUserId,
                        IsActive = true,
                        LoginMethod = "phone",
                        ApplicationConfigId = request.ApplicationConfigId,
                        Language = request.Language
                    };
                    // Saved first for the same reason as in the e-mail branch, because the token
                    // and the phone-verify row use user.Id.
                    _context.User.Add(user);
                    await _context.SaveChangesAsync();

                    // The token follows the same order as in the e-mail branch: it is generated
                    // after the user exists and is persisted by the next save.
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

                    // Here PhoneNo carries the registered number, unlike the e-mail branch.
                    UserPhoneVerify userPhoneVerify = new UserPhoneVerify()
                    {
                        UserId = user.Id,
                        IsVerified = _Services.GetAutoVerifyStatus(request.ApplicationConfigId),
                        PhoneNo = user.PhoneNo,
                        CreatedBy = user.Id,
                        CreatedDate = DateTime.Now
                    };
                    _context.UserPhoneVerify.Add(userPhoneVerify);
                    await _context.SaveChangesAsync();

                    // Same image pipeline as the e-mail branch, with keys and URLs derived from
                    // the new user's Id.
                    if (file != null)
                    {
                        ImgUrlResponse imgResponse = new ImgUrlResponse();
                        string imgUrl = "";
                        if (file != null && file.Length > 0)
                        {
                            using (AmazonS3Client client = new Amazon.S3.AmazonS3Client(AuthConst.AWS_KEY, AuthConst.AWS_SECRET, Amazon.RegionEndpoint.APSoutheast1))
                            {
                                using (var memoryStream = new MemoryStream())
                                {
                                    await file.CopyToAsync(memoryStream);
                                    memoryStream.Position = 0;
                                    MemoryStream memoryStream2 = new MemoryStream();
                                    MemoryStream memoryStreamForMini = new MemoryStream();
                                    MemoryStream memoryStreamForThumbnail = new MemoryStream();
                                    MemoryStream memoryStreamForImg = new MemoryStream();
                                    using (var img = System.Drawing.Image.FromStream(memoryStream))
                                    {
                                        var miniSize = _Services.FixedSize(img, 100, 100);
                                        var thumbnail = _Services.FixedSize(img, 220, 220);
                                        var fullSize = _Services.FixedSize(img, 1080, 1080);
                                        miniSize.Save(memoryStreamForMini, System.Drawing.Imaging.ImageFormat.Jpeg);
                                        thumbnail.Save(memoryStreamForThumbnail, System.Drawing.Imaging.ImageFormat.Jpeg);
                                        fullSize.Save(memoryStreamForImg, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    }
                                    TransferUtilityUploadRequest uploadRequest = new TransferUtilityUploadRequest
                                    {
                                        InputStream = memoryStream2,
                                        Key = AuthConst.AWS_KEY_PATH + @"/" + AuthConst.AWS_USER_PROFILE + @"/" + user.Id + ".png",
                                        BucketName = "aws-mhsimages-bucket",
                                        CannedACL = S3CannedACL.PublicRead
                                    };
                                    TransferUtilityUploadRequest uploadRequestForMini = new TransferUtilityUploadRequest
                                    {
                                        InputStream = memoryStreamForMini,
                                        Key = AuthConst.AWS_KEY_PATH + @"/" + AuthConst.AWS_USER_PROFILE + @"/" + user.Id + "_mini.png",
                                        BucketName = "aws-mhsimages-bucket",
                                        CannedACL = S3CannedACL.PublicRead
                                    };
                                    TransferUtilityUploadRequest uploadRequestForThumbnail = new TransferUtilityUploadRequest
                                    {
                                        InputStream = memoryStreamForThumbnail,
                                        Key = AuthConst.AWS_KEY_PATH + @"/" + AuthConst.AWS_USER_PROFILE + @"/" + user.Id + "_thumbnail.png",
                                        BucketName = "aws-mhsimages-bucket",
                                        CannedACL = S3CannedACL.PublicRead
                                    };

                                    TransferUtilityUploadRequest uploadRequestForFullSize = new TransferUtilityUploadRequest
                                    {
                                        InputStream = memoryStreamForImg,
                                        Key = AuthConst.AWS_KEY_PATH + @"/" + AuthConst.AWS_USER_PROFILE + @"/" + user.Id + "_url.png",
                                        BucketName = "aws-mhsimages-bucket",
                                        CannedACL = S3CannedACL.PublicRead
                                    };
                                    // Uploads are sequential, and the paths in imgResponse are
                                    // filled in upload order.
                                    var fileTransferUtility = new TransferUtility(client);
                                    await fileTransferUtility.UploadAsync(uploadRequest);
                                    imgUrl = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/" + user.Id + ".png";
                                    await fileTransferUtility.UploadAsync(uploadRequestForMini);
                                    imgResponse.MiniPath = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/" + user.Id + "_mini.png";
                                    await fileTransferUtility.UploadAsync(uploadRequestForThumbnail);
                                    imgResponse.ThumbnailPath = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/" + user.Id + "_thumbnail.png";
                                    await fileTransferUtility.UploadAsync(uploadRequestForFullSize);
                                    imgResponse.ImgPath = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/" + user.Id + "_url.png";
                                }
                            }
                        }

                        UserImage userImage = new UserImage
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
                } //end new user with image upload
                // Committed only after every save and upload above has succeeded. Leaving the
                // block without this call disposes the transaction and undoes the inserts.
                await transaction.CommitAsync();

                // set default level to member when new member register
                ResponseStatus newMember = await _memberPointServices.SetConfigLevelToNewMember(user.Id, user.UserToken.AccessToken, request.ApplicationConfigId);

                // Built from the saved user. Fields that registration does not set, such as
                // Gender, CityId, TownshipId and Address, carry whatever the entity holds after
                // the saves.
                if (isEmail)
                {
                    userResponse.Id = user.Id;
                    userResponse.FacebookId = user.FacebookId;
                    userResponse.Email = user.Email;
                    userResponse.DateOfBirth = user.DateOfBirth;
                    userResponse.Name = user.Name;
                    userResponse.Gender = user.Gender;
                    userResponse.DateOfBirth = user.DateOfBirth;
                    userResponse.CityId = user.CityId;
                    userResponse.TownshipId = user.TownshipId;
                    userResponse.Address = user.Address;
                    userResponse.OccupationId = user.OccupationId;
                    // The e-mail path returns an empty string for PhoneNo rather than null.
                    userResponse.PhoneNo = "";
                }
                else
                {
                    // The phone path returns the stored Email, which is null unless the request
                    // carried one.
                    userResponse.Id = user.Id;
                    userResponse.FacebookId = user.FacebookId;
                    userResponse.PhoneNo = user.PhoneNo;
                    userResponse.Email = user.Email != null ? user.Email : null;
                    userResponse.DateOfBirth = user.DateOfBirth;
                    userResponse.Name = user.Name;
                    userResponse.Gender = user.Gender;
                    userResponse.DateOfBirth = user.DateOfBirth;
                    userResponse.CityId = user.CityId;
                    userResponse.TownshipId = user.TownshipId;
                    userResponse.Address = user.Address;
                    userResponse.OccupationId = user.OccupationId;
                }
            }

            // user is non-null here only after a successful creation, because duplicates returned
            // earlier and config 1 creates nothing. The caller's token, not the new user's, is
            // passed to the log call.
            if (quickcreateBuyer == true && user != null)
            {
                AddOnlineActivitylogRequest req = new AddOnlineActivitylogRequest()
                {
                    UserId = user.Id
                };
                await _otherAppServices.AddOnlineActivitylog(req, token);
            }

            // For config 1 this is the empty instance created at the start of the method.
            response.User = userResponse == null ? new UserResponse() : userResponse;
            response.StatusCode = 200;
            response.Message = "success";
            // Reached with a non-null user only on the creation path, where user.UserToken was
            // already set, so its fields can be written to directly.
            if (user != null)
            {
                // A second token is generated for the response and written back to user.UserToken.
                TokenResponse tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET, request.ApplicationConfigId);
                user.UserToken.AccessToken = tokenResponse.AccessToken;
                user.UserToken.RefreshToken = tokenResponse.RefreshToken;
                // This save runs after the transaction was committed, so a failure here leaves the
                // account in place with the earlier token.
                await _context.SaveChangesAsync();
                response.UserToken = tokenResponse;
            }

            // StatusCode is 200 whether or not an account was created. Callers can tell the two
            // cases apart by UserToken, which is set only when a user was created.
            return response;
        }
    }
}
