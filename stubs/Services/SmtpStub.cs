// Stands in for the mail server (settings Auth.emailMessges.host/port): SMTP on 127.0.0.1:2525 with EHLO,
// STARTTLS (certificate smtp-cert.pem / smtp-key.pem, for 127.0.0.1 and localhost), AUTH LOGIN/PLAIN,
// MAIL FROM, RCPT TO, DATA, RSET, NOOP, QUIT. Mail is accepted only after STARTTLS; AUTH is optional (the
// API's SmtpClient sets UseDefaultCredentials = true, which on .NET 10 sends no AUTH at all), User is then null.
// Each mail is kept (GET /_kept/mail) raw, with its Subject header and a decoded Body for single-part mail.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace Stubs;

public static class SmtpStub
{
    public static TcpListener Start(int port, Kept kept)
    {
        var pem = X509Certificate2.CreateFromPem(J.Resource("smtp-cert.pem"), J.Resource("smtp-key.pem"));
        var cert = X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); } catch { return; }
                _ = Task.Run(async () =>
                {
                    try { await Session(client, cert, kept); }
                    catch (Exception e) { Console.Error.WriteLine("smtp session ended: " + e.Message); }
                    finally { client.Dispose(); }
                });
            }
        });
        return listener;
    }

    private static async Task Session(TcpClient client, X509Certificate2 cert, Kept kept)
    {
        Stream stream = client.GetStream();
        StreamReader reader = null;
        StreamWriter writer = null;
        void Open()
        {
            reader = new StreamReader(stream, Encoding.UTF8, false, 4096, true);
            writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true) { NewLine = "\r\n", AutoFlush = true };
        }
        Open();
        bool tls = false;
        string user = null, from = null;
        var rcpt = new List<string>();
        async Task<string> Ask(string prompt) { await writer.WriteLineAsync(prompt); return await reader.ReadLineAsync(); }
        static string B64(string s) { try { return Encoding.UTF8.GetString(Convert.FromBase64String(s?.Trim() ?? "")); } catch { return null; } }
        static string Address(string arg) { var m = Regex.Match(arg, "<([^>]*)>"); return m.Success ? m.Groups[1].Value : arg.Split(':', 2).Last().Trim(); }

        await writer.WriteLineAsync("220 127.0.0.1 ESMTP stub ready");
        string line;
        while ((line = await reader.ReadLineAsync()) != null)
        {
            if (Environment.GetEnvironmentVariable("STUBS_SMTP_TRACE") != null) Console.WriteLine("smtp< " + line);
            var words = line.Split(' ', 2);
            string cmd = words[0].ToUpperInvariant(), arg = words.Length > 1 ? words[1] : "";
            switch (cmd)
            {
                case "EHLO":
                case "HELO":
                    // HELO gets the same multi-line extension list as EHLO, whereas RFC 5321
                    // answers HELO with a single 250 line that carries no extensions.
                    await writer.WriteAsync(tls ? "250-127.0.0.1\r\n250-AUTH LOGIN PLAIN\r\n250 8BITMIME\r\n"
                                                : "250-127.0.0.1\r\n250-STARTTLS\r\n250 8BITMIME\r\n");
                    break;
                case "STARTTLS":
                    if (tls) { await writer.WriteLineAsync("503 TLS already active"); break; }
                    await writer.WriteLineAsync("220 Ready to start TLS");
                    var ssl = new SslStream(stream, false);
                    await ssl.AuthenticateAsServerAsync(cert);
                    stream = ssl;
                    tls = true;
                    user = from = null;
                    rcpt.Clear();
                    Open();
                    break;
                case "AUTH":
                    if (!tls) { await writer.WriteLineAsync("538 Encryption required, send STARTTLS first"); break; }
                    var parts = arg.Split(' ', 2);
                    string name = null, password = null;
                    if (parts[0].Equals("LOGIN", StringComparison.OrdinalIgnoreCase))
                    {
                        // A client that cancels with a lone "*" fails base64 decoding here and
                        // gets 535, whereas RFC 4954 requires a 501 reply for a cancelled AUTH.
                        name = B64(parts.Length > 1 ? parts[1] : await Ask("334 VXNlcm5hbWU6"));
                        password = B64(await Ask("334 UGFzc3dvcmQ6"));
                    }
                    else if (parts[0].Equals("PLAIN", StringComparison.OrdinalIgnoreCase))
                    {
                        var plain = B64(parts.Length > 1 ? parts[1] : await Ask("334 "))?.Split('\0');
                        if (plain?.Length == 3) { name = plain[1]; password = plain[2]; }
                    }
                    else { await writer.WriteLineAsync("504 Unrecognized authentication type"); break; }
                    // Any non-empty name and password pass without an account check, and a second
                    // AUTH in the same session is accepted again, whereas RFC 4954 rejects any
                    // AUTH after a successful one with 503.
                    if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password)) { await writer.WriteLineAsync("535 Authentication failed"); break; }
                    user = name;
                    await writer.WriteLineAsync("235 2.7.0 Authentication successful");
                    break;
                case "MAIL":
                    if (!tls) { await writer.WriteLineAsync("530 Must issue a STARTTLS command first"); break; }
                    from = Address(arg);
                    rcpt.Clear();
                    await writer.WriteLineAsync("250 OK");
                    break;
                case "RCPT":
                    if (from == null) { await writer.WriteLineAsync("503 MAIL first"); break; }
                    rcpt.Add(Address(arg));
                    await writer.WriteLineAsync("250 OK");
                    break;
                case "DATA":
                    if (rcpt.Count == 0) { await writer.WriteLineAsync("503 RCPT first"); break; }
                    await writer.WriteLineAsync("354 End data with <CR><LF>.<CR><LF>");
                    var data = new StringBuilder();
                    while ((line = await reader.ReadLineAsync()) != null && line != ".")
                        data.Append(line.StartsWith('.') ? line[1..] : line).Append("\r\n");
                    var raw = data.ToString();
                    int n = kept.Add("mail", new { User = user, From = from, To = rcpt.ToList(), Subject = Header(raw, "Subject"), Body = Body(raw), Raw = raw });
                    await writer.WriteLineAsync($"250 OK queued as {n}");
                    from = null;
                    rcpt.Clear();
                    break;
                case "RSET": from = null; rcpt.Clear(); await writer.WriteLineAsync("250 OK"); break;
                case "NOOP": await writer.WriteLineAsync("250 OK"); break;
                case "QUIT": await writer.WriteLineAsync("221 Bye"); return;
                // Every command not listed above gets 502, whereas RFC 5321 keeps 500 for a
                // command that is not recognized at all and 502 for one that is recognized but not
                // implemented.
                default: await writer.WriteLineAsync("502 Command not implemented"); break;
            }
        }
    }

    private static string Header(string raw, string name)
    {
        var m = Regex.Match(raw.Split("\r\n\r\n", 2)[0], $"^{name}:[ \\t]*([^\\r\\n]*(?:\\r\\n[ \\t][^\\r\\n]*)*)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
        if (!m.Success) return null;
        var value = m.Groups[1].Value.Replace("\r\n", "").Trim();
        // Encoded words =?charset?B|Q?text?= (RFC 2047), as .NET writes non-ASCII subjects.
        return Regex.Replace(value, @"=\?([^?]+)\?([BbQq])\?([^?]*)\?=\s*", w =>
        {
            var enc = Encoding.GetEncoding(w.Groups[1].Value);
            return w.Groups[2].Value.ToUpperInvariant() == "B"
                ? enc.GetString(Convert.FromBase64String(w.Groups[3].Value))
                : QuotedPrintable(w.Groups[3].Value.Replace('_', ' '), enc);
        });
    }

    /// <summary>The body of single-part mail, undoing base64 or quoted-printable; null for multipart.</summary>
    private static string Body(string raw)
    {
        var split = raw.Split("\r\n\r\n", 2);
        if (split.Length < 2 || (Header(raw, "Content-Type") ?? "").StartsWith("multipart", StringComparison.OrdinalIgnoreCase)) return null;
        var charset = Regex.Match(Header(raw, "Content-Type") ?? "", "charset=\"?([^\";]+)", RegexOptions.IgnoreCase);
        var enc = charset.Success ? Encoding.GetEncoding(charset.Groups[1].Value) : Encoding.UTF8;
        var body = split[1].EndsWith("\r\n") ? split[1][..^2] : split[1];
        return (Header(raw, "Content-Transfer-Encoding") ?? "").Trim().ToLowerInvariant() switch
        {
            "base64" => enc.GetString(Convert.FromBase64String(body.Replace("\r\n", ""))),
            "quoted-printable" => QuotedPrintable(body, enc),
            _ => body
        };
    }

    private static string QuotedPrintable(string s, Encoding enc)
    {
        s = s.Replace("=\r\n", "");
        var bytes = new List<byte>();
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == '=' && i + 2 < s.Length && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2]))
            { bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16)); i += 2; }
            else bytes.AddRange(Encoding.UTF8.GetBytes(s[i].ToString()));
        }
        return enc.GetString(bytes.ToArray());
    }
}
