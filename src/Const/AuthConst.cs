/*
 * Holds the service's settings in static fields, which loadConfigData fills once from the XML file
 * Config/AppSetting.config under the application's base directory, next to constants that never
 * come from the file. loadConfigData builds each lookup key from a prefix such as "Auth" or
 * "Auth.aws" plus a suffix, asks XMLRetriever for the text, and parses numbers and flags as it
 * assigns them. The fields are process-wide shared state with no locking, so loadConfigData has to
 * run before any code reads them. Until then they hold empty strings, null, zero or false.
 */
using Auth.API.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Auth.API.Const
{
    public static class AuthConst
    {
        /// <summary>
        /// The doubled backslashes leave one backslash in the string, which escapes each colon so
        /// it prints as a literal colon rather than the culture's time separator; T is copied as
        /// is, fffffff gives seven fractional-second digits and zzz an offset such as +00:00.
        /// </summary>
        public const string DATE_TIME_FORMAT = "yyyy-MM-ddTHH\\:mm\\:ss.fffffffzzz";
        /// <summary>
        /// Every colon is escaped, as a TimeSpan custom format requires, so 1 hour, 5 minutes and 9
        /// seconds formats as 01:05:09; used with a DateTime instead, hh would mean the 12-hour
        /// clock.
        /// </summary>
        public const string TIME_FORMAT = "hh\\:mm\\:ss";

        /// <summary>
        /// Static readonly fields initialize in textual order, so this must stay above the fields
        /// built from it; moved below, they would concatenate null and get ".aws" instead of
        /// "Auth.aws".
        /// </summary>
        public static readonly string PARAM_APPLICATION = "Auth";
        public static readonly string PARAM_MESSAGETEMPLATES_SMS_POH = PARAM_APPLICATION + ".smsMessages-SMSPoh";
        public static readonly string PARAM_MESSAGETEMPLATES_SMS_VMG = PARAM_APPLICATION + ".smsMessages-VMG";
        /// <summary>
        /// Each key is matched against the XML character for character, so suffix spellings such as
        /// emailMessges must match the names used in the file.
        /// </summary>
        public static readonly string PARAM_EMAIL_TEMPLATES = PARAM_APPLICATION + ".emailMessges";
        public static readonly string PARAM_AWS = PARAM_APPLICATION + ".aws";
        public static readonly string PARAM_LANG= PARAM_APPLICATION + ".lang";
        public static readonly string PARAM_ROLE= PARAM_APPLICATION + ".Role";
        public static readonly string PARAM_LOGGER = PARAM_APPLICATION + ".Logger";

        /// <summary>
        /// A const value is copied into every assembly that references it at compile time, so
        /// changing it needs those callers rebuilt; the static readonly prefixes are read at run
        /// time instead.
        /// </summary>
        public const int MAX_ALLOWED_BIT_SIZE = 1120;

        /// <summary>
        /// ENV String for 'DEV', 'STAGING' and 'PRODUCTION'.
        /// </summary>
        public static string ENVIRONMENT = string.Empty;

        public static string MEMBERPOINT_SERVICE_PATH { get; set; }

        /// <summary>
        /// Token Secret Key
        /// </summary>
        public static string TOKEN_SECRET = string.Empty;

        /// <summary>
        /// Token Expiration mintues
        /// </summary>
        public static double TOKEN_EXPIRATION_MINUTES;

        /// <summary>
        /// Token ALG.
        /// </summary>
        public static string TOKEN_ALG = string.Empty;

        /// <summary>
        /// DB Connection String.
        /// </summary>
        public static string DB_CONNECTION = string.Empty;

        /// <summary>
        /// Read from Auth.refreshTokenByte; the four token flags below come from
        /// Auth.issuerSigningKey, Auth.validateAudience, Auth.validateIssuer and
        /// Auth.validateLifetime and must be the text true or false.
        /// </summary>
        public static int REFRESH_TOKEN_BYTE;
        public static string TOKEN_ISSUER;
        public static bool TOKEN_VALIDATEISSUERSIGNINGKEY;
        public static bool TOKEN_VALIDATEAUDIENCE;
        public static bool TOKEN_VALIDATEISSUER;
        public static bool TOKEN_VALIDATELIFETIME;


        /// <summary>
        /// Filled from the Auth.smsMessages-SMSPoh keys; only useSMSPoh is parsed, as a bool, the
        /// rest stay raw text.
        /// </summary>
        public static bool MESSAGE_USE_SMS_PHO;
        public static string MESSAGE_API_KEY;
        public static string MESSAGE_SENDPACKAGE_SENDER_SENT;
        public static string MESSAGE_SENDPACKAGE_RECIPIENT_SENT;
        public static string MESSAGE_SENDPACKAGE_RECIPIENT_ARRIVED;

        /// <summary>
        /// Filled from the Auth.smsMessages-VMG keys; only useVMG is parsed, as a bool.
        /// </summary>
        public static bool MESSAGE_USE_VMG;
        public static string MESSAGE_VMG_BRAND_NAME;
        public static string MESSAGE_VMG_SHORT_CODE;
        public static string MESSAGE_VMG_LONG_CODE;
        public static string MESSAGE_VMG_USER_NAME;
        public static string MESSAGE_VMG_PASSWORD;

        public static string EMAIL_SENDER;
        public static string EMAIL_PASSWORD;
        public static string EMAIL_HOST;
        /// <summary>
        /// Kept as the raw configured text; loadConfigData neither converts nor checks it.
        /// </summary>
        public static string EMAIL_PORT;

        public static string AWS_KEY;
        public static string AWS_SECRET;
        public static string AWS_STATIC_IMG_PATH;
        public static string AWS_USER_PROFILE;
        public static string AWS_KEY_PATH;
        public static string AWS_APK_PATH;

        public static string LANG_UNICODE;
        public static string LANG_ZAWGYI;

        public static string DELIVERY_SERVICE_PATH { get; set; }

        /// <summary>
        /// BuyerType and TYPE_SELLER are fixed in code, while USER_TYPE_BUYER and USER_TYPE_SELLER
        /// are read from Auth.userTypeBuyer and Auth.userTypeSeller; loadConfigData does not tie
        /// the two pairs together.
        /// </summary>
        public const int BuyerType = 3;
        public static int TYPE_SELLER = 2;
        public static int USER_TYPE_ADMIN;
        public static int USER_TYPE_SELLER;
        public static int USER_TYPE_BUYER;

        public static int ROLE_ADMIN;
        public static int ROLE_STAFF;
        /// <summary>
        /// Stays null until loadConfigData assigns it.
        /// </summary>
        public static List<int> AUTH_APP_CONFIG_ID_LIST;

        public static string LOGGER_TOKEN { get; set; }
        public static string LOGGER_SERVICE_PATH { get; set; }
        public static string AWS_IMG_HOSTED { get; set; }
        /// <summary>
        /// Starts empty and is then overwritten from Auth.norberatester.
        /// </summary>
        public static string NORBERATESTER = string.Empty;
        public static string SEED_USER_PASSWORD { get; set; }

        /// <summary>
        /// Like MAX_ALLOWED_BIT_SIZE, these are fixed at compile time and never read from
        /// configuration.
        /// </summary>
        public const int CH_BIT_SIZE = 16;
        public const int ENG_BIT_SIZE = 7;

        /// <summary>
        /// Declared after PARAM_APPLICATION, so its initializer sees the prefix and yields
        /// Auth.membercard.
        /// </summary>
        public static readonly string PARAM_MEMBER_CARD = PARAM_APPLICATION + ".membercard";
        public static string MEMBER_CARD_SECRETKEY { get; set; }

        /// <summary>
        /// Accepts exactly eight digits starting with 9 or 8: 91234567 and 81234567 match, while
        /// 71234567, 9123456 and 912345678 fail because ^ and $ anchor both ends; $ also matches
        /// before a single final newline, so 91234567 followed by a newline passes.
        /// </summary>
        public static readonly System.Text.RegularExpressions.Regex MOBILE_NO_REGEX = new System.Text.RegularExpressions.Regex(@"((^(9|8))[0-9]{7})$");
        /// <summary>
        /// Holds the same text as REMOVE_BUYER_NAME and REMOVE_SELLER_NAME; all three are
        /// constants, not configuration.
        /// </summary>
        public const string REMOVE_NAME = "norberatest";

        public static string SWAGGERAUTH_SERVICE_PATH { get; set; }

        public static string SELLER_ANDRIOD_LINK_PATH { get; set; }

        /// <summary>
        /// The codes 1 and 2 sit in mutable static fields, so any code can reassign them at run
        /// time; loadConfigData does not touch them.
        /// </summary>
        public static int EXTERNAL_LOGIN_RC_ACC_NOT_EXIST = 1;
        public static int EXTERNAL_LOGIN_RC_PAS_WRONG = 2;

        public const string REMOVE_BUYER_NAME = "norberatest";
        public const string REMOVE_SELLER_NAME = "norberatest";

        public static string DOWNLOAD_QRCODE_LINK_PATH { get; set; }

        public static string MESSAGE_SMS_POH_URL { get; set; }
        public static string MESSAGE_VMG_URL { get; set; }
        public static string CORE_API_PATH { get; set; }
        public static string CORE_API_V2_PATH { get; set; }
        public static string FCM_SEND_URL { get; set; }

        /// <summary>
        /// Overwrites the fields one after another in the order written. The file is located from
        /// the base directory, so the process's working directory does not matter. XElement.Load
        /// throws if the file is missing or is not well-formed XML. Any parse failure stops the
        /// method midway, leaving earlier fields updated and later ones at their old values.
        /// </summary>
        public static void loadConfigData()
        {
            string configFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "AppSetting.config");
            XElement configSettings = XElement.Load(configFolderPath);
            XMLRetriever xmlRetriever = new XMLRetriever(configSettings);

            ENVIRONMENT = xmlRetriever.GetParameter(PARAM_APPLICATION + ".environment");
            TOKEN_SECRET = xmlRetriever.GetParameter(PARAM_APPLICATION + ".tokenSecret");
            // Double.Parse uses the current culture, so a fractional value must use that culture's
            // decimal separator; unparseable text throws FormatException and null throws
            // ArgumentNullException.
            TOKEN_EXPIRATION_MINUTES = Double.Parse(xmlRetriever.GetParameter(PARAM_APPLICATION + ".tokenExpirationMin"));
            TOKEN_ALG = xmlRetriever.GetParameter(PARAM_APPLICATION + ".alg");
            DB_CONNECTION = xmlRetriever.GetParameter(PARAM_APPLICATION + ".dbConnection");
            TOKEN_ISSUER = xmlRetriever.GetParameter(PARAM_APPLICATION + ".tokenIssuer");
            // int.Parse throws FormatException for non-numeric text and OverflowException for
            // values outside the Int32 range.
            REFRESH_TOKEN_BYTE = int.Parse(xmlRetriever.GetParameter(PARAM_APPLICATION + ".refreshTokenByte"));
            // bool.Parse accepts only true or false, in any letter case and with surrounding white
            // space; 1, yes or empty text throw FormatException.
            TOKEN_VALIDATEISSUERSIGNINGKEY = bool.Parse(xmlRetriever.GetParameter(PARAM_APPLICATION + ".issuerSigningKey"));
            TOKEN_VALIDATEAUDIENCE = bool.Parse(xmlRetriever.GetParameter(PARAM_APPLICATION + ".validateAudience"));
            TOKEN_VALIDATEISSUER = bool.Parse(xmlRetriever.GetParameter(PARAM_APPLICATION + ".validateIssuer"));
            TOKEN_VALIDATELIFETIME = bool.Parse(xmlRetriever.GetParameter(PARAM_APPLICATION + ".validateLifetime"));

            MESSAGE_USE_SMS_PHO = bool.Parse(xmlRetriever.GetParameter(PARAM_MESSAGETEMPLATES_SMS_POH + ".useSMSPoh"));
            MEMBERPOINT_SERVICE_PATH = xmlRetriever.GetParameter(PARAM_APPLICATION + ".memberPointService");
            // Keys such as Auth.smsMessages-SMSPoh.sendPackageSenderStausSent must appear in the
            // XML spelled exactly as here.
            MESSAGE_SENDPACKAGE_SENDER_SENT = xmlRetriever.GetParameter(PARAM_MESSAGETEMPLATES_SMS_POH + ".sendPackageSenderStausSent");
            MESSAGE_SENDPACKAGE_RECIPIENT_SENT = xmlRetriever.GetParameter(PARAM_MESSAGETEMPLATES_SMS_POH + ".sendPackageRecipientStatusSent");
            MESSAGE_SENDPACKAGE_RECIPIENT_ARRIVED = xmlRetriever.GetParameter(PARAM_MESSAGETEMPLATES_SMS_POH + ".sendPackageRecipientStatusArrived");
            MESSAGE_API_KEY = xmlRetriever.GetParameter(PARAM_MESSAGETEMPLATES_SMS_POH + ".apiKey");

            MESSAGE_USE_VMG = bool.Parse(xmlRetriever.GetParameter(PARAM_MESSAGETEMPLATES_SMS_VMG + ".useVMG"));
            MESSAGE_VMG_BRAND_NAME = xmlRetriever.GetParameter(PARAM_MESSAGETEMPLATES_SMS_VMG + ".brandName");
            MESSAGE_VMG_SHORT_CODE = xmlRetriever.GetParameter(PARAM_MESSAGETEMPLATES_SMS_VMG + ".shortCode");
            MESSAGE_VMG_LONG_CODE = xmlRetriever.GetParameter(PARAM_MESSAGETEMPLATES_SMS_VMG + ".longCode");
            MESSAGE_VMG_USER_NAME = xmlRetriever.GetParameter(PARAM_MESSAGETEMPLATES_SMS_VMG + ".userName");
            MESSAGE_VMG_PASSWORD = xmlRetriever.GetParameter(PARAM_MESSAGETEMPLATES_SMS_VMG + ".password");

            EMAIL_SENDER = xmlRetriever.GetParameter(PARAM_EMAIL_TEMPLATES + ".email");
            EMAIL_PASSWORD = xmlRetriever.GetParameter(PARAM_EMAIL_TEMPLATES + ".password");
            EMAIL_HOST = xmlRetriever.GetParameter(PARAM_EMAIL_TEMPLATES + ".host");
            EMAIL_PORT = xmlRetriever.GetParameter(PARAM_EMAIL_TEMPLATES + ".port");

            AWS_KEY = xmlRetriever.GetParameter(PARAM_AWS + ".key");
            AWS_SECRET = xmlRetriever.GetParameter(PARAM_AWS + ".secret");
            AWS_STATIC_IMG_PATH = xmlRetriever.GetParameter(PARAM_AWS + ".imgStaticUrl");
            AWS_USER_PROFILE = xmlRetriever.GetParameter(PARAM_AWS + ".userProfile");
            AWS_KEY_PATH = xmlRetriever.GetParameter(PARAM_AWS + ".keyPath");
            AWS_APK_PATH = xmlRetriever.GetParameter(PARAM_AWS + ".apkPath");
            AWS_IMG_HOSTED = xmlRetriever.GetParameter(PARAM_AWS + ".imgHosted");
            
            LANG_UNICODE = xmlRetriever.GetParameter(PARAM_LANG + ".unicode");
            LANG_ZAWGYI = xmlRetriever.GetParameter(PARAM_LANG + ".zawgyi");

            // Role ids and user-type ids are parsed as Int32; an empty value throws and stops the
            // load.
            ROLE_ADMIN = int.Parse(xmlRetriever.GetParameter(PARAM_ROLE + ".admin"));
            ROLE_STAFF = int.Parse(xmlRetriever.GetParameter(PARAM_ROLE + ".staff"));

            DELIVERY_SERVICE_PATH = xmlRetriever.GetParameter(PARAM_APPLICATION + ".deliveryService");

            USER_TYPE_ADMIN = int.Parse(xmlRetriever.GetParameter(PARAM_APPLICATION + ".userTypeAdmin"));
            USER_TYPE_SELLER = int.Parse(xmlRetriever.GetParameter(PARAM_APPLICATION + ".userTypeSeller"));
            USER_TYPE_BUYER = int.Parse(xmlRetriever.GetParameter(PARAM_APPLICATION + ".userTypeBuyer"));

            // A new list is created on each call, so a second call replaces the reference and
            // leaves any list a caller already holds unchanged.
            AUTH_APP_CONFIG_ID_LIST = new List<int> { 15, 3 };
            LOGGER_TOKEN = xmlRetriever.GetParameter(PARAM_LOGGER + ".token");
            LOGGER_SERVICE_PATH = xmlRetriever.GetParameter(PARAM_LOGGER + ".loggerservice");

            NORBERATESTER = xmlRetriever.GetParameter(PARAM_APPLICATION + ".norberatester");
            SEED_USER_PASSWORD = xmlRetriever.GetParameter(PARAM_APPLICATION + ".seedUserPassword");

            MEMBER_CARD_SECRETKEY = xmlRetriever.GetParameter(PARAM_MEMBER_CARD + ".secretkey");

            SWAGGERAUTH_SERVICE_PATH = xmlRetriever.GetParameter(PARAM_APPLICATION + ".swaggerauthService");

            SELLER_ANDRIOD_LINK_PATH = xmlRetriever.GetParameter(PARAM_APPLICATION + ".sellerandriodlink");

            DOWNLOAD_QRCODE_LINK_PATH = xmlRetriever.GetParameter(PARAM_APPLICATION + ".downloadqrcode");

            // The endpoint URLs are read last, as plain text, with no check that they form a valid
            // URI.
            MESSAGE_SMS_POH_URL = xmlRetriever.GetParameter(PARAM_MESSAGETEMPLATES_SMS_POH + ".url");
            MESSAGE_VMG_URL = xmlRetriever.GetParameter(PARAM_MESSAGETEMPLATES_SMS_VMG + ".url");
            CORE_API_PATH = xmlRetriever.GetParameter(PARAM_APPLICATION + ".coreApi");
            CORE_API_V2_PATH = xmlRetriever.GetParameter(PARAM_APPLICATION + ".coreApiV2");
            FCM_SEND_URL = xmlRetriever.GetParameter(PARAM_APPLICATION + ".fcmSendUrl");
        }
    }
}
