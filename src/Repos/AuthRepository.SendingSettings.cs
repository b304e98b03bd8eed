/*
 * Reads sending settings and application config names through the shared _context of this partial
 * repository. GetAllSendingSetting returns one page of active settings, with each action name and
 * config name looked up by a subquery on its id. GetAllApplicationConfigName lists every config's
 * id and name with no filter or paging.
 */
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
using System.Threading.Tasks;
using System.Net.Http;
using RestSharp;
using Auth.API.Dtos.LoggerService;
using JWT;
using Auth.API.Dtos.AuthDto;
using Auth.API.Dtos.MembershipDto;
using Newtonsoft.Json;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        //----get sennd email----//
        public async Task<List<GetAllSendingSettingResponse>> GetAllSendingSetting(GetAllSendingSettingRequest request)
        {
            // An ApplicationConfigId of 0 turns the config filter off. Paging skips (PageNumber -
            // 1) * PageSize rows, so page 3 with size 10 skips 20 and takes 10. A name is null
            // when no row has the matching id.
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
            // No match gives an empty list.
            return response;
        }
        // get applicationconfig

      
        public async Task<List<ApplicationConfigNameResponse>> GetAllApplicationConfigName()
        {
            // Inactive configs are included here too.
            var response = await _context.ApplicationConfig
                        .Select(x => new ApplicationConfigNameResponse
                        {
                            ApplicationConfigId = x.Id,
                            ApplicationConfigName = x.Name
                        }).ToListAsync();
            return response;
        }

    }
}
