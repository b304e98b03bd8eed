/*
 * Loads active seller accounts for one application configuration from the database and adds
 * presence information fetched from another service. Both methods first project User rows into
 * GetAllSellerResponse objects, with IsActive false and Ago null as defaults. They then ask
 * _otherAppServices for each seller's last-active timestamp as a string. A seller seen within five
 * minutes is marked active with an empty Ago. An older timestamp gets a readable Ago from
 * _Services.GetPrettyDate, and LastActiveDate is taken from that timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Auth.API.Context;
using Auth.API.Dtos;
using Auth.API.Helpers;
using Microsoft.CodeAnalysis;
using Auth.API.Models;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Auth.API.Interfaces.Repos;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Http;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Web;
using Microsoft.AspNetCore.Hosting;
using AuthDto = Auth.API.Dtos.AuthDto;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// Returns null when no active seller with this id exists in the given application
        /// configuration, because the query ends in FirstOrDefaultAsync. The token and
        /// applicationConfigId are passed on unchanged to the last-active lookup.
        /// </summary>
        public async Task<AuthDto.GetAllSellerResponse> GetSellerById(int userId, int applicationConfigId, string token)
        {
            AuthDto.GetAllSellerResponse sellerResponse = await(from x in _context.User
                                                              where x.Id == userId && x.ApplicationConfigId == applicationConfigId
                                                              && x.UserTypeId == (int)EnumType.UserType.Seller && x.IsActive == true
                                                              select new AuthDto.GetAllSellerResponse()
                                                              {
                                                                  // Missing RoleId and CustomizeRoleId become 0 and a
                                                                  // missing role gives an empty RoleName, so callers
                                                                  // never see null for these three fields. Url is the
                                                                  // MiniUrl of the user's image row, or null when
                                                                  // there is none.
                                                                  Id = x.Id,
                                                                  Name = x.Name,
                                                                  PhoneNo = x.PhoneNo,
                                                                  Url = _context.UserImage.Where(u => u.UserId == x.Id).Select(u => u.MiniUrl).SingleOrDefault(),
                                                                  RoleId = x.RoleId == null ? 0 : x.RoleId,
                                                                  CustomizeRoleId = x.CustomizeRoleId == null ? 0 : x.CustomizeRoleId,
                                                                  RoleName = x.RoleId == null ? "" : _context.Role.Where(r => r.Id == x.RoleId).Select(r => r.RoleName).SingleOrDefault(),
                                                                  CreatedDate = x.CreatedDate,
                                                                  IsActive = false,
                                                                  Ago = null
                                                              }).FirstOrDefaultAsync();

            // Presence is looked up only for a found seller with a non-zero id; otherwise the
            // result goes back without presence data.
            if (sellerResponse != null && sellerResponse.Id != 0)
            {
                var stillActive = await _otherAppServices.GetLastActiveByUserId(sellerResponse.Id, token, applicationConfigId);

                // An empty or null timestamp leaves IsActive false, Ago null and LastActiveDate
                // unset.
                if (!string.IsNullOrEmpty(stillActive))
                {
                    // Convert.ToDateTime throws a FormatException if the service returns text that
                    // is not a date, and the exception is not caught here.
                    var lastActive = Convert.ToDateTime(stillActive);
                    // The cast to int truncates the minutes, so 5.9 minutes becomes 5 and still
                    // counts as active. A timestamp later than DateTime.Now gives a negative
                    // duration, which also passes the five-minute test.
                    var duration = (int)DateTime.Now.Subtract(lastActive).TotalMinutes;

                    if (duration <= 5)
                    {
                        sellerResponse.IsActive = true;
                        sellerResponse.Ago = "";
                    }
                    else
                    {
                        sellerResponse.IsActive = false;
                        // For example, a seller last seen 40 minutes ago is marked inactive, and
                        // Ago is whatever text GetPrettyDate builds from that time.
                        sellerResponse.Ago = _Services.GetPrettyDate(lastActive);
                    }

                    // Inside this block the timestamp is non-empty, so LastActiveDate is the
                    // parsed last-active time.
                    sellerResponse.LastActiveDate = stillActive == null ? sellerResponse.CreatedDate : Convert.ToDateTime(stillActive);
                }

            }

            return sellerResponse;
        }

        /// <summary>
        /// isTester widens the result: when it is true, tester accounts are included, and when it
        /// is false, users flagged IsTester are filtered out. Both queries otherwise build
        /// identical response objects. An application configuration with no sellers yields an empty
        /// list.
        /// </summary>
        public async Task<List<AuthDto.GetAllSellerResponse>> GetAllSeller(int applicationConfigId, string token, bool isTester)
        {
            List<AuthDto.GetAllSellerResponse> sellerResponse;

            if (isTester)
            {
                sellerResponse = await (from x in _context.User
                                        where x.ApplicationConfigId == applicationConfigId
                                        && x.UserTypeId == (int)EnumType.UserType.Seller
                                        && x.IsActive == true
                                        select new AuthDto.GetAllSellerResponse()
                                        {
                                            Id = x.Id,
                                            Name = x.Name,
                                            PhoneNo = x.PhoneNo,
                                            Url = _context.UserImage.Where(u => u.UserId == x.Id).Select(u => u.MiniUrl).SingleOrDefault(),
                                            RoleId = x.RoleId == null ? 0 : x.RoleId,
                                            CustomizeRoleId = x.CustomizeRoleId == null ? 0 : x.CustomizeRoleId,
                                            RoleName = x.RoleId == null ? "" : _context.Role.Where(r => r.Id == x.RoleId).Select(r => r.RoleName).SingleOrDefault(),
                                            CreatedDate = x.CreatedDate,
                                            IsActive = false,
                                            Ago = null
                                        }).ToListAsync();
            }
            else
            {
                sellerResponse = await (from x in _context.User
                                        where x.ApplicationConfigId == applicationConfigId
                                        && x.UserTypeId == (int)EnumType.UserType.Seller
                                        && x.IsTester == false
                                        && x.IsActive == true
                                        select new AuthDto.GetAllSellerResponse()
                                        {
                                            Id = x.Id,
                                            Name = x.Name,
                                            PhoneNo = x.PhoneNo,
                                            Url = _context.UserImage.Where(u => u.UserId == x.Id).Select(u => u.MiniUrl).SingleOrDefault(),
                                            RoleId = x.RoleId == null ? 0 : x.RoleId,
                                            CustomizeRoleId = x.CustomizeRoleId == null ? 0 : x.CustomizeRoleId,
                                            RoleName = x.RoleId == null ? "" : _context.Role.Where(r => r.Id == x.RoleId).Select(r => r.RoleName).SingleOrDefault(),
                                            CreatedDate = x.CreatedDate,
                                            IsActive = false,
                                            Ago = null
                                        }).ToListAsync();
            }

            // The loop makes one awaited call to the last-active service per seller, one after
            // another, so the total time grows with the number of sellers.
            foreach (var seller in sellerResponse)
            {
                var stillActive = await _otherAppServices.GetLastActiveByUserId(seller.Id, token, applicationConfigId);

                if (!string.IsNullOrEmpty(stillActive))
                {
                    var lastActive = Convert.ToDateTime(stillActive);
                    // Unlike GetSellerById, the duration here stays a double, so 5.9 minutes
                    // exceeds 5 and the seller is marked inactive.
                    var duration = DateTime.Now.Subtract(lastActive).TotalMinutes;

                    if (duration <= 5)
                    {
                        seller.IsActive = true;
                        seller.Ago = "";
                    }
                    else
                    {
                        seller.IsActive = false;
                        seller.Ago = _Services.GetPrettyDate(lastActive);
                    }

                    // Each seller's LastActiveDate is set only when the service returned a
                    // timestamp; sellers without one keep the default value.
                    seller.LastActiveDate = stillActive == null ? seller.CreatedDate : Convert.ToDateTime(stillActive);
                }
            }

            // The returned list keeps the database query's order, and IsActive, Ago and
            // LastActiveDate are updated in place on each element.
            return sellerResponse;
        }
    }
}
