// Stand-in for Amazon S3, path style (/bucket/key): PUT, HEAD and GET of objects, kept in a folder.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace ixreNia.Server
{
    public sealed partial class StandInServer
    {
        async Task S3(HttpContext c)
        {
            // SigV4: the key id of the Credential must be an account's S3 access key.
            var chave = Regex.Match(c.Request.Headers.Authorization.ToString(), @"Credential=([^/,\s]+)/").Groups[1].Value;
            // Only the key id in Credential is checked and the SigV4 signature is never verified,
            // unlike S3, which rejects a request whose signature does not match.
            if (!data["contas"].AsArray().Any(a => (string)a["accessKey"] == chave)) { await Erro(c, 403, "InvalidAccessKeyId"); return; }
            var partes = c.Request.Path.Value.TrimStart('/').Split('/', 2);
            string balde = partes[0], key = partes.Length > 1 ? partes[1] : "";
            string pastaBalde = Path.Combine(Storage, balde), arquivo = Path.GetFullPath(Path.Combine(pastaBalde, key));
            if (balde.Length == 0 || !arquivo.StartsWith(Storage + Path.DirectorySeparatorChar)) { await Erro(c, 400, "InvalidRequest"); return; }

            // Every method other than PUT is served as a read, so a DELETE removes nothing. A
            // missing bucket also gives NoSuchKey, while S3 deletes the object on DELETE and
            // answers NoSuchBucket when the bucket is missing.
            if (HttpMethods.IsPut(c.Request.Method))
            {
                using var ms = new MemoryStream();
                await c.Request.Body.CopyToAsync(ms);
                Directory.CreateDirectory(key.Length == 0 ? pastaBalde : Path.GetDirectoryName(arquivo));
                if (key.Length == 0) return;
                bool chunked = c.Request.Headers.ContentEncoding.ToString().Contains("aws-chunked") || c.Request.Headers["x-amz-content-sha256"].ToString().StartsWith("STREAMING-");
                var corpo = chunked ? DesfazChunks(ms.ToArray()) : ms.ToArray();
                await File.WriteAllBytesAsync(arquivo, corpo);
                c.Response.Headers.ETag = Etag(corpo);
            }
            else if (!File.Exists(arquivo)) await Erro(c, 404, "NoSuchKey");
            else
            {
                var corpo = await File.ReadAllBytesAsync(arquivo);
                c.Response.Headers.ETag = Etag(corpo);
                c.Response.Headers.LastModified = File.GetLastWriteTimeUtc(arquivo).ToString("R");
                c.Response.ContentType = "application/octet-stream";
                c.Response.ContentLength = corpo.Length;
                if (HttpMethods.IsGet(c.Request.Method)) await c.Response.Body.WriteAsync(corpo);
            }
        }

        static Task Erro(HttpContext c, int status, string codigo)
        {
            c.Response.StatusCode = status;
            if (HttpMethods.IsHead(c.Request.Method)) return Task.CompletedTask;
            c.Response.ContentType = "application/xml";
            return c.Response.WriteAsync(new XElement("Error", new XElement("Code", codigo), new XElement("Message", codigo)).ToString(SaveOptions.DisableFormatting));
        }

        static string Etag(byte[] corpo) => "\"" + Convert.ToHexString(MD5.HashData(corpo)).ToLowerInvariant() + "\"";

        /// <summary>Decodes an aws-chunked body: "hex-size[;chunk-signature=...]\r\n data \r\n" until the 0-size chunk (trailers after it ignored).</summary>
        static byte[] DesfazChunks(byte[] b)
        {
            var saida = new MemoryStream();
            int i = 0;
            while (i < b.Length)
            {
                int fim = i;
                while (fim + 1 < b.Length && !(b[fim] == '\r' && b[fim + 1] == '\n')) fim++;
                int tamanho = Convert.ToInt32(Encoding.ASCII.GetString(b, i, fim - i).Split(';')[0].Trim(), 16);
                if (tamanho == 0) break;
                saida.Write(b, fim + 2, tamanho);
                i = fim + 2 + tamanho + 2;
            }
            return saida.ToArray();
        }
    }
}
