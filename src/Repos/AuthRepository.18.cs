using Auth.API.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Auth.API.Context;
using Auth.API.Interfaces.Repos;
using Auth.API.Models;
using AutoMapper;
using Auth.API.SMS;
using System.Threading.Tasks;
using System.Net.Http;
using RestSharp;
using Auth.API.Email;
using Auth.API.Helper;
using Auth.API.Dtos.LoggerService;
using JWT;
using Auth.API.Dtos.AuthDto;
using Auth.API.Dtos.MembershipDto;
using Auth.API.Dtos.MembershipSetupDto;
using Newtonsoft.Json;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        //----get sennd email----//
        public async Task<List<GetAllSendingSettingResponse>> GetAllSendingSetting(GetAllSendingSettingRequest request)
        {
            // Filtering by application is skipped when ApplicationConfigId is 0, so 0 means all
            // applications. Only active settings are returned.
            var response = await _context.SendingSetting
                .Where(x => x.IsActive == true
                && (request.ApplicationConfigId != 0 ? x.ApplicationConfigId == request.ApplicationConfigId : true))
                .Select(x => new GetAllSendingSettingResponse
                {
                    Id = x.Id,
                    SendingActionTypeId = x.SendingActionTypeId,
                    ActionName = _context.SendingActionType.Where(y => y.Id == x.SendingActionTypeId).Select(y => y.ActionName).FirstOrDefault(),
                    ApplicationConfigId = x.ApplicationConfigId,
                    ApplicationConfigName = _context.ApplicationConfig.Where(z => z.Id == x.ApplicationConfigId).Select(z => z.Name).FirstOrDefault(),
                    IsSendSMS = x.IsSendSMS,
                    IsSendEmail = x.IsSendEmail,
                })
                .Skip((request.PageNumber - 1) * request.PageSize)
                .Take(request.PageSize)
                .ToListAsync();
            return response;
        }
        // get applicationconfig

      
        public async Task<List<ApplicationConfigNameResponse>> GetAllApplicationConfigName()
        {
            // Returns every configured application with no active filter or paging.
            var response = await _context.ApplicationConfig
                        .Select(x => new ApplicationConfigNameResponse
                        {
                            ApplicationConfigId = x.Id,
                            ApplicationConfigName = x.Name
                        }).ToListAsync();
            return response;
        }

        //---get applicationsetting by id---//
        public async Task<GetApplicationSettingResponse> GetApplicationSettingById(int applicationConfigId)
        {
            var infoRequest = new InfoRequest();
            var appSettingResponse = new GetApplicationSettingResponse();
            var unitTypeResponse = new GetUnitTypeByIdResponse();
            var applicationRequest = new ApplicationRequest();
            var paymentMethodResponse = new GetpaymentMethodsForFooterResponse();
            var socialMediaResponse = new List<SocialMedias>();
            try
            {

                // File URLs are built by appending file ids to FileApiUrl from the current
                // application details, so this must be read before any URL is composed.
                applicationRequest = _appAccessor.GetApplicationDetails();

                // This first read supplies the id lists used by the loops below and decides the
                // null result; the response itself comes from a second query.
                var applicationInfo = await _context.ApplicationInfo.Where(x => x.ApplicationConfigId == applicationConfigId).AsNoTracking().FirstOrDefaultAsync();

                if (applicationInfo != null)
                {
                    // Only the presence of WaterMarkId is captured here; the flag decides between
                    // the stored id and the fallback file inside the projection below.
                    var watermarkUrl = applicationInfo.WaterMarkId.HasValue;
                    var socialMediaIds = applicationInfo.MediaOwnedId;
                    var paymentMethodIds = applicationInfo.PaymentMethodId;
                    var defaultLangId = applicationInfo.DefaultLangId;

                        // The projection runs as one query; Logo, footer logo, signature and owner
                        // image URLs are only set when a matching Files row exists, otherwise they
                        // stay null. WaterMarkUrl instead falls back to a fixed file name whenever
                        // WaterMarkId has no value, using the flag read from the first query.
                        appSettingResponse = await _context.ApplicationInfo
                                             .Where(x => x.ApplicationConfigId == applicationConfigId)
                                             .Select(x => new GetApplicationSettingResponse()
                                             {
                                                 ApplicationConfigId = x.ApplicationConfigId,
                                                 LogoId = x.LogoId,
                                                 LogoSize = x.LogoSize,
                                                 LogoWidth = x.LogoWidth,
                                                 LogoHeight = x.LogoHeight,
                                                 LogoUrl = _context.Files.Where(y => y.Id == x.LogoId).Select(y => applicationRequest.FileApiUrl + y.Id).FirstOrDefault(),
                                                 AttachmentIds = x.AttachmentIds,
                                                 WaterMarkId = x.WaterMarkId,
                                                 WaterMarkUrl = watermarkUrl == true ? applicationRequest.FileApiUrl + x.WaterMarkId : applicationRequest.FileApiUrl + "43a017b9-c0ae-4809-9876-1f90fdad327a.png",
                                                 OwnerShipFullName = x.OwnerShipFullName,
                                                 OwnerShipPhoneNumbers = _context.ApplicationAccess.Where(y => y.Id == x.Id).Select(y => y.PhoneNumber).FirstOrDefault(),
                                                 OwnerShipEmail = _context.ApplicationAccess.Where(y => y.Id == x.Id).Select(y => y.Email).FirstOrDefault(),
                                                 OwnerShipUrl = x.OwnerShipUrl,
                                                 OwnerShipDescription = x.OwnerShipDescription,
                                                 OwnerShipProfileImgUrl = _context.Files.Where(y => y.Id == x.OwnerShipProfileImgId).Select(y =>  applicationRequest.FileApiUrl + y.Id).FirstOrDefault(),
                                                 OwnerShipAddress = x.OwnerShipAddress,
                                                 DefaultLangId = x.DefaultLangId,
                                                 LanguageName = _context.CommonSetupLanguageInfo.Where(y => y.Id == defaultLangId).Select(y => y.ShortForm).FirstOrDefault(),
                                                 DateFormat = _context.DateFormat.Where(y => y.Id == x.DateFormatId).Select(y => y.FormatName).FirstOrDefault(),
                                                 SocialMediaList = socialMediaResponse,
                                                 SurongOwnerId = x.SurongOwnerId,
                                                 FbPageId = x.FbAppId,
                                                 FbMessagerPageId = x.FbMsgerPageId,
                                                 FbMsgerAccessToken = x.FbMsgerAccessToken,
                                                 FaceBookPageId = x.FbAppId,
                                                 FbAccessToken = x.FbAccessToken,
                                                 FebMessagerId = x.FbMsgerId,
                                                 FbMsgerPageAccessToken = x.FbMsgerAccessToken,
                                                 GoogleMapKey = x.GoogleMapId,
                                                 FooterLogoId = x.FooterLogo,
                                                 FooterLogoCopyRight = x.FooterLogoCopyRight,
                                                 FooterLogoUrl = _context.Files.Where(y => y.Id == x.FooterLogo).Select(y=> applicationRequest.FileApiUrl + y.Id).FirstOrDefault(),
                                                 TimeZone = x.TimeZone,
                                                 TimeZoneName = x.TimeZone,
                                                 OwnerShipSingleAddress = x.OwnerShipSingleAddress,
                                                 FooterLogoSize = x.FooterLogoSize,
                                                 SignatureImageId = x.SignatureImageId,
                                                 SeoTitle = x.SeoTitle,
                                                 SeoDescription = x.SeoDescription,
                                                 SeoKeyword = x.SeoKeyword,
                                                 UnitType = new List<UnitTypeModel>(),
                                                 PaymentMethodList = new List<string>(),
                                                 SignatureImageUrl = _context.Files.Where(y => y.Id == x.SignatureImageId).Select(y => applicationRequest.FileApiUrl + y.Id).FirstOrDefault()
                                             }).AsNoTracking().FirstOrDefaultAsync();

                    // Payment methods are looked up one query per id, in stored order. An id with
                    // no matching row adds a null name to the list. With no ids the list stays the
                    // empty list set in the projection.
                    if (paymentMethodIds.Count > 0)
                     {
                          foreach (var idx in paymentMethodIds)
                         {
                              var paymentMethod = await _context.PaymentMethod
                                .Where(x => x.Id == idx).Select(x => x.PaymentMethodName).AsNoTracking().FirstOrDefaultAsync();
                              paymentMethodResponse.PaymentMethodList.Add(paymentMethod);
                         }
                          appSettingResponse.PaymentMethodList = paymentMethodResponse.PaymentMethodList;
                    }

                   
                    // One query per social media id; an unmatched id adds a null entry.
                    // SocialMediaList is reassigned here because the projection only carried the
                    // list reference.
                    foreach (var ids in socialMediaIds)
                    {
                        var socialMedia = await _context.SocialMedia
                            .Where(x => x.Id == ids)
                            .Select(x => new SocialMedias()
                            {
                                Id = x.Id,
                                Title = x.Title,
                                IconColorUrl = applicationRequest.FileApiUrl + x.IconColorId,
                                IconWhiteUrl = applicationRequest.FileApiUrl + x.IconWhiteId,
                                Url = x.Url,
                                ImagePngLink = x.ImagePngLink
                            }).AsNoTracking().FirstOrDefaultAsync();
                        socialMediaResponse.Add(socialMedia);
                    }
                    appSettingResponse.SocialMediaList = socialMediaResponse;

                    // Every unit type in the table is added, regardless of the application; only
                    // Name and Id are copied into new objects.
                    var unitType = await _context.UnitTypeModel.ToListAsync();
                    foreach (var uType in unitType)
                    {
                        if (uType != null)
                        {
                            var typesResponse = new UnitTypeModel
                            {
                                Name = uType.Name,
                                Id = uType.Id

                            };
                            appSettingResponse.UnitType.Add(typesResponse);
                        }

                    }

                }
                else
                {
                    // A missing ApplicationInfo for this config id yields null rather than an
                    // empty response.
                    return null;
                }

                return appSettingResponse;
            }
            catch (Exception ex)
            {
                // Any failure is logged to the information log and the Telegram logger with the
                // config id as the request, and the caller receives null, the same result as a
                // missing application.
                var requestJson = JsonConvert.SerializeObject(applicationConfigId);
                var exceptionDetail = AppUtils.BindExceptionMessage(ex, "");
                var SBSignalRRequest = infoRequest.BindLogInformation(exceptionDetail.source, exceptionDetail.methodName, exceptionDetail.lineNumber, exceptionDetail.exceptionMessage, exceptionDetail.exceptionType, requestJson);
                WebRequestHelper.AddInformationLog(SBSignalRRequest);
                var requestFail = "Post request method call failed with response:" + "\n" + ex + "\n" + "request: " + "\n" + "\n" + requestJson;
                _telegramLogger.LogMessage(requestFail);
                return null;
            }
        }

    }
}
