// Stands in for the SMS gateways: SMSPoh (POST /smspoh/api/v2/send, bearer key, JSON {to, message, sender})
// and VMG (POST /vmg/api/SMSBrandname/SendSMS with a "token" header and JSON {to, from, message, ...};
// GET /vmg/api/VMGAPI.asmx/BulkSendSms?msisdn&alias&message&authenticateUser&authenticatePass).
// Each message is kept (GET /_kept/sms) and the answer is built from it.
namespace Stubs;

public static class SmsStub
{
    public static void Map(WebApplication app, Kept kept)
    {
        app.MapPost("/smspoh/api/v2/send", async (HttpRequest req) =>
        {
            var key = J.Bearer(req);
            if (key == null) return Results.Json(new { status = false, message = "Unauthorized" }, statusCode: 401);
            var b = await J.Body(req);
            string to = J.Str(b?["to"]), message = J.Str(b?["message"]), sender = J.Str(b?["sender"]);
            if (string.IsNullOrEmpty(to) || string.IsNullOrEmpty(message))
                return Results.Json(new { status = false, message = "to and message are required" }, statusCode: 422);
            int id = kept.Add("sms", new { Gateway = "SMSPoh", To = to, From = sender, Message = message, Key = key });
            // The part count divides by 160 or 70 for every part, whereas concatenated SMS carry
            // 153 GSM-7 or 67 UCS-2 characters per part, so 320 ASCII characters count as 2 parts
            // here but need 3 on the network.
            return Results.Json(new { status = true, data = new { messages = new[] { new { id, to, sender, message, parts = Parts(message) } } } });
        });
        app.MapPost("/vmg/api/SMSBrandname/SendSMS", async (HttpRequest req) =>
        {
            string token = req.Headers["token"];
            if (string.IsNullOrEmpty(token)) return Results.Json(new { errorCode = 401, errorMessage = "token missing" }, statusCode: 401);
            var b = await J.Body(req);
            string to = J.Str(b?["to"]), from = J.Str(b?["from"]), message = J.Str(b?["message"]);
            if (string.IsNullOrEmpty(to) || string.IsNullOrEmpty(message))
                return Results.Json(new { errorCode = 101, errorMessage = "to and message are required" });
            int id = kept.Add("sms", new { Gateway = "VMG", To = to, From = from, Message = message, Key = token });
            return Results.Json(new { errorCode = 0, errorMessage = "", sendMessage = new { to, from, message }, referentId = id, parts = Parts(message) });
        });
        app.MapGet("/vmg/api/VMGAPI.asmx/BulkSendSms", (string msisdn, string alias, string message, string authenticateUser, string authenticatePass) =>
        {
            if (string.IsNullOrEmpty(authenticateUser) || string.IsNullOrEmpty(authenticatePass))
                return Results.Text("<BulkSendSmsResult><error_code>-1</error_code><error_detail>Authenticate failed</error_detail></BulkSendSmsResult>", "text/xml");
            int id = kept.Add("sms", new { Gateway = "VMG-Bulk", To = msisdn, From = alias, Message = message, Key = authenticateUser });
            return Results.Text($"<BulkSendSmsResult><error_code>0</error_code><error_detail>{Parts(message)} part(s) to {System.Security.SecurityElement.Escape(msisdn)}</error_detail><messageId>{id}</messageId></BulkSendSmsResult>", "text/xml");
        });
    }

    /// <summary>SMS parts: 160 characters a part for plain ASCII, 70 otherwise.</summary>
    private static int Parts(string message) =>
        Math.Max(1, (int)Math.Ceiling(message.Length / (message.All(c => c < 128) ? 160.0 : 70.0)));
}
