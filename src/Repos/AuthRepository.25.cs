using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using Auth.API.Context;
using Auth.API.Dtos;
using Auth.API.Helpers;
using Auth.API.Interfaces.Repos;
using Auth.API.Models;
using AutoMapper;
using log4net;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using RestSharp;

namespace Auth.API.Repos
{
    public partial class AuthRepository :  IAuthRepository
    {
        public async Task<AuthDto.GetQuestionsAndAnswersRespond> GetQuestionsAndAnswers(int ApplicationConfigId)
        {
            try
            {
                // Only active questions for this configuration are returned. A question with no
                // answers gets an empty Answers list, and no matching questions gives an empty
                // list rather than null.
                List<AuthDto.Questions> Questions = await _context.UserSurveyQuestion
                    .Where(x => x.IsActive == true && x.ApplicationConfigId == ApplicationConfigId)
                    .Select(x => new AuthDto.Questions()
                    {
                        QuestionID = x.Id,
                        QuestionDetail = x.QuestionDetail,
                        Answers = _context.UserSurveyAnswer.Where(a => a.QuestionId == x.Id).Select(ans => new AuthDto.Answers()
                        {
                            AnswerID = ans.Id,
                            AnswerDetail = ans.AnswerDetail
                        }).ToList()
                    })
                    .ToListAsync();

                AuthDto.GetQuestionsAndAnswersRespond respond = new AuthDto.GetQuestionsAndAnswersRespond()
                {
                    Questions = Questions
                };


                return respond;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
  /// <summary>
  /// Unlike GetQuestionsAndAnswers, database errors here propagate without a catch block.
  /// </summary>
  public async Task<AuthDto.GetRecordsRespond> GetRecords(int userID, int appConfigId)
        {
            // Counts every attempt recorded by this user, whatever the application configuration,
            // so it can exceed the attempts for appConfigId.
            int Attempts = await _context.UserSurveyAttemp.CountAsync(x => x.RecordedBy == userID);
            // Same question and answer query as GetQuestionsAndAnswers; keep the two in step if
            // the filter or shape changes.
            List<AuthDto.Questions> Questions = await _context.UserSurveyQuestion
                .Where(x => x.IsActive == true && x.ApplicationConfigId == appConfigId)
                .Select(x => new AuthDto.Questions()
                {
                    QuestionID = x.Id,
                    QuestionDetail = x.QuestionDetail,
                    Answers = _context.UserSurveyAnswer.Where(a => a.QuestionId == x.Id).Select(ans => new AuthDto.Answers()
                    {
                        AnswerID = ans.Id,
                        AnswerDetail = ans.AnswerDetail
                    }).ToList()
                })
                .ToListAsync();

            // Yields null when no user has this id. Gender 0 maps to the placeholder "Select
            // Gender". Any other value is matched as text against AppSetting rows keyed "Gender",
            // and becomes null if no row matches. ProgramTitle and UserTypeName are also null when
            // their lookup finds no row.
            AuthDto.UserDetail UserDetail = await _context.User.Where(u => u.Id == userID)
                .Select(s => new AuthDto.UserDetail
                {
                    ProgramTitle = _context.ApplicationConfiguration.Where(a => a.Id == s.ApplicationConfigId).Select(a=>a.ProgramTitle).FirstOrDefault(),
                    FirstName = s.FirstName,
                    LastName = s.LastName,
                    Telephone = s.Telephone,
                    UserTypeName = _context.UserType.Where(x => x.Id == s.UserTypeId).Select(x => x.UserTypeName).FirstOrDefault(),
                    IsDependent = s.IsDependent,
                    IDNumber = s.IDNumber,
                    Gender = s.Gender == 0 ? "Select Gender" :  _context.AppSetting.Where(x => x.AppKey == "Gender" && x.AppValue == s.Gender.ToString()).Select(x => x.AppText).FirstOrDefault(),
                    Address = s.Address,
                    EmailAddress = s.EmailAddress
                })
                .FirstOrDefaultAsync();

            AuthDto.GetRecordsRespond respond = new AuthDto.GetRecordsRespond()
            {
                Attempts = Attempts,
                Questions = Questions,
                UserDetail = UserDetail
            };


            return respond;
        }
        
  }
}
