/*
 * Re-encodes stored user profile images and looks up one user with their image, both limited to
 * active users of one application configuration created on or after a fixed cutoff date. EditImage
 * re-uploads each matching image through the shared services object, then points the UserImage row
 * at the new paths before deleting the old files. GetUser reads without changing anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Auth.API.Dtos;
using Auth.API.Dtos.AuthDto;
using Auth.API.Interfaces;
using Auth.API.Interfaces.Repos;
using Auth.API.Const;
using Auth.API.Helpers;
using Auth.API.Models;
using Microsoft.EntityFrameworkCore;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        public async Task<ResponseStatus> EditImage(int appConfigId)
        {
            var date = new DateTime(2022, 1, 1);

            // The join yields one entry per image, so a user with several images appears several
            // times.
            var UserImages = await _context.User
                .Join(_context.UserImage,
                    u => u.Id,
                    i => i.UserId,
                    (u, i) => new { u, i })
                .Where(x => x.u.ApplicationConfigId == appConfigId && x.u.IsActive == true && x.u.CreatedDate >= date)
                .Select(p => new GetUserImageResponse()
                {
                    Id = p.i.Id,
                    UserId = p.i.UserId,
                    Url = p.i.Url,
                    ThumbnailUrl = p.i.ThumbnailUrl,
                    MiniUrl = p.i.MiniUrl
                })
                .ToListAsync();

            foreach (var item in UserImages)
            {
                var ext = Path.GetExtension(item.Url);

                // Path.GetExtension gives "" when the URL has no extension and null when the URL
                // is null; both are skipped. The match is exact, so ".jpg" is processed and
                // ".webp" is not.
                if (ext != ".webp" && ext != ".avif" && ext != null && ext != "")
                {
                    var request = await GetImageAsBase64Url(item.Url);

                    // A null result means nothing was uploaded, and the row is left unchanged.
                    var img = await _Services.UploadToS3(request, ext, AuthConst.AWS_USER_PROFILE, 1);

                    if (img != null)
                    {
                        // SingleOrDefault throws if more than one row has this Id.
                        var userImage = _context.UserImage.Where(x => x.Id == item.Id).SingleOrDefault();

                        if (userImage != null)
                        {
                            // The old paths are kept before being overwritten so the replaced
                            // files can still be deleted.
                            var imageL = userImage.Url;
                            var imageT = userImage.ThumbnailUrl;
                            var imageM = userImage.MiniUrl;

                            userImage.Url = img.ImgPath;
                            userImage.ThumbnailUrl = img.ThumbnailPath;
                            userImage.MiniUrl = img.MiniPath;

                            try
                            {
                                await _context.SaveChangesAsync();
                                // Deleting only after the save succeeds keeps the row from
                                // pointing at removed files.
                                await _Services.DeleteFromS3(imageL, imageT);
                            }
                            catch (System.Exception ex)
                            {
                                var message = ex.Message;

                                // Any exception from the save or the delete ends the whole run
                                // with 400. Images handled before it stay changed.
                                return new ResponseStatus
                                {
                                    StatusCode = (int)HttpStatusCode.BadRequest
                                };
                            }
                        }
                    }
                }
            }

            return new ResponseStatus
            {
                StatusCode = (int)HttpStatusCode.OK
            };
        }

        public async Task<List<GetUserResponse>> GetUser(int appConfigId, int userId)
        {

            var date = new DateTime(2022, 1, 1);

            // An empty list means no user matched. Profile is null when the user has no image, and
            // with several images the one picked has no set order.
            var response = await _context.User.Where(x => x.ApplicationConfigId == appConfigId && x.IsActive == true && x.CreatedDate >= date && x.Id == userId)
                .Select(p => new GetUserResponse()
                {
                    Id = p.Id,
                    Username = p.Username,
                    Profile = _context.UserImage.Where(y => y.UserId == p.Id).Select(image => new GetUserImageResponse()
                    {
                        Id = image.Id,
                        UserId = image.UserId,
                        Url = image.Url,
                        ThumbnailUrl = image.ThumbnailUrl,
                        MiniUrl = image.MiniUrl
                    }).FirstOrDefault()
                }).ToListAsync();

            return response;
        }

    }
}
