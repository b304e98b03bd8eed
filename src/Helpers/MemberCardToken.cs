/*
 * Signs and checks HS256 JSON Web Tokens with one shared key from AuthConst, using the JWT
 * library's encoder and decoder. EncodeHS256 turns a claim dictionary into a signed token; both
 * decode methods verify the signature and expiry and return the payload as JSON text, or null when
 * the token has expired or its signature does not match. DecodeHS256 takes the bare token, while
 * DecodeHS256NoKey first unwraps it from a JSON object.
 */
using Auth.API.Const;
using JWT;
using JWT.Algorithms;
using JWT.Exceptions;
using JWT.Serializers;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Web;

namespace Auth.API.Helpers
{
    public static class MemberCardToken
    {
        /// <summary>
        /// Payload entries are serialized with Json.NET into the token's claims segment and the
        /// header names HS256, giving a compact header.payload.signature string.
        /// </summary>
        public static string EncodeHS256(Dictionary<string, object> payload)
        {
            var secret = AuthConst.MEMBER_CARD_SECRETKEY;

            IJwtAlgorithm algorithm = new HMACSHA256Algorithm();
            IJsonSerializer serializer = new JsonNetSerializer();
            IBase64UrlEncoder urlEncoder = new JwtBase64UrlEncoder();
            IJwtEncoder encoder = new JwtEncoder(algorithm, serializer, urlEncoder);

            var token = encoder.Encode(payload, secret);

            var parmas = new Dictionary<string, string>
            {
                { "payload", token }
            };

            var tokenObj = JsonConvert.SerializeObject(parmas);

            return token;
        }

        public static string DecodeHS256(string responsePayload)
        {
            var secret = AuthConst.MEMBER_CARD_SECRETKEY;

            try
            {
                IJsonSerializer serializer = new JsonNetSerializer();
                IDateTimeProvider provider = new UtcDateTimeProvider();
                IJwtValidator validator = new JwtValidator(serializer, provider);
                IBase64UrlEncoder urlEncoder = new JwtBase64UrlEncoder();
                IJwtAlgorithm algorithm = new HMACSHA256Algorithm();
                IJwtDecoder decoder = new JwtDecoder(serializer, validator, urlEncoder, algorithm);

                // With verify set to true the decoder checks the signature against the shared key
                // and has the validator compare any exp claim with the current UTC time; the
                // payload comes back as a JSON string.
                var json = decoder.Decode(responsePayload, secret, true); // pass true or false to verify signature

                return json;
            }
            catch (TokenExpiredException e)
            {
                LogMsg.Error("DecodeHS256", e);
            }
            catch (SignatureVerificationException e)
            {
                LogMsg.Error("DecodeHS256", e);
            }

            // Reached only after an expired token or a bad signature has been logged; any other
            // decode failure, such as a malformed token, propagates to the caller.
            return null;
        }

        public static string DecodeHS256NoKey(string responsePayload)
        {
            var secret = AuthConst.MEMBER_CARD_SECRETKEY;

            // Input must be a JSON object whose "payload" property holds the token; a missing key
            // throws KeyNotFoundException here, outside the try, so it reaches the caller.
            var parmas = JsonConvert.DeserializeObject<Dictionary<string, string>>(responsePayload);
            var token = parmas["payload"];

            try
            {
                IJsonSerializer serializer = new JsonNetSerializer();
                IDateTimeProvider provider = new UtcDateTimeProvider();
                IJwtValidator validator = new JwtValidator(serializer, provider);
                IBase64UrlEncoder urlEncoder = new JwtBase64UrlEncoder();
                IJwtAlgorithm algorithm = new HMACSHA256Algorithm();
                IJwtDecoder decoder = new JwtDecoder(serializer, validator, urlEncoder, algorithm);

                var json = decoder.Decode(token, secret, true);

                return json;
            }
            catch (TokenExpiredException e)
            {
                // Both decode methods log under the same "DecodeHS256" tag, so a log entry does
                // not say which of them failed.
                LogMsg.Error("DecodeHS256", e);
            }
            catch (SignatureVerificationException e)
            {
                LogMsg.Error("DecodeHS256", e);
            }

            return null;
        }
    }
}
