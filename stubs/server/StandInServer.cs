// Stand-in for the app's servers: its API (mobile.capture-host.example), its OCR service (ocr.capture-host.example) and Amazon S3.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ixreNia.Server
{
    /// <summary>
    /// One Kestrel host on loopback with two ports: the proxy port, where the app's requests to its fixed addresses arrive in
    /// absolute form (HTTP_PROXY), and the S3 port (AWS_ENDPOINT_URL_S3). Its data is data.json beside the program.
    /// </summary>
    public sealed partial class StandInServer : IDisposable
    {
        const string Api = "mobile.capture-host.example", Ocr = "ocr.capture-host.example", Site = "capture-host.example";
        static readonly JsonSerializerOptions Saida = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public int ProxyPort { get; private set; }
        public int S3Port { get; private set; }
        public string Storage { get; private set; }
        public string ProxyUrl => "http://127.0.0.1:" + ProxyPort;
        public string S3Url => "http://127.0.0.1:" + S3Port;
        WebApplication app;
        JsonNode data;

        /// <summary>Starts the server (port 0 = a free port; storage = the folder S3 keeps its objects in).</summary>
        public static StandInServer Start(int proxyPort = 0, int s3Port = 0, string storage = null)
        {
            var s = new StandInServer
            {
                ProxyPort = proxyPort == 0 ? PortaLivre() : proxyPort,
                S3Port = s3Port == 0 ? PortaLivre() : s3Port,
                Storage = Path.GetFullPath(storage ?? Path.Combine(Path.GetTempPath(), "ixreNia-s3")),
                data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))
            };
            Directory.CreateDirectory(s.Storage);
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(k => { k.Listen(IPAddress.Loopback, s.ProxyPort); k.Listen(IPAddress.Loopback, s.S3Port); });
            s.app = builder.Build();
            s.Rotas();
            s.app.StartAsync().GetAwaiter().GetResult();
            return s;
        }

        public void Dispose() => app.DisposeAsync().AsTask().GetAwaiter().GetResult();

        public static void Main(string[] args)
        {
            using var s = Start(args.Length > 0 ? int.Parse(args[0]) : 18080, args.Length > 1 ? int.Parse(args[1]) : 18081, args.Length > 2 ? args[2] : null);
            Console.WriteLine($"proxy {s.ProxyUrl}  s3 {s.S3Url}  storage {s.Storage}");
            s.app.WaitForShutdown();
        }

        static int PortaLivre()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int porta = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return porta;
        }

        void Rotas()
        {
            app.Use(async (c, next) =>
            {
                if (c.Connection.LocalPort == S3Port) await S3(c);
                // The proxy port tunnels nothing: the app's https try fails and its own retry comes over http.
                else if (HttpMethods.IsConnect(c.Request.Method)) c.Response.StatusCode = 405;
                else await next();
            });
            app.MapGet("/health", () => "OK").RequireHost(Api);
            app.MapMethods("/", new[] { "HEAD" }, () => Results.Ok()).RequireHost(Site);
            var api = app.MapGroup("/api/values").RequireHost(Api);
            api.MapPost("/lgn", async c =>
            {
                var f = await Form(c);
                var conta = data["contas"].AsArray().FirstOrDefault(a => string.Equals((string)a["chave"], c.Request.Headers["key"], StringComparison.OrdinalIgnoreCase));
                if (conta == null) await Responde(c, Envelope(null, "Chave de acesso inválida"));
                else if (Digitos(f["cnpj"]) != Digitos((string)conta["cnpj"])) await Responde(c, Envelope(null, "CNPJ não confere com a chave de acesso"));
                else await Responde(c, Envelope(new JsonArray(new JsonObject { ["cliente"] = (string)conta["cliente"], ["cnpjcliente"] = (string)conta["cnpj"], ["accessKey"] = (string)conta["accessKey"], ["secretKey"] = (string)conta["secretKey"] })));
            });
            api.MapPost("/documentos", c => DoCliente(c, "documentos", null));
            api.MapPost("/metadados", c => DoCliente(c, "metadados", "document_type_id"));
            api.MapPost("/listaocorrencias", c => DoCliente(c, "ocorrencias", "iddocumento"));
            api.MapPost("/getendereco", async c =>
            {
                var endereco = Cliente(c) == null ? null : data["ceps"][Digitos((await Form(c))["cep"])];
                // Unknown: exactly what the app's MensagensAPI.RegistroNaoExiste() serializes, which ConfirmaEndereco compares with.
                await Responde(c, endereco?.DeepClone() ?? JsonNode.Parse("{\"Resultado\":[{\"Return\":false,\"Msg\":\"Informacao Indisponivel\",\"Stat\":\"000\",\"httpstatus\":\"404\"}]}"));
            });
            app.MapPost("/public/canhoto", LeCanhoto).RequireHost(Ocr);
            // The phone's geocoding service (PHONE_GEOCODER): the coordinates of the CEP at the end of the address; none when unknown.
            app.MapGet("/geocoder", async c =>
            {
                string endereco = c.Request.Query["address"].ToString();
                var local = data["geocoder"][Digitos(endereco.Substring(endereco.LastIndexOf('-') + 1))];
                await Responde(c, local == null ? new JsonArray() : new JsonArray(local.DeepClone()));
            });
        }

        #region API
        JsonObject Cliente(HttpContext c) => data["clientes"][c.Request.Headers["orderid"].ToString()] as JsonObject;

        /// <summary>The client's list (documentos, metadados or ocorrencias), filtered by the document id the app sends (header or form "id").</summary>
        async Task DoCliente(HttpContext c, string lista, string campoId)
        {
            var cliente = Cliente(c);
            if (cliente == null) { await Responde(c, Envelope(null, "Cliente não encontrado")); return; }
            string id = campoId == null ? null : (string)(await Form(c))["id"] ?? (string)c.Request.Headers["id"];
            var itens = cliente[lista].AsArray().Where(i => id == null || i[campoId].ToString() == id).Select(i => i.DeepClone());
            await Responde(c, Envelope(new JsonArray(itens.ToArray())));
        }

        static JsonObject Envelope(JsonArray resultado, string erro = null) => new JsonObject
        {
            ["Status"] = erro == null ? new JsonObject { ["Retorno"] = "true" } : new JsonObject { ["Retorno"] = "false", ["Mensagem"] = erro },
            ["Resultado"] = resultado ?? new JsonArray()
        };

        static async Task<IFormCollection> Form(HttpContext c) => c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : FormCollection.Empty;

        static string Digitos(string s) => new string((s ?? "").Where(char.IsDigit).ToArray());

        static Task Responde(HttpContext c, JsonNode n)
        {
            c.Response.ContentType = "application/json; charset=utf-8";
            return c.Response.WriteAsync(n.ToJsonString(Saida));
        }
        #endregion

        #region OCR
        /// <summary>
        /// Reads the receipt with tesseract. The invoice number is the longest run of digits on the picture, dots between digits
        /// dropped (so "000.123.456" reads 000123456); the first such run wins a tie. None read: an empty numero_nota.
        /// </summary>
        async Task LeCanhoto(HttpContext c)
        {
            var arquivo = (await Form(c)).Files["file"];
            if (arquivo == null) { c.Response.StatusCode = 400; return; }
            byte[] imagem;
            using (var ms = new MemoryStream()) { await arquivo.CopyToAsync(ms); imagem = ms.ToArray(); }
            string caminho = Path.Combine(Path.GetTempPath(), "canhoto-" + Guid.NewGuid().ToString("N") + Path.GetExtension(arquivo.FileName));
            await File.WriteAllBytesAsync(caminho, imagem);
            string texto;
            try
            {
                var inicio = new ProcessStartInfo("tesseract", new[] { caminho, "stdout" }) { RedirectStandardOutput = true, RedirectStandardError = true };
                inicio.Environment["OMP_THREAD_LIMIT"] = "1"; // tesseract's OpenMP threads can stall here on some pictures
                var p = Process.Start(inicio);
                var saida = p.StandardOutput.ReadToEndAsync();
                await p.StandardError.ReadToEndAsync();
                await p.WaitForExitAsync();
                texto = await saida;
            }
            finally { File.Delete(caminho); }
            string numero = Regex.Matches(texto, @"\d+(?:\.\d+)*").Select(m => m.Value.Replace(".", "")).Aggregate("", (a, b) => b.Length > a.Length ? b : a);
            await Responde(c, new JsonObject { ["data"] = new JsonObject { ["numero_nota"] = numero, ["image"] = Convert.ToBase64String(imagem) } });
        }
        #endregion
    }
}
