/*
 * Builds one JSON POST to AuthConst.FCM_SEND_URL, picks the credentials by isSeller, and returns
 * the raw reply body.
 */
using Auth.API.Const;
using Newtonsoft.Json;
using RestSharp;

namespace Auth.API.Helpers
{
    /// <summary>
    /// Sends a push through FCM to the receiver's topic, with the seller app's or the buyer app's
    /// key.
    /// </summary>
    public static class Notification
    {
        public static string SendFCMNotification(int receiverId, string title, string body, int relatedId, string imageUrl,
            int notificationType, int platform, bool isSeller, string tokenKeySeller, string senderIdSeller,
            string tokenKeyBuyer, string senderIdBuyer)
        {
            var client = new RestClient(AuthConst.FCM_SEND_URL);
            var request = new RestRequest(Method.POST);
            // isSeller chooses both the key and the sender id; for example, true sends "key=" +
            // tokenKeySeller and "id=" + senderIdSeller.
            request.AddHeader("Authorization", "key=" + (isSeller ? tokenKeySeller : tokenKeyBuyer));
            request.AddHeader("Sender", "id=" + (isSeller ? senderIdSeller : senderIdBuyer));
            // The target is the topic "/topics/" + receiverId, so receiverId 42 goes to
            // "/topics/42". The title, body and image form the visible notification, and
            // relatedId, notificationType and platform travel as data.
            request.AddParameter("application/json", JsonConvert.SerializeObject(new
            {
                to = "/topics/" + receiverId,
                notification = new { title, body, image = imageUrl },
                data = new { relatedId, notificationType, platform }
            }), ParameterType.RequestBody);
            // Returns the response content as-is; no status code is checked, so error bodies reach
            // the caller the same way as success bodies.
            return client.Execute(request).Content;
        }
    }
}
