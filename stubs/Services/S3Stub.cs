// Stands in for Amazon S3 (path-style requests from the AWS SDK pointed here by AWS_ENDPOINT_URL_S3)
// and for the public image host in front of it: PUT, GET, HEAD, DELETE /{bucket}/{key}, stored as files
// under <data>/s3/<bucket>/<key>; GET/HEAD /_public/{key} finds the key in whichever bucket holds it.
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Net.Http.Headers;

namespace Stubs;

public static class S3Stub
{
    public static void Map(WebApplication app, string root)
    {
        root = Path.GetFullPath(root);
        string FileOf(string bucket, string key)
        {
            var path = Path.GetFullPath(Path.Combine(root, bucket, key ?? ""));
            return path.StartsWith(root + Path.DirectorySeparatorChar) && !string.IsNullOrEmpty(key) ? path : null;
        }

        // Every request is served with no check of the AWS signature or credentials, whereas S3
        // refuses an unsigned or wrongly signed request to a private bucket with 403.
        app.MapPut("/{bucket}/{**key}", async (HttpContext c, string bucket, string key) =>
        {
            var path = FileOf(bucket, key);
            if (path == null) return Error(400, "InvalidArgument", key);
            var ms = new MemoryStream();
            await c.Request.Body.CopyToAsync(ms);
            var body = ms.ToArray();
            string encoding = c.Request.Headers.ContentEncoding;
            string sha = c.Request.Headers["x-amz-content-sha256"];
            // Chunk signatures and trailing checksums are dropped here without being checked,
            // whereas S3 verifies each one and rejects the upload when one does not match.
            if ((encoding ?? "").Contains("aws-chunked") || (sha ?? "").StartsWith("STREAMING-")) body = Dechunk(body);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            await File.WriteAllBytesAsync(path, body);
            c.Response.Headers.ETag = ETag(body);
            return Results.Ok();
        });
        app.MapMethods("/{bucket}/{**key}", new[] { "GET", "HEAD" }, (string bucket, string key) => Serve(FileOf(bucket, key), key));
        app.MapMethods("/_public/{**key}", new[] { "GET", "HEAD" }, (string key) =>
            Serve(Directory.Exists(root)
                ? Directory.GetDirectories(root).Select(d => FileOf(Path.GetFileName(d), key))
                    .Where(File.Exists).OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault()
                : null, key));
        app.MapDelete("/{bucket}/{**key}", (string bucket, string key) =>
        {
            var path = FileOf(bucket, key);
            if (path != null && File.Exists(path)) File.Delete(path);
            return Results.NoContent();
        });
    }

    /// <summary>Every stored object: bucket, key and size.</summary>
    public static List<object> List(string dataFolder)
    {
        var root = Path.Combine(Path.GetFullPath(dataFolder), "s3");
        if (!Directory.Exists(root)) return new List<object>();
        return Directory.GetFiles(root, "*", SearchOption.AllDirectories).Select(f =>
        {
            var rel = Path.GetRelativePath(root, f).Replace('\\', '/');
            var cut = rel.IndexOf('/');
            return (object)new { Bucket = rel[..cut], Key = rel[(cut + 1)..], Size = new FileInfo(f).Length };
        }).ToList();
    }

    private static IResult Serve(string path, string key)
    {
        if (path == null || !File.Exists(path)) return Error(404, "NoSuchKey", key);
        new FileExtensionContentTypeProvider().TryGetContentType(path, out var type);
        return Results.File(path, type ?? "application/octet-stream", lastModified: File.GetLastWriteTimeUtc(path),
            entityTag: new EntityTagHeaderValue(ETag(File.ReadAllBytes(path))));
    }

    private static IResult Error(int status, string code, string key) => Results.Text(
        $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><Error><Code>{code}</Code><Key>{System.Security.SecurityElement.Escape(key)}</Key></Error>",
        "application/xml", Encoding.UTF8, status);

    private static string ETag(byte[] body) => "\"" + Convert.ToHexStringLower(MD5.HashData(body)) + "\"";

    /// <summary>
    /// Undoes the aws-chunked framing: "hex-size[;chunk-signature=..]\r\n bytes \r\n" repeated, ending
    /// with a zero-size chunk and optional trailers (checksums), which are dropped.
    /// </summary>
    private static byte[] Dechunk(byte[] b)
    {
        var output = new MemoryStream();
        int i = 0;
        while (i < b.Length)
        {
            int eol = i;
            while (eol + 1 < b.Length && !(b[eol] == '\r' && b[eol + 1] == '\n')) eol++;
            var size = Convert.ToInt32(Encoding.ASCII.GetString(b, i, eol - i).Split(';')[0].Trim(), 16);
            i = eol + 2;
            if (size == 0) break;
            output.Write(b, i, size);
            i += size + 2;
        }
        return output.ToArray();
    }
}
