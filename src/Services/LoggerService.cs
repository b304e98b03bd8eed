/*
 * Reports exceptions to a remote logging service over HTTP. Both public methods take the file and
 * line of the outermost stack frame from the exception and copy its messages and the local time
 * into the caller's InfoRequest. They then serialize the request to JSON and post it with a bearer
 * token to an endpoint under the logger path, either Error/ or Info/. Both methods share one
 * static HttpClient and turn any non-success reply into a status of 404.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using System.Diagnostics;
using Newtonsoft.Json;
using Auth.API.Dtos;
using Auth.API.Interfaces.Services;
using Auth.API.Const;
using Microsoft.Extensions.Configuration;


using RestSharp;
using Auth.API.Dtos.LoggerService;
using ResponseStatus = Auth.API.Dtos.ResponseStatus;

namespace Auth.API.Services
{
    public class LoggerService : ILoggerService
    {

        /// <summary>
        /// log kaydeden servise event bilgilerini gönderir
        /// </summary>
        /// <param name="req"></param>
        /// <returns>log kayıt statüsü döner</returns>
        public async Task<ResponseStatus> Error(InfoRequest req, Exception ex)
        {
            StackTrace st = new StackTrace(ex, true);
            var line = 0;
            var file = "";

            try   // this may generate exception at some times
            {
                var frame = st.GetFrame(st.FrameCount - 1);
                line = frame.GetFileLineNumber();
                file = frame.GetFileName();
            }
            catch
            {

            }

            // Overwrites whatever the caller had in these fields; InnerMessage stays null when
            // there is no inner exception.
            req.FileName = file;
            req.InnerMessage = ex.InnerException?.Message;
            req.Message = ex.Message;
            req.LineNumber = line;
            req.OccurDateTime = DateTime.Now;

            string token = AuthConst.LOGGER_TOKEN;
            // Set on the shared client's default headers, so it also applies to every later
            // request sent through that client.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            string json = JsonConvert.SerializeObject(req);

            var dataToSend = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await client.PostAsync(AuthConst.LOGGER_SERVICE_PATH + "Error/", dataToSend);

            if (response.IsSuccessStatusCode)
            {
                var data = JsonConvert.DeserializeObject<ResponseStatus>(await response.Content.ReadAsStringAsync());
                return data;
            }
            else
            {
                // Any failure status, for example 500 or 401 from the logger, is reported as 404;
                // exceptions thrown by PostAsync are not caught and reach the caller.
                return new ResponseStatus
                {
                    StatusCode = 404
                };
            }

        }

        /// <summary>
        /// log kaydeden servise event bilgilerini gönderir
        /// </summary>
        /// <param name="req"></param>
        /// <returns>log kayıt statüsü döner</returns>
        public async Task<ResponseStatus> Info(InfoRequest req, Exception ex)
        {
            StackTrace st = new StackTrace(ex, true);
            var line = 0;
            var file = "";

            try   // this may generate exception at some times
            {
                var frame = st.GetFrame(st.FrameCount - 1);
                line = frame.GetFileLineNumber();
                file = frame.GetFileName();
            }
            catch
            {

            }

            req.FileName = file;
            req.InnerMessage = ex.InnerException?.Message;
            req.Message = ex.Message;
            req.LineNumber = line;
            req.OccurDateTime = DateTime.Now;

            string token = AuthConst.LOGGER_TOKEN;
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            string json = JsonConvert.SerializeObject(req);

            var dataToSend = new StringContent(json, Encoding.UTF8, "application/json");
            // Same steps as Error; only the Info/ endpoint differs.
            var response = await client.PostAsync(AuthConst.LOGGER_SERVICE_PATH + "Info/", dataToSend);

            if (response.IsSuccessStatusCode)
            {
                var data = JsonConvert.DeserializeObject<ResponseStatus>(await response.Content.ReadAsStringAsync());
                return data;
            }
            else
            {
                return new ResponseStatus
                {
                    StatusCode = 404
                };
            }

        }

        /// <summary>
        /// Shared by both methods and by every instance of the class.
        /// </summary>
        private static HttpClient client = new HttpClient();
    }
}
