/*
 * Builds the settings response for one application configuration. It loads the setting row joined
 * to its configuration, then fills in the point unit name, payment methods, active social media
 * links, contact details and a download QR code. Returning early on a missing setting skips all of
 * those lookups. Any exception is logged to both the local logger and the log service, then thrown
 * again to the caller.
 */
using Auth.API.Interfaces.Repos;
using Auth.API.Const;
using Auth.API.Helpers;
using Auth.API.Interfaces.Services;
using Auth.API.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;
using Auth.API.Dtos;
using Auth.API.Dtos.AuthDto;
using Auth.API.Dtos.LoggerService;
using Auth.API.Dtos.MembershipDto;
using Newtonsoft.Json;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// Returns null when no setting row matches the given configuration id; otherwise returns a
        /// response whose extra fields come from separate queries and service calls.
        /// </summary>
        public async Task<GetApplicationSettingResponse> GetApplicationSetting(int applicationConfigId)
        {
            try
            {
                // SingleOrDefaultAsync throws if more than one setting row joins to this
                // configuration, and yields null when none does, which is returned as it is. The
                // join also drops settings whose configuration row is absent.
                var response = await _context.ApplicationSetting
                    .Join(_context.ApplicationConfig,
                        appSetting => appSetting.ApplicationCofigId,
                        appCon => appCon.Id,
                        (appSetting, appCon) => new { appSetting, appCon })
                    .Where(x => x.appSetting.ApplicationCofigId == applicationConfigId)
                    .Select(x => new GetApplicationSettingResponse
                    {
                        ApplicationCofigId = x.appSetting.ApplicationCofigId,
                        ApplicationConfigName = x.appCon.Name,
                        TotalAmtForFreeDeliFee = x.appSetting.TotalAmtForFreeDeliFee,
                        AndroidVersion=x.appSetting.AppVersion,
                        IOSVersion=x.appSetting.IOSVersion,
                        AppStoreLink=x.appSetting.AppStoreLink,
                        ApkLink=x.appSetting.ApkLink,
                        iosLink = x.appSetting.iosLink,
                        Delivery=x.appSetting.Delivery,
                        Phase2= x.appSetting.Phase2,
                        ColorCatalog=x.appSetting.ColorCatalog,
                        CategoryLevel=x.appSetting.CategoryLevel,
                        Promotion=x.appSetting.Promotion,
                        IsControlSetting=x.appSetting.IsControlSetting,
                        IsChargesForExtraWeight=x.appSetting.IsChargesForExtraWeight,
                        IsMemberpoint=x.appSetting.IsMemberpoint,
                        IsShowSoldListCount=x.appSetting.IsShowSoldListCount,
                        IsShowWishListCount=x.appSetting.IsShowWishListCount,
                        WebsiteUrl = x.appSetting.WebsiteUrl,
                        SellerAndroidVersion=x.appSetting.SellerAndroidVersion

                    }).SingleOrDefaultAsync();
                // Stopping here means a caller cannot tell a missing setting apart from a setting
                // with empty extras, and none of the later queries run.
                if (response == null) return null;

                // The configuration id is passed as the lookup key for the unit type.
                var unitResponse = await _memberPointServices.GetUnitTypeById(applicationConfigId);
                // A null result falls back to the label "Points", so PointType is never null once
                // this line runs.
                response.PointType = unitResponse == null ? "Points" : unitResponse.UnitTypeName;

                //payment method

                var applicationRequest = new ApplicationRequest
                {
                    ApplicationConfigId=applicationConfigId
                };
                var paymentMethods = await _otherAppServices.GetPaymentMethodsForFooter(applicationRequest);
                // When the service returns null, both the image list and the paymentMethod field
                // below stay null.
                var paymentImg =paymentMethods == null?null:paymentMethods.paymentImgUrl.ToList();
                response.paymentMethod = paymentMethods!=null?new PaymentMethods
                {
                    paymentImgUrl = paymentImg,
                    paymentCount = paymentMethods.paymentCount
                }:null;


                // Only active social media rows for this configuration are kept, each joined to
                // its config row for name, image and sequence number, and ordered by that
                // sequence.
                var socialMedia = await _context.SocialMedia.Join(_context.Config_SocialMedia,
                        sm => sm.Config_SocialMediaId,
                        csm => csm.Id,
                        (sm, csm) => new { sm, csm })
                    .Where(x => x.sm.ApplicationConfigId== applicationConfigId
                    && x.sm.IsActive==true)
                    .Select(x => new SocialMedias
                    {
                        Name = x.csm.Name,
                        ImgUrl = x.csm.ImgUrl,
                        ActionUrl=x.sm.ActionUrl,
                        SeqNo=x.csm.SeqNo
                    }).OrderBy(x => x.SeqNo).ToListAsync();

               response.socialMedia = socialMedia;

                // The first matching info row is used; when there is none, the null-conditional
                // reads below leave Address, PhoneNo and both links null.
                var applicationInfo = _context.ApplicationInfo.FirstOrDefault(x => x.ApplicationConfigId == applicationConfigId);
                response.Address = applicationInfo?.Address;
                response.PhoneNo= applicationInfo?.PhoneNo;
                var playStoreAppLink = applicationInfo?.AndroidDownLoadLink;
                var appStoreLink = applicationInfo?.IOSDownLoadLink;
                // In C# concatenation a null link becomes an empty string, so with no info row the
                // string ends in "?playstorelink=&appstorelink=".
                var str = AuthConst.DOWNLOAD_QRCODE_LINK_PATH+"?playstorelink="+playStoreAppLink+"&appstorelink="+appStoreLink;
                // The QR code is generated even when both links are empty, so DownLoadQRCode is
                // always set on a successful path.
                response.DownLoadQRCode = QRCodeHelper.GenerateQRCode(str);


                return response;
            }
            catch (Exception e)
            {
                LogMsg.Error("GetApplicationSetting", e);
                // The id is serialized as an anonymous object, e.g. {"applicationConfigId":5}, for
                // the log record.
                var paramData = JsonConvert.SerializeObject(new { applicationConfigId });
                // The record marks the call as failed with status code "500" and platform "1", and
                // no push notification is requested.
                var infoRequest = new InfoRequest()
                {
                    Description = "Error occurred processing " +
                                  nameof(GetApplicationSetting) + " at " +
                                  DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                    RequestJson = paramData,
                    PlatForm = "1",
                    MethodName = "GetApplicationSetting",
                    Status = "fail",
                    ActionName = "GetApplicationSetting",
                    StatusCode = "500",
                    IsNeedPushNotiSent = false,
                    AdditionalReqJson = ""
                };
                _logService.Error(infoRequest, e);
                // Rethrowing after logging lets the caller still see the failure, rather than
                // getting a null or partial response.
                throw e;
            }
        }
    }
}
