/*
 * Handles account upkeep for users, where every User query also filters on ApplicationConfigId so
 * an id from another config is not found. It confirms a changed email or phone number with a
 * one-time code and issues fresh tokens, builds profile detail and info views, and updates a
 * user's name and profile image, with the image resized into three sizes and uploaded to Amazon
 * S3. It also counts and lists buyer accounts. All methods share the injected _context: changes
 * are staged on tracked entities and written with SaveChangesAsync. The two update methods turn
 * save exceptions into a 500 status carrying the exception message, and SaveAll persists changes
 * staged on entities returned by GetUserFromUserId.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Auth.API.Dtos.AuthDto;
using Auth.API.Interfaces.Repos;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Auth.API.Context;
using Auth.API.Const;
using Auth.API.Models;
using Amazon.S3;
using Amazon.S3.Transfer;
using Amazon;
using System.IO;
using System.Drawing.Imaging;
using Auth.API.Dtos.DeliveryDtos;
using Auth.API.Dtos;
using System.Net.Sockets;
using Microsoft.AspNetCore.Http;
using Auth.API.Interfaces.Services;
using Auth.API.Helpers;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;


namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// Succeeds only if the user's newest verification code equals request.Code and the user's
        /// newest UserPhoneVerify row is still unverified and holds exactly request.EmailOrPhoneNo.
        /// That row check also runs for email values, so the pending row must carry the email
        /// string as well. After both checks, new tokens are issued and either Email or PhoneNo is
        /// replaced, depending on whether the value is all digits.
        /// </summary>
        public async Task<VerifyCodeResponse> ChangePhoneNumberVerify(ChangePhoneNumberVerifyRequest request, int userId)
        {
            var isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            var response = new VerifyCodeResponse();
            var userResponse = new UserResponse();
            // UserToken is included so an existing token row is overwritten in place below,
            // instead of a second row being attached.
            var user = await _context.User
                .Include(t => t.UserToken)
                .FirstOrDefaultAsync(x => x.Id == userId && x.ApplicationConfigId == request.ApplicationConfigId);

            // Ordering by Id descending means only the most recently issued code counts; any
            // earlier code sent to the user is rejected.
            var userVerificationCode = await _context.UserVerificationCode
               .Where(a => a.UserId == userId)
               .OrderByDescending(x => x.Id).FirstOrDefaultAsync();
            // The code holds only for the number changephonenumber sent it to, while that number waits unverified.
            var pendingPhone = await _context.UserPhoneVerify.Where(x => x.UserId == userId).OrderByDescending(x => x.Id).FirstOrDefaultAsync();

            // Every failed condition returns the same 401 message, so the caller cannot tell a
            // wrong code from a missing or already verified pending number.
            if (userVerificationCode == null || userVerificationCode.Code != request.Code || pendingPhone == null || pendingPhone.IsVerified || pendingPhone.PhoneNo != request.EmailOrPhoneNo)
            {
                response.StatusCode = 401;
                response.Message = "ထည့်သွင်းသည့် OTP မှာ မှားယွင်းနေပါသည်။";
                // Messages are written in Unicode and converted with Uni2Zg only when IsZawgyi,
                // read from the HTTP context, reports a Zawgyi client. Every localized message in
                // this method follows the same pattern.
                response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                return response;
            }

            var now = DateTime.Now;
            var createdDate = userVerificationCode.CreatedDate;
            // Age is measured with the local clock against the code's CreatedDate, so the check
            // holds only if CreatedDate is also written in local time. For a code created at
            // 10:00, a request at 10:05:30 gives 5.5 minutes and is rejected, while exactly 5.0
            // minutes is still accepted.
            var diff = now.Subtract(createdDate);

            if (diff.TotalMinutes > 5)
            {
                response.StatusCode = 401;
                response.Message = "OTP code သက်တမ်းကုန်သွားပါပြီ။ နောက်တစ်ကြိမ် ကြိုးစားပါ။";
                response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                return response;
            }

            // Tokens are generated before the contact change and attached to the tracked user, so
            // they are stored by the same SaveChangesAsync that stores the new email or phone
            // number.
            var tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET, request.ApplicationConfigId);
            if (user.UserToken != null)
            {
                user.UserToken.AccessToken = tokenResponse.AccessToken;
                user.UserToken.RefreshToken = tokenResponse.RefreshToken;

            }
            else
            {
                user.UserToken = _mapper.Map<UserToken>(tokenResponse);
            }

            // Any non-digit character sends the value down the email path. For example,
            // 09123456789 is treated as a phone number, but +959123456789 goes to the email branch
            // because of the plus sign.
            var digitsOnly = request.EmailOrPhoneNo.All(char.IsDigit);

            if (!digitsOnly)
            {
                userResponse.Id = user.Id;
                userResponse.FacebookId = user.FacebookId;
                userResponse.Email = request.EmailOrPhoneNo;
                userResponse.Name = user.Name;
                userResponse.Gender = user.Gender;
                userResponse.DateOfBirth = user.DateOfBirth;
                userResponse.CityId = user.CityId;
                userResponse.TownshipId = user.TownshipId;
                userResponse.Address = user.Address;
                // The response reports the new email but keeps the existing phone number, with
                // null mapped to an empty string so clients always receive a string.
                userResponse.PhoneNo = user.PhoneNo == null ? "" : user.PhoneNo;
                
                try
                {
                    // LoginMethod is switched so that later logins treat the new email as the
                    // account's identifier.
                    user.LoginMethod = "email";
                    user.Email = request.EmailOrPhoneNo;
                    await _context.SaveChangesAsync();
                    response.Message = "အီးမေးလ်အသစ် အောင်မြင်စွာ ပြောင်းပြီးပါပြီ။";
                    response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                    response.StatusCode = 200;
                    response.Token = tokenResponse;
                    response.User = userResponse;
                    return response;
                }
                catch (Exception ex)
                {
                    response.StatusCode = 500;
                    response.Message = ex.Message;
                    return response;
                }
            }
            else
            {
                userResponse.Id = user.Id;
                userResponse.FacebookId = user.FacebookId;
                userResponse.PhoneNo = request.EmailOrPhoneNo;
                userResponse.Name = user.Name;
                userResponse.Gender = user.Gender;
                userResponse.DateOfBirth = user.DateOfBirth;
                userResponse.CityId = user.CityId;
                userResponse.TownshipId = user.TownshipId;
                userResponse.Address = user.Address;
                // Mirror of the email branch: the new phone number is reported, and the stored
                // email is kept with null mapped to an empty string.
                userResponse.Email = user.Email == null ? "" : user.Email;

                try
                {
                    user.LoginMethod = "phone";
                    user.PhoneNo = request.EmailOrPhoneNo;
                    await _context.SaveChangesAsync();
                    response.Message = "ဖုန်းနံပါတ်အသစ် အောင်မြင်စွာ ပြောင်းပြီးပါပြီ။";
                    response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                    response.StatusCode = 200;
                    response.Token = tokenResponse;
                    response.User = userResponse;

                    // A verified row is appended for the new number, which is what makes
                    // GetUserDetails report IsPhoneNoVerified for it. The row goes through a
                    // second SaveChangesAsync, so if this save throws, the caller gets 500 even
                    // though the new number and tokens are already stored.
                    UserPhoneVerify userPhoneVerify = new UserPhoneVerify();
                    userPhoneVerify.UserId = userId;
                    userPhoneVerify.PhoneNo = user.PhoneNo;
                    userPhoneVerify.IsVerified = true;
                    userPhoneVerify.CreatedBy = userId;
                    userPhoneVerify.CreatedDate = DateTime.Now;
                    _context.UserPhoneVerify.Add(userPhoneVerify);
                    await _context.SaveChangesAsync();

                    return response;
                }
                catch (Exception ex)
                {
                    response.StatusCode = 500;
                    response.Message = ex.Message;
                    return response;
                }
            }
        }
        /// <summary>
        /// Flattens one user into a details response: profile fields, the first UserImage row,
        /// UserType name and description, city and township names from the delivery service, the
        /// custom role name, and the phone verification flag. Nullable strings are normalized to
        /// empty strings. A missing user yields 401 with "No Result Found!".
        /// </summary>
        public async Task<GetUserDetailsResponse> GetUserDetails(GetUserDetailsRequest request, string token)
        {
            var response = new GetUserDetailsResponse();
            // UserType is included because its Name and Description are read later; the lookup
            // also requires the request's ApplicationConfigId.
            var res = _context.User
                .Include(user => user.UserType)
                .FirstOrDefault(c => c.Id == request.Id && c.ApplicationConfigId == request.ApplicationConfigId);
            if (res != null)
            {
                response.PhoneNo = res.PhoneNo == null ? "" : res.PhoneNo;
                response.Email = res.Email == null ? "" : res.Email;
                response.Id = res.Id;
                response.Name = res.Name;
                response.Gender = res.Gender;
                response.DateOfBirth = res.DateOfBirth;
                response.FacebookId = res.FacebookId;
                response.LoginMethod = res.LoginMethod;
                response.Address = res.Address;
                response.CityId = res.CityId;
                response.TownId = res.TownshipId;
                response.AppleId = string.IsNullOrEmpty(res.AppleId) ? "" : res.AppleId;
                response.LabelName = res.LabelName;
                response.LandMark = res.LandMark;
                // Only the first image row for the user is used. When the user has none, all three
                // URLs are returned as empty strings rather than null.
                var resUserImage = await _context.UserImage.Where(x => x.UserId == res.Id)
                    .FirstOrDefaultAsync();

                if (resUserImage != null)
                {
                    response.Url = resUserImage.Url;
                    response.ThumbnailUrl = resUserImage.ThumbnailUrl;
                    response.MiniUrl = resUserImage.MiniUrl;

                }
                else
                {
                    response.Url = "";
                    response.ThumbnailUrl = "";
                    response.MiniUrl = "";
                }

                response.UserTypeName = res.UserType.Name;
                response.Description = res.UserType.Description;

                // Names are fetched remotely with the caller's token, and any exception is
                // swallowed so the details still return. If the city lookup succeeds and the
                // township lookup throws, the city name is kept and the township name stays unset.
                try
                {
                    response.CityName = await _deliServices.GetCityName(token, res.CityId);
                    response.TownName = await _deliServices.GetTownshipName(token, res.TownshipId);
                }
                catch (Exception)
                {

                }


                // A null CustomizeRoleId becomes 0 for the lookup; when no role row matches,
                // RoleName is returned as an empty string.
                var cRoleId = res.CustomizeRoleId ?? 0;
                var roleName = _context.CustomizeRole.Where(x => x.Id == cRoleId).Select(x => x.Name).FirstOrDefault();
                response.RoleName = roleName == null ? "" : roleName;
                response.StatusCode = 200;

                // Because the match is on the current PhoneNo, verified rows for a previous number
                // do not count after the number changes.
                var isVerified = _context.UserPhoneVerify.Any(x => x.UserId == res.Id && x.PhoneNo == res.PhoneNo && x.IsVerified == true); //UserPhoneVerify.IsVerified -> is verified for a particular phone number.     
                response.IsPhoneNoVerified = isVerified;

                return response;
            }
            response.StatusCode = 401;
            response.Message = "No Result Found!";
            return response;
        }
        /// <summary>
        /// Updates the name, the profile image, or both, depending on which inputs are present.
        /// Image files are resized and uploaded to S3 before any database change. Success messages
        /// differ for sellers and other user types, and the response starts as 200 "Success" and is
        /// overwritten on each path.
        /// </summary>
        public async Task<ResponseStatus> ChangeNameAndLogo(ChangeNameAndLogoRequest request, int userId)
        {
            var response = new ResponseStatus()
            {
                StatusCode = 200,
                Message = "Success"
            };

            var user = await _context.User.Where(x => x.Id == userId && x.ApplicationConfigId == request.ApplicationConfigId).FirstOrDefaultAsync();
            if (user == null)
            {
                // A user missing under this ApplicationConfigId returns 401 before any upload
                // happens.
                response.StatusCode = 401;
                response.Message = "Invalid email or phone no.";
                return response;
            }
            // The existing image row is loaded up front so a new upload updates it instead of
            // adding a second row for the user.
            var userImage = await _context.UserImage.Where(x => x.UserId == user.Id).FirstOrDefaultAsync();

            var file = request.LogoFile;
            var imgUrl = "";
            var imgResponse = new ImgUrlResponse();
            DateTime currentDateTime = DateTime.Now;


            if (file != null)
            {
                if (file != null && file.Length > 0)
                {
                    //uplaod file into aws server;

                    using (var client = new AmazonS3Client(AuthConst.AWS_KEY, AuthConst.AWS_SECRET, RegionEndpoint.APSoutheast1))
                    {
                        using (var newMemoryStream = new MemoryStream())
                        {
                            // The upload is buffered in memory and rewound so Image.FromStream
                            // reads it from the start.
                            await file.CopyToAsync(newMemoryStream);
                            newMemoryStream.Position = 0;

                            MemoryStream memoryStream = new MemoryStream();
                            MemoryStream memoryStreamForMini = new MemoryStream();
                            MemoryStream memoryStreamForThumbnail = new MemoryStream();
                            MemoryStream memoryStreamForImg = new MemoryStream();

                            using (var img = System.Drawing.Image.FromStream(newMemoryStream))
                            {
                                // Three fixed sizes are produced with _Services.FixedSize: 100,
                                // 220 and 1080. Each is encoded as JPEG into its own stream for
                                // upload.
                                var miniSize = _Services.FixedSize(img, 100, 100);
                                var thumbnail = _Services.FixedSize(img, 220, 220);
                                var fullSize = _Services.FixedSize(img, 1080, 1080); //profile 1080 , thumb 220 and mini 100

                                miniSize.Save(memoryStreamForMini, ImageFormat.Jpeg);
                                thumbnail.Save(memoryStreamForThumbnail, ImageFormat.Jpeg);
                                fullSize.Save(memoryStreamForImg, ImageFormat.Jpeg);
                            }



                            // Keys are built from the user id plus a suffix; for user 42 the mini
                            // image goes to the 42_mini.png key. Keys are therefore the same for
                            // every upload by that user, so a new logo replaces the previous
                            // objects under the same URLs. PublicRead lets the stored URLs be
                            // fetched directly.
                            TransferUtilityUploadRequest uploadRequest = new TransferUtilityUploadRequest()
                            {
                                InputStream = memoryStream,
                                Key = AuthConst.AWS_KEY_PATH + "/" + AuthConst.AWS_USER_PROFILE + "/" + user.Id.ToString() + ".png",
                                BucketName = "aws-mhsimages-bucket",
                                CannedACL = S3CannedACL.PublicRead
                            };

                            TransferUtilityUploadRequest uploadRequestForMini = new TransferUtilityUploadRequest()
                            {
                                InputStream = memoryStreamForMini,
                                Key = AuthConst.AWS_KEY_PATH + "/" + AuthConst.AWS_USER_PROFILE + "/" + user.Id.ToString() + "_mini.png",
                                BucketName = "aws-mhsimages-bucket",
                                CannedACL = S3CannedACL.PublicRead
                            };

                            TransferUtilityUploadRequest uploadRequestForThumbnail = new TransferUtilityUploadRequest()
                            {
                                InputStream = memoryStreamForThumbnail,
                                Key = AuthConst.AWS_KEY_PATH + "/" + AuthConst.AWS_USER_PROFILE + "/" + user.Id.ToString() + "_thumbnail.png",
                                BucketName = "aws-mhsimages-bucket",
                                CannedACL = S3CannedACL.PublicRead
                            };

                            TransferUtilityUploadRequest uploadRequestForFullSize = new TransferUtilityUploadRequest()
                            {
                                InputStream = memoryStreamForImg,
                                Key = AuthConst.AWS_KEY_PATH + "/" + AuthConst.AWS_USER_PROFILE + "/" + user.Id.ToString() + "_url.png",
                                BucketName = "aws-mhsimages-bucket",
                                CannedACL = S3CannedACL.PublicRead
                            };

                            // Uploads run one after another, and each public URL is recorded only
                            // after its upload completes. These uploads sit outside any try block,
                            // so an S3 exception escapes the method before the database is
                            // touched.
                            TransferUtility fileTransferUtility = new TransferUtility(client);

                            await fileTransferUtility.UploadAsync(uploadRequest);
                            imgUrl = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/" + user.Id.ToString() + ".png";

                            await fileTransferUtility.UploadAsync(uploadRequestForMini);
                            imgResponse.MiniPath = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/" + user.Id.ToString() + "_mini.png";

                            await fileTransferUtility.UploadAsync(uploadRequestForThumbnail);
                            imgResponse.ThumbnailPath = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/" + user.Id.ToString() + "_thumbnail.png";

                            await fileTransferUtility.UploadAsync(uploadRequestForFullSize);
                            imgResponse.ImgPath = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/" + user.Id.ToString() + "_url.png";
                        }
                    }


                }
            }
            // There are four outcomes. A name and a non-empty file update both. A non-empty file
            // alone updates the image. A name with no file updates the name. Everything else,
            // including a name sent with a zero-length file, falls to the 500 prompt asking for a
            // name or logo.
            if (!string.IsNullOrEmpty(request.Name) && file != null && file.Length > 0)
            {
                if (userImage != null)
                {
                    // The three URLs come from imgResponse, filled in by the upload block above.
                    userImage.Url = imgResponse.ImgPath;
                    userImage.ThumbnailUrl = imgResponse.ThumbnailPath;
                    userImage.MiniUrl = imgResponse.MiniPath;
                    userImage.UpdatedDate = currentDateTime;
                    userImage.UpdatedBy = user.Id;
                }
                else
                {
                    userImage = new UserImage
                    {
                        Url = imgResponse.ImgPath,
                        ThumbnailUrl = imgResponse.ThumbnailPath,
                        MiniUrl = imgResponse.MiniPath,
                        CreatedDate = currentDateTime,
                        CreatedBy = user.Id,
                        UserId = user.Id
                    };

                    _context.UserImage.Add(userImage);
                }

                // The name change and the image row are saved together in one SaveChangesAsync
                // below, so both are stored or neither is.
                user.Name = request.Name;
                user.UpdatedDate = currentDateTime;
                user.UpdatedBy = user.Id;
                try
                {
                    await _context.SaveChangesAsync();
                    response.StatusCode = 200;
                    // Sellers get shop-name and logo wording; all other user types get name and
                    // profile wording.
                    if (user.UserTypeId == (int)EnumType.UserType.Seller)
                    {
                        response.Message = "ဆိုင်အမည်နှင့် Logo အောင်မြင်စွာ ပြောင်းပြီးပါပြီ။";
                    }
                    else
                    {
                        response.Message = "အမည်နှင့် Profile အောင်မြင်စွာ ပြောင်းပြီးပါပြီ။";
                    }
                    return response;
                }
                catch (Exception ex)
                {
                    response.StatusCode = 500;
                    response.Message = ex.Message;
                    return response;
                }
            }
            else if (string.IsNullOrEmpty(request.Name) && file != null && file.Length > 0)
            {
                // Same image upsert as the first branch; the user row is left unchanged here.
                if (userImage != null)
                {
                    userImage.Url = imgResponse.ImgPath;
                    userImage.ThumbnailUrl = imgResponse.ThumbnailPath;
                    userImage.MiniUrl = imgResponse.MiniPath;
                    userImage.UpdatedDate = currentDateTime;
                    userImage.UpdatedBy = user.Id;
                }
                else
                {
                    userImage = new UserImage
                    {
                        Url = imgResponse.ImgPath,
                        ThumbnailUrl = imgResponse.ThumbnailPath,
                        MiniUrl = imgResponse.MiniPath,
                        CreatedDate = currentDateTime,
                        CreatedBy = user.Id,
                        UserId = user.Id
                    };

                    _context.UserImage.Add(userImage);
                }
                try
                {
                    await _context.SaveChangesAsync();
                    response.StatusCode = 200;
                    if (user.UserTypeId == (int)EnumType.UserType.Seller)
                    {
                        response.Message = "ဆိုင် Logo အောင်မြင်စွာ ပြောင်းပြီးပါပြီ။";
                    }
                    else
                    {
                        response.Message = "Profile အောင်မြင်စွာ ပြောင်းပြီးပါပြီ။";
                    }
                    return response;
                }
                catch (Exception ex)
                {
                    response.StatusCode = 500;
                    response.Message = ex.Message;
                    return response;
                }
            }
            else if (!string.IsNullOrEmpty(request.Name) && file == null)
            {
                // Name-only update; the stored image URLs are left untouched.
                user.Name = request.Name;
                user.UpdatedDate = currentDateTime;
                user.UpdatedBy = user.Id;
                try
                {
                    await _context.SaveChangesAsync();
                    response.StatusCode = 200;
                    if (user.UserTypeId == (int)EnumType.UserType.Seller)
                    {
                        response.Message = "ဆိုင်အမည် အောင်မြင်စွာ ပြောင်းပြီးပါပြီ။";
                    }
                    else
                    {
                        response.Message = "အမည် အောင်မြင်စွာ ပြောင်းပြီးပါပြီ။";
                    }
                    return response;
                }
                catch (Exception ex)
                {
                    response.StatusCode = 500;
                    response.Message = ex.Message;
                    return response;
                }
            }
            else
            {
                // This path returns 500 with a prompt to supply a name or logo, and nothing is
                // saved.
                response.StatusCode = 500;
                if (user.UserTypeId == (int)EnumType.UserType.Seller)
                {
                    response.Message = "ဆိုင်အမည် သို့မဟုတ် Logo ရိုက်ထည့်ပါ";
                }
                else
                {
                    response.Message = "အမည် သို့မဟုတ် Profile ရိုက်ထည့်ပါ";
                }
                return response;
            }
        }

        /// <summary>
        /// Projects the user into a summary with the UserType name as Type and returns null if no
        /// user matches. LoginType is then derived from which identifiers are set.
        /// </summary>
        public async Task<GetUserInfoResponse> GetUserInfo(int userId, int applicationConfigId, string token)
        {
            var user = await _context.User.Where(x => x.Id == userId && x.ApplicationConfigId == applicationConfigId)
                .Select(u => new GetUserInfoResponse()
                {
                    Id = u.Id,
                    CreatedDate = u.CreatedDate,
                    Name = u.Name,
                    Email = u.Email,
                    FacebookId = u.FacebookId,
                    GoogleId = u.GoogleId,
                    AppleId = u.AppleId,
                    RegistrationNo = u.UniqueId,
                    Type = u.UserType.Name
                }).FirstOrDefaultAsync();
            if (user != null)
            {
                // Later checks overwrite earlier ones, so the precedence is Apple, then Google,
                // then Facebook, then Email. For example, a user with both an email and a GoogleId
                // gets "Google". A user with none of these keeps LoginType unset.
                if (user.Email != "" && user.Email != null)
                {
                    user.LoginType = "Email";
                }
                if (user.FacebookId != "" && user.FacebookId != null)
                {
                    user.LoginType = "Facebook";
                }
                if (user.GoogleId != "" && user.GoogleId != null)
                {
                    user.LoginType = "Google";
                }
                if (user.AppleId != "" && user.AppleId != null)
                {
                    user.LoginType = "Apple";
                }
            }

            return user;
        }
        public async Task<GetCustomerCountResponse> GetCustomerCount(int applicationConfigId, string token, bool isTester)
        {
            // Counts buyers in the config. When isTester is false, users whose lower-cased Name
            // starts with the test prefix are excluded from the count.
            var usercount = _context.User.Where(x => x.ApplicationConfigId == applicationConfigId && x.UserTypeId == (int)EnumType.UserType.Buyer && (isTester ? true : !x.Name.ToLower().StartsWith("norberatest"))).Count();
            var response = new GetCustomerCountResponse();
            response.UserCount = usercount;
            return response;
        }

        public async Task<List<GetUserInfoResponse>> GetUserListByAppConfigId(int applicationConfigId, string token)
        {
            // Only active buyers are listed, each with just Id, RegistrationNo and Name projected.
            var user = await _context.User.Where(x => x.ApplicationConfigId == applicationConfigId && x.IsActive == true && x.UserTypeId == (int)EnumType.UserType.Buyer)
                .Select(u => new GetUserInfoResponse()
                {
                    Id = u.Id,
                    RegistrationNo = u.UniqueId,
                    Name = u.Name
                }).ToListAsync();

            foreach (var item in user)
            {
                if (item.Id != 0)
                {
                    // Each listed user costs one remote call, awaited one at a time, so the total
                    // time grows with the number of buyers.
                    var lastActiveTime = await _otherAppServices.GetLastActiveByUserId(item.Id, token, applicationConfigId);
                    if (!string.IsNullOrEmpty(lastActiveTime))
                    {
                        // Convert.ToDateTime parses with the current culture, and a value it
                        // cannot parse throws out of the whole method.
                        item.LastActiveDate = Convert.ToDateTime(lastActiveTime);
                    }

                }


            }

            // Most recently active users come first. Users that got no last-active value keep the
            // default LastActiveDate, which sorts after all real dates in descending order.
            return user.OrderByDescending(x => x.LastActiveDate).ToList();
        }

        /// <summary>
        /// Only Name is projected, so nothing else about the user is exposed. The result is null
        /// when no user matches.
        /// </summary>
        public async Task<GetUserInfoResponse> GetUserInfoForAnonymous(int userId, int applicationConfigId)
        {
            var user = await _context.User.Where(x => x.Id == userId && x.ApplicationConfigId == applicationConfigId)
                .Select(u => new GetUserInfoResponse()
                {
                    Name = u.Name,
                }).FirstOrDefaultAsync();
            return user;
        }

        public async Task<User> GetUserFromUserId(int userId, int applicationConfigId)
        {
            // UserToken is included and the user must be active; an inactive user returns null as
            // if missing. The returned entity is tracked, so changes made to it are stored by a
            // later SaveAll.
            var user = await _context.User.Include(t => t.UserToken).FirstOrDefaultAsync(x => x.Id == userId && x.ApplicationConfigId == applicationConfigId && x.IsActive == true);

            if (user == null)
                return null;

            return user;
        }
        public async Task<bool> SaveAll()
        {
            // Returns true only when at least one row was written; with no pending changes it
            // returns false.
            return await _context.SaveChangesAsync() > 0;
        }

    }
}
