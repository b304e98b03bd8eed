/*
 * Declares the auth helpers behind the repository and controller: tokens, password checks, SMS and
 * email codes, random values, date text, and image resizing, upload and removal on S3.
 */
using System;
using System.Threading.Tasks;
using Auth.API.Dtos;
using Auth.API.Dtos.AuthDto;
using Auth.API.Models;

namespace Auth.API.Interfaces.Services
{
    /// <summary>
    /// Tokens, password hashes, codes by SMS and e-mail, and images on S3, as the repository and
    /// controller use them.
    /// </summary>
    public interface IAuthServices
    {
        /// <summary>
        /// Builds a TokenResponse for a user from a secret key and an application config id; that
        /// pair is what AutoMapperProfiles maps into UserToken.
        /// </summary>
        TokenResponse GenerateToken(User userFromRepo, string secretKey, int applicationConfigId);
        /// <summary>
        /// Checks a plain password against the stored hash and salt bytes.
        /// </summary>
        bool VerifyPasswordHash(string password, byte[] passwordHash, byte[] passwordSalt);
        bool ValidateEmail(string email);
        /// <summary>
        /// applicationConfigId defaults to 0 when a caller omits it.
        /// </summary>
        Task<string> SendSMSMessage(string toPhoneNo, string message, int userId, int applicationConfigId = 0);
        Task<string> SendEmailForReset(string code, string toEmail, string subject, string body);
        string GetRandonNumberFor6Digit();
        string CheckOperators(string phoneNumber);
        System.Drawing.Image FixedSize(System.Drawing.Image imgPhoto, int width, int height);
        /// <summary>
        /// Takes base64 content, an extension, a folder and a user id; compare FixedSize, which
        /// resizes a System.Drawing image.
        /// </summary>
        Task<ImgUrlResponse> UploadToS3(string base64encodedstring, string ext, string folder, int userId);
        Task<string> RandomPasswordGenerator(bool useLowercase, bool useUppercase, bool useNumbers, bool useSpecial, int passwordSize);
        string GetPrettyDate(DateTime d);
        Task DeleteFromS3(string ImgPath, string ThumbnailPath);
        int CalculatePercent(int currentCount, int preCount);
        /// <summary>
        /// Unlike UploadToS3, this takes no user id and returns an ImageUrlResponse.
        /// </summary>
        Task<ImageUrlResponse> UploadToS3NoFixedSize(string base64encodedstring, string ext, string folder);
        /// <summary>
        /// Returns a bool for an application config id; ApplicationSetting has an IsUsedAutoVerify
        /// flag.
        /// </summary>
        bool GetAutoVerifyStatus(int ApplicationConfigId);
    }
}
