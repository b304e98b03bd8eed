/*
 * Reads the active survey questions for one application configuration, each with its answers, and
 * returns them wrapped in a single response object.
 */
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
using AuthDto = Auth.API.Dtos.AuthDto;

namespace Auth.API.Repos
{
    public partial class AuthRepository :  IAuthRepository
    {
        public async Task<AuthDto.GetQuestionsAndAnswersRespond> GetQuestionsAndAnswers(int ApplicationConfigId)
        {
            try
            {
                // One query projects each question into a DTO and fills its answers through a
                // subquery matched by question id alone; a question with no answers gets an empty
                // list, so config 5 with two active questions, one having three answers, yields
                // answer lists of 3 and 0.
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

                // When no active question matches, Questions is an empty list, not null.
                AuthDto.GetQuestionsAndAnswersRespond respond = new AuthDto.GetQuestionsAndAnswersRespond()
                {
                    Questions = Questions
                };


                return respond;
            }
            catch (Exception ex)
            {
                // A failure in the query reaches the caller as an exception, with no partial
                // result returned.
                throw ex;
            }
        }
        
  }
}
