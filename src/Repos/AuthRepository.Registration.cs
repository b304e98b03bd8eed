/*
 * Registers a new buyer account from an email address or a phone number, with an optional profile
 * image. It first validates the input and checks for an existing active user, returning a 401
 * response with a message in the requested language if either check fails. For any application
 * config other than 1, it creates an inactive User with a hashed password, a padded sequential
 * UniqueId and a token. It also uploads resized copies of the image to S3, records a UserImage
 * row, stores a six-digit verification code and emails that code to email registrants. Any
 * exception is logged twice, once through LogMsg and once through _logService with the password
 * removed from the request JSON, and is then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Auth.API.Const;
using Auth.API.Context;
using Auth.API.Dtos;
using Auth.API.Dtos.AuthDto;
using Auth.API.Dtos.LoggerService;
using Auth.API.Helpers;
using Auth.API.Interfaces.Repos;
using Auth.API.Interfaces.Services;
using Auth.API.Models;
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Auth.API.Repos
{
    public partial class AuthRepository:IAuthRepository
    {
        /// <summary>
        /// Returns either an error response (StatusCode 401 and a localized Message) or a success
        /// response whose User holds the new account's profile fields and whose Message is empty.
        /// Database writes happen in stages (user, then image, then verification code), so a
        /// failure partway leaves the earlier rows saved before the exception is rethrown.
        /// </summary>
        public async Task<RegistrationResponse> Registration(RegistrationRequest request)
        {
            try
			{
                // The Zawgyi flag is read once from the current HTTP context and applied to every
                // message returned below, so all branches convert their text the same way.
                bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
                // An OccupationId of 0 means no occupation was chosen, so it is stored as null.
                if (request.OccupationId == 0)
                {
                    request.OccupationId = null;
                }
                RegistrationResponse response = new RegistrationResponse();
                UserResponse userResponse = new UserResponse();
                bool isEmail = false;
                // Any input made only of digits is treated as a phone number. An empty string also
                // counts as all digits, so it follows the phone path and is left to
                // CheckOperators. A null value throws here, and the catch block logs and rethrows
                // it.
                bool digitsOnly = request.EmailOrPhoneNo.All(char.IsDigit);
                User user;
                if (digitsOnly)
                {
                    // A phone number whose operator comes back as "Unknown" is rejected before any
                    // database lookup.
                    string operatorName = _Services.CheckOperators(request.EmailOrPhoneNo);
                    if (operatorName == "Unknown")
                    {
                        response.StatusCode = 401;
                        // Only the English, Myanmar and Chinese language codes set a message; any
                        // other Language value leaves Message unset before the Zawgyi conversion.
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
                        // When the request is flagged as Zawgyi, the Unicode message is converted
                        // with Rabbit.Uni2Zg; otherwise it is returned as is.
                        response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                        return response;
                    }
                    // A duplicate phone must match an active user in the same application config,
                    // and sellers are excluded, so a seller's phone number does not block a buyer
                    // registration. New accounts are saved with IsActive false, so an unverified
                    // earlier registration is not found here.
                    user = await _context.User.Where(x => x.PhoneNo == request.EmailOrPhoneNo && x.IsActive == true && x.ApplicationConfigId == request.ApplicationConfigId && x.UserTypeId != (int)EnumType.UserType.Seller).FirstOrDefaultAsync();
                }
                else
                {
                    // Input that contains non-digits must pass ValidateEmail; anything else is
                    // rejected with the localized "correct Email" message.
                    isEmail = _Services.ValidateEmail(request.EmailOrPhoneNo);
                    if (isEmail)
                    {
                        // A duplicate email counts only when the active user registered with
                        // LoginMethod "email" in the same application config, so an account with
                        // the same address under another login method does not match.
                        user = await _context.User.Where(x => x.Email == request.EmailOrPhoneNo && x.IsActive == true && (x.LoginMethod== "email" && x.ApplicationConfigId == request.ApplicationConfigId)).FirstOrDefaultAsync();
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
                        response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                        return response;

                    }
                }
                // An existing match ends the request with 401. The message depends on how the user
                // was found: by email, by a phone linked to a "facebook" login, or by a plain
                // phone number.
                if (user != null)
                {
                    response.StatusCode = 401;
                    if (isEmail)
                    {
                        if (request.Language == (int)MultilingualConst.ENGLISH)
                        {
                            response.Message = "Email already registered. Please Login.";
                        }
                        else if (request.Language == (int)MultilingualConst.MYANMAR)
                        {
                            response.Message = "ယခု အီးမေးလ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။";
                        }
                        else if (request.Language == (int)MultilingualConst.CHINESE)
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
                    // The same Zawgyi conversion as the earlier error returns is applied to the
                    // duplicate-user message.
                    response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                    return response;
                }

                    // Accounts are created only when ApplicationConfigId is not 1. With config 1,
                    // control skips straight to the final return, giving an empty UserResponse, an
                    // empty Message and no explicit StatusCode.
                    if (request.ApplicationConfigId != 1)
                    {
                        // The upload is held in a local so both the email and phone branches can
                        // reach it after the user has been saved.
                        var file = request.File;
                        // A hash and salt pair is computed once from the plain password, and only
                        // these bytes are stored on the user.
                        Seed.CreatePasswordHash(request.Password, out byte[] passwordHash, out byte[] passwordSalt);
                        if (isEmail)
                        {
                            // Only config 2 looks up the latest buyer UniqueId. For any other
                            // config the value stays null, and the id computed below is always
                            // "000000001".
                            string lastUniqueId = null;
                            if (request.ApplicationConfigId == 2)
                            {
                                // The latest buyer is chosen by the highest Id, not by the highest
                                // UniqueId, so the next number follows the most recently inserted
                                // buyer row.
                                lastUniqueId = await _context.User.Where(x => x.ApplicationConfigId == 2 && x.UserTypeId == (int)EnumType.UserType.Buyer)
                                .OrderByDescending(x => x.Id)
                                .Select(s => s.UniqueId)
                                .FirstOrDefaultAsync();
                            }
                            // The next id is the previous one parsed as an int, plus one, then
                            // left-padded with zeros to nine characters. For example, "000000041"
                            // becomes 42 and then "000000042". A non-numeric or overflowing stored
                            // value makes int.Parse throw, which reaches the catch block.
                            lastUniqueId = !string.IsNullOrEmpty(lastUniqueId) ? (int.Parse(lastUniqueId) + 1).ToString().PadLeft(9, '0') : "1".PadLeft(9, '0');
                            // The email account is built with CreatedBy fixed at 1, UserTypeId set
                            // to Buyer and LoginMethod set to "email", which is the value the
                            // duplicate lookup above checks for.
                            user = new User();
                            user.Email = request.EmailOrPhoneNo;
                            user.UserTypeId = (int)EnumType.UserType.Buyer;
                            user.Name = request.Name;
                            user.DateOfBirth = request.DateOfBirth;
                            user.OccupationId = request.OccupationId;
                            user.PasswordHash = passwordHash;
                            user.PasswordSalt = passwordSalt;
                            user.CreatedDate = DateTime.Now;
                            user.CreatedBy = 1;
                            // The account starts inactive, and the verification code created below
                            // is what the rest of the flow uses to confirm it.
                            user.IsActive = false;
                            user.LoginMethod = "email";
                            user.UniqueId = lastUniqueId;
                            user.ApplicationConfigId = request.ApplicationConfigId;
                            user.Language = request.Language;

                            // The token is generated before the user is saved, from the user
                            // object, the configured secret and the application config id.
                            TokenResponse tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET, request.ApplicationConfigId);
                            // If the User already carries a UserToken, only its two token strings
                            // are overwritten. Otherwise AutoMapper builds a new UserToken from
                            // the TokenResponse, so a single token row is attached either way.
                            if (user.UserToken != null)
                            {
                                user.UserToken.AccessToken = tokenResponse.AccessToken;
                                user.UserToken.RefreshToken = tokenResponse.RefreshToken;
                            }
                            else
                            {
                                user.UserToken = _mapper.Map<UserToken>(tokenResponse);
                            }
                            // The user and its token are saved before any image work, so the S3
                            // keys and the UserImage row below can read the user's Id after the
                            // save.
                            _context.User.Add(user);
                            await _context.SaveChangesAsync();
                            //ImgResponse
                            if (file != null)
                            {
                                // The paths in imgResponse stay null until each upload finishes. A
                                // zero-length file skips the upload block, and the UserImage row
                                // is then saved with null URLs.
                                ImgUrlResponse imgResponse = new ImgUrlResponse();
                                var imgUrl = "";
                                // The null check repeats the outer one; the length check is what
                                // actually excludes empty uploads.
                                if (file != null && file.Length > 0)
                                {
                                    // The S3 client is built from the configured key and secret
                                    // for the ap-southeast-1 region and is disposed once the
                                    // uploads complete.
                                    using (var client = new Amazon.S3.AmazonS3Client(AuthConst.AWS_KEY, AuthConst.AWS_SECRET, Amazon.RegionEndpoint.APSoutheast1))
                                    {
                                        using (var memoryStream = new System.IO.MemoryStream())
                                        {
                                            // The upload is copied into memory and rewound to
                                            // position 0, because Image.FromStream reads from the
                                            // stream's current position.
                                            await file.CopyToAsync(memoryStream);
                                            memoryStream.Position = 0;
                                            System.IO.MemoryStream memoryStream2 = new System.IO.MemoryStream();
                                            System.IO.MemoryStream memoryStreamForMini = new System.IO.MemoryStream();
                                            System.IO.MemoryStream memoryStreamForThumbnail = new System.IO.MemoryStream();
                                            System.IO.MemoryStream memoryStreamForImg = new System.IO.MemoryStream();

                                            // Three fixed sizes are produced from the one decoded
                                            // image: 100, 220 and 1080 pixels square. Each is
                                            // written as JPEG into its own stream, and the source
                                            // image is disposed at the end of the using block.
                                            using (System.Drawing.Image img = System.Drawing.Image.FromStream(memoryStream))
                                            {
                                                System.Drawing.Image miniSize = _Services.FixedSize(img, 100, 100);
                                                System.Drawing.Image thumbnail = _Services.FixedSize(img, 220, 220);
                                                System.Drawing.Image fullSize = _Services.FixedSize(img, 1080, 1080);
                                                miniSize.Save(memoryStreamForMini, System.Drawing.Imaging.ImageFormat.Jpeg);
                                                thumbnail.Save(memoryStreamForThumbnail, System.Drawing.Imaging.ImageFormat.Jpeg);
                                                fullSize.Save(memoryStreamForImg, System.Drawing.Imaging.ImageFormat.Jpeg);
                                            }

                                            // All four requests use the same bucket and the
                                            // public-read ACL. Their keys differ only by the
                                            // suffix after the user Id: none, "_mini",
                                            // "_thumbnail" and "_url".
                                            var uploadRequest = new Amazon.S3.Transfer.TransferUtilityUploadRequest
                                            {
                                                InputStream = memoryStream2,
                                                Key = AuthConst.AWS_KEY_PATH + "/" + AuthConst.AWS_USER_PROFILE + "/" + user.Id + ".png",
                                                BucketName = "aws-sample-images-bucket",
                                                CannedACL = Amazon.S3.S3CannedACL.PublicRead
                                            };
                                            var uploadRequestForMini = new Amazon.S3.Transfer.TransferUtilityUploadRequest
                                            {
                                                InputStream = memoryStreamForMini,
                                                Key = AuthConst.AWS_KEY_PATH + "/" + AuthConst.AWS_USER_PROFILE + "/" + user.Id + "_mini.png",
                                                BucketName = "aws-sample-images-bucket",
                                                CannedACL = Amazon.S3.S3CannedACL.PublicRead
                                            };
                                            var uploadRequestForThumbnail = new Amazon.S3.Transfer.TransferUtilityUploadRequest
                                            {
                                                InputStream = memoryStreamForThumbnail,
                                                Key = AuthConst.AWS_KEY_PATH + "/" + AuthConst.AWS_USER_PROFILE + "/" + user.Id + "_thumbnail.png",
                                                BucketName = "aws-sample-images-bucket",
                                                CannedACL = Amazon.S3.S3CannedACL.PublicRead
                                            };
                                            var uploadRequestForFullSize = new Amazon.S3.Transfer.TransferUtilityUploadRequest
                                            {
                                                InputStream = memoryStreamForImg,
                                                Key = AuthConst.AWS_KEY_PATH + "/" + AuthConst.AWS_USER_PROFILE + "/" + user.Id + "_url.png",
                                                BucketName = "aws-sample-images-bucket",
                                                CannedACL = Amazon.S3.S3CannedACL.PublicRead
                                            };
                                            // A single TransferUtility sends the uploads one after
                                            // another. Each await finishes before the next starts,
                                            // and a failed upload throws before the later paths
                                            // are recorded.
                                            var fileTransferUtility = new Amazon.S3.Transfer.TransferUtility(client);
                                            await fileTransferUtility.UploadAsync(uploadRequest);

                                            imgUrl = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/" + user.Id + ".png";

                                            // Each public path is built from AWS_STATIC_IMG_PATH
                                            // rather than AWS_KEY_PATH and is assigned only after
                                            // its upload succeeds.
                                            await fileTransferUtility.UploadAsync(uploadRequestForMini);
                                            imgResponse.MiniPath = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/" + user.Id + "_mini.png";
                                            await fileTransferUtility.UploadAsync(uploadRequestForThumbnail);
                                            imgResponse.ThumbnailPath = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/" + user.Id + "_thumbnail.png";
                                            await fileTransferUtility.UploadAsync(uploadRequestForFullSize);
                                            imgResponse.ImgPath = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/" + user.Id + "_url.png";



                                        }
                                    }
                                }


                                //Save UserImage
                                UserImage userImage = new UserImage
                                {
                                    Url = imgResponse.ImgPath,
                                    ThumbnailUrl = imgResponse.ThumbnailPath,
                                    MiniUrl = imgResponse.MiniPath,
                                    CreatedDate = DateTime.Now,
                                    CreatedBy = user.Id,
                                    UserId = user.Id
                                };
                                // The image row is saved in a separate SaveChangesAsync, so the
                                // user already exists even if this save fails.
                                _context.UserImage.Add(userImage);
                                await _context.SaveChangesAsync();

                            }
                        }
                        else
                        {
                            //find new last unique id
                            string lastUniqueId = null;
                            // The phone branch computes the UniqueId with the same rule as the
                            // email branch: config 2 continues from the latest buyer, and every
                            // other config starts at "000000001".
                            if (request.ApplicationConfigId == 2)
                            {
                                lastUniqueId = await _context.User.Where(x => x.ApplicationConfigId == 2 && x.UserTypeId == (int)EnumType.UserType.Buyer)
                            .OrderByDescending(x => x.Id)
                            .Select(s => s.UniqueId)
                            .FirstOrDefaultAsync();
                            }
                            lastUniqueId = !string.IsNullOrEmpty(lastUniqueId) ? (int.Parse(lastUniqueId) + 1).ToString().PadLeft(9, '0') : "1".PadLeft(9, '0');
                            user = new User();
                            // The phone account mirrors the email account, except that PhoneNo is
                            // set instead of Email and LoginMethod is "phone".
                            user.PhoneNo = request.EmailOrPhoneNo;
                            user.UserTypeId = (int)EnumType.UserType.Buyer;
                            user.Name = request.Name;
                            user.UniqueId = lastUniqueId;
                            user.DateOfBirth = request.DateOfBirth;
                            user.OccupationId = request.OccupationId;
                            user.PasswordHash = passwordHash;
                            user.PasswordSalt = passwordSalt;
                            user.CreatedDate = DateTime.Now;
                            user.CreatedBy = 1;
                            user.IsActive = false;
                            user.LoginMethod = "phone";
                            user.ApplicationConfigId = request.ApplicationConfigId;
                            user.Language = request.Language;
                            // The token is generated and attached in the same way as in the email
                            // branch, before the first save.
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
                            // This save gives the phone user its Id before the image keys are
                            // built.
                            await _context.SaveChangesAsync();

                            //ImgResponse
                            if (file != null)
                            {
                                // The image handling repeats the email branch: it resizes to three
                                // sizes, uploads four objects keyed by the user Id, and records
                                // the public paths.
                                ImgUrlResponse imgResponse = new ImgUrlResponse();
                                var imgUrl = "";
                            if (file != null && file.Length > 0)
                            {
                                // The client and the memory stream are disposed after the last
                                // upload in this block.
                                using (var client = new Amazon.S3.AmazonS3Client(AuthConst.AWS_KEY, AuthConst.AWS_SECRET, Amazon.RegionEndpoint.APSoutheast1))
                                {
                                    using (var memoryStream = new System.IO.MemoryStream())
                                    {
                                        await file.CopyToAsync(memoryStream);
                                        memoryStream.Position = 0;
                                        System.IO.MemoryStream memoryStream2 = new System.IO.MemoryStream();
                                        System.IO.MemoryStream memoryStreamForMini = new System.IO.MemoryStream();
                                        System.IO.MemoryStream memoryStreamForThumbnail = new System.IO.MemoryStream();
                                        System.IO.MemoryStream memoryStreamForImg = new System.IO.MemoryStream();

                                        // The resize and the JPEG encoding happen inside the using
                                        // block, so the decoded source image is released before
                                        // the uploads begin.
                                        using (System.Drawing.Image img = System.Drawing.Image.FromStream(memoryStream))
                                        {
                                            System.Drawing.Image miniSize = _Services.FixedSize(img, 100, 100);
                                            System.Drawing.Image thumbnail = _Services.FixedSize(img, 220, 220);
                                            System.Drawing.Image fullSize = _Services.FixedSize(img, 1080, 1080);
                                            miniSize.Save(memoryStreamForMini, System.Drawing.Imaging.ImageFormat.Jpeg);
                                            thumbnail.Save(memoryStreamForThumbnail, System.Drawing.Imaging.ImageFormat.Jpeg);
                                            fullSize.Save(memoryStreamForImg, System.Drawing.Imaging.ImageFormat.Jpeg);
                                        }

                                        var uploadRequest = new Amazon.S3.Transfer.TransferUtilityUploadRequest
                                        {
                                            InputStream = memoryStream2,
                                            Key = AuthConst.AWS_KEY_PATH + "/" + AuthConst.AWS_USER_PROFILE + "/" + user.Id + ".png",
                                            BucketName = "aws-sample-images-bucket",
                                            CannedACL = Amazon.S3.S3CannedACL.PublicRead
                                        };
                                        var uploadRequestForMini = new Amazon.S3.Transfer.TransferUtilityUploadRequest
                                        {
                                            InputStream = memoryStreamForMini,
                                            Key = AuthConst.AWS_KEY_PATH + "/" + AuthConst.AWS_USER_PROFILE + "/" + user.Id + "_mini.png",
                                            BucketName = "aws-sample-images-bucket",
                                            CannedACL = Amazon.S3.S3CannedACL.PublicRead
                                        };
                                        var uploadRequestForThumbnail = new Amazon.S3.Transfer.TransferUtilityUploadRequest
                                        {
                                            InputStream = memoryStreamForThumbnail,
                                            Key = AuthConst.AWS_KEY_PATH + "/" + AuthConst.AWS_USER_PROFILE + "/" + user.Id + "_thumbnail.png",
                                            BucketName = "aws-sample-images-bucket",
                                            CannedACL = Amazon.S3.S3CannedACL.PublicRead
                                        };
                                        var uploadRequestForFullSize = new Amazon.S3.Transfer.TransferUtilityUploadRequest
                                        {
                                            InputStream = memoryStreamForImg,
                                            Key = AuthConst.AWS_KEY_PATH + "/" + AuthConst.AWS_USER_PROFILE + "/" + user.Id + "_url.png",
                                            BucketName = "aws-sample-images-bucket",
                                            CannedACL = Amazon.S3.S3CannedACL.PublicRead
                                        };
                                        var fileTransferUtility =
                                              new Amazon.S3.Transfer.TransferUtility(client);
                                        await fileTransferUtility.UploadAsync(uploadRequest);

                                        imgUrl = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/" + user.Id + ".png";

                                            // The public paths are assigned in upload order: mini,
                                            // then thumbnail, then full size.
                                            await fileTransferUtility.UploadAsync(uploadRequestForMini);
                                            imgResponse.MiniPath = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/" + user.Id + "_mini.png";
                                            await fileTransferUtility.UploadAsync(uploadRequestForThumbnail);
                                            imgResponse.ThumbnailPath = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/" + user.Id + "_thumbnail.png";
                                            await fileTransferUtility.UploadAsync(uploadRequestForFullSize);
                                            imgResponse.ImgPath = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/" + user.Id + "_url.png";



                                        }
                                    }
                                }


                                //Save UserImage
                                UserImage userImage = new UserImage
                                {
                                    Url = imgResponse.ImgPath,
                                    ThumbnailUrl = imgResponse.ThumbnailPath,
                                    MiniUrl = imgResponse.MiniPath,
                                    CreatedDate = DateTime.Now,
                                    CreatedBy = user.Id,
                                    UserId = user.Id
                                };
                                // The phone user's image row is saved on its own, after the user
                                // row already exists.
                                _context.UserImage.Add(userImage);
                                await _context.SaveChangesAsync();

                            }

                        }

                        // A new six-digit code is generated for every registration and stored
                        // against the new user, with the user also recorded as its creator.
                        string code = _Services.GetRandonNumberFor6Digit();
                        UserVerificationCode userVerificationCode = new UserVerificationCode
                        {
                            UserId = user.Id,
                            Code = code,
                            CreatedDate = DateTime.Now,
                            CreatedBy = user.Id
                        };
                        // SentCodeCount starts at 1 when it is null and otherwise goes up by one.
                        // Because this user was just created, the result here is 1 unless the
                        // entity sets a default.
                        user.SentCodeCount = user.SentCodeCount != null ? user.SentCodeCount + 1 : 1;
                        _context.UserVerificationCode.Add(userVerificationCode);
                        // One save writes both the new code row and the updated SentCodeCount,
                        // since the user is already tracked by the context.
                        await _context.SaveChangesAsync();

                        if (isEmail)
                        {
                            // SingleOrDefaultAsync expects at most one template with the action
                            // name "RegistrationPassword", and throws if more than one exists.
                            EmailTemplate emailTemplate = await _context.EmailTemplate
        .Where(a => a.ActionName == "RegistrationPassword")
        .SingleOrDefaultAsync();
                            // The placeholders are filled in order: the access code, the user's
                            // name, and then each "{enter}" replaced by a CRLF line break.
                            emailTemplate.Body = emailTemplate.Body.Replace("{accessCode}", code);
                            emailTemplate.Body = emailTemplate.Body.Replace("{username}", user.Name);
                            emailTemplate.Body = emailTemplate.Body.Replace("{enter}", "\r\n");
                            // The filled body and subject are sent to the new user's email address
                            // together with the code.
                            await _Services.SendEmailForReset(code, user.Email, emailTemplate.Subject, emailTemplate.Body);
                        }
                        else
                        {
                            // Phone registrations look up the message template with the same
                            // action name, using a synchronous query.
                            MessageTemplate smsTemplate = _context.MessageTemplate
                    .Where(a => a.ActionName == "RegistrationPassword")
                    .SingleOrDefault();
                        }
                        
                        // Both branches copy the same profile fields from the saved user. The
                        // field for the unused contact method is set to an empty string rather
                        // than null.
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
                            // An email registrant has no phone number here, so PhoneNo is returned
                            // as an empty string.
                            userResponse.PhoneNo = "";
                            
                        }
                        else
                        {
                            userResponse.Id = user.Id;
                            userResponse.FacebookId = user.FacebookId;
                            userResponse.PhoneNo = user.PhoneNo;
                            userResponse.DateOfBirth = user.DateOfBirth;
                            userResponse.Name = user.Name;
                            userResponse.Gender = user.Gender;
                            userResponse.DateOfBirth = user.DateOfBirth;
                            userResponse.CityId = user.CityId;
                            userResponse.TownshipId = user.TownshipId;
                            userResponse.Address = user.Address;
                            userResponse.OccupationId = user.OccupationId;
                            // A phone registrant has no email here, so Email is returned as an
                            // empty string.
                            userResponse.Email = "";
                        }
                    }
                // userResponse is created at the start of the method, so this keeps it. With
                // ApplicationConfigId 1, it is the empty instance.
                response.User = userResponse == null ? new UserResponse() : userResponse;
                // Success is signalled by an empty Message; no StatusCode is set on this path.
                response.Message = "";
                return response;
            }
			catch (Exception e)
            {
                // The exception is first written through LogMsg under the name "Registration",
                // then recorded in more detail through the log service.
                LogMsg.Error("Registration", e);
                // The request is converted to a JObject so that fields can be removed before it is
                // logged. A null request leaves logObject null.
                var logObject = request != null ? JObject.FromObject(request) : null;
                // The "Password" property is removed so the plain password is not written to the
                // log.
                logObject?.Remove("Password");
                // Without a JObject (a null request), the request is serialized directly, which
                // produces "null".
                var jsonReq = logObject != null ? logObject.ToString(Formatting.None) : JsonConvert.SerializeObject(request);
                // The log entry marks the call as failed with status code 500. Its description
                // includes a timestamp in day/month/year order on a 12-hour clock.
                var logReq = new InfoRequest
                {
                    Description = "Error occurred processing in registration at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                    RequestJson = jsonReq,
                    PlatForm = "1",
                    MethodName = "Registration",
                    Status = "fail",
                    ActionName = "Registration",
                    StatusCode = ((int)HttpStatusCode.InternalServerError).ToString(),
                    IsNeedPushNotiSent = false,
                    AdditionalReqJson = "",
                };
                // The structured entry and the exception are sent to the log service before the
                // exception leaves the method.
                _logService.Error(logReq, e);
                // The exception is rethrown after logging, so callers still see the failure.
                throw e;
            }
        }
    }
}
