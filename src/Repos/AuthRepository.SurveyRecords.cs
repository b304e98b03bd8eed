/*
 * Assembles one user's survey report for an application configuration: it checks that the user
 * exists, loads that configuration's active questions with the user's recorded answers, then loads
 * the user's active profile with its active special days, and returns both together. The queries
 * share _context and each is awaited before the next starts.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Auth.API.Context;
using Auth.API.Dtos;
using AuthDto = Auth.API.Dtos.AuthDto;


namespace Auth.API.Repos
{
    public partial class AuthRepository : Interfaces.Repos.IAuthRepository
    {
        public async Task<AuthDto.GetRecordsRespond> GetRecords(int userID, int appConfigId)
        {
            try
            {
                // Only Id is selected, so a missing user yields the default 0, which counts as not
                // found and throws before any survey data is read.
                var getUserId = await _context.User.Where(u => u.Id == userID).Select(x => x.Id).FirstOrDefaultAsync();
                if(getUserId == 0)
                    throw new InvalidOperationException();

                // An AnswerId of 0 marks a free-text answer kept on the record itself. Any other
                // id is looked up in UserSurveyAnswer by question and answer id, giving null if
                // nothing matches. A question the user never answered gets an empty list.
                var answers = await _context.UserSurveyQuestion.Where(x => x.IsActive == true && x.ApplicationConfigId == appConfigId)
                        .Select(x => new AuthDto.Questions(){ 
                            QuestionID = x.Id, 
                             QuestionDetail = x.QuestionDetail,
                             Answers = _context.UserSurveyRecord.Where(a => a.UserId == userID && a.QuestionId == x.Id)
                                                                .Select((a) => new AuthDto.Answers()
                                                                {
                                                                    AnswerID = a.AnswerId,
                                                                    AnswerDetail = a.AnswerId == 0 ? a.AnswerDetail : _context.UserSurveyAnswer.Where(ans=> ans.QuestionId == a.QuestionId && ans.AnswerId == a.AnswerId)
                                                                                                                                                .Select(x => x.AnswerDetail)
                                                                                                                                                .FirstOrDefault()
                                                                }).ToList()
                    }).ToListAsync();

                // Unlike the existence check, this query filters on IsActive. An inactive user
                // therefore passes the check above, but userDetail comes back null.
                var userInfo = await _context.User.Where(x => x.IsActive == true && x.Id == userID)
                                        .Select(x => new AuthDto.UserDetail()
                                        {
                                            UserID = x.Id,
                                            UserName = x.LabelName,
                                            Email = x.Email,
                                            Birthday = x.DateOfBirth,
                                            HasViberWithPhoneNo = x.HasViberWithPhoneNO,
                                            specialDays = _context.UserSpecialDay.Where(s => s.IsActive == true && s.UserId == x.Id)
                                                                                    .Select(s => new AuthDto.SpecialDaysOfUser { SpecialDayID = s.Id, SpecialDate = s.SpecialDate, Description = s.Description}).ToList()
                                        }).FirstOrDefaultAsync();


                var returnrecords = new AuthDto.GetRecordsRespond()
                {
                    SurveyRecords = answers,
                    userDetail = userInfo
                };

                return returnrecords;
            }
            catch (System.Exception)
            {
                // Rethrows with the original stack trace, so callers see the same exception they
                // would get without the try block.
                throw;
            }
        }
    }
}
