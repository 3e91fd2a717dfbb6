// Stand-in for the driver-file store server, on loopback. Not the real store: it serves the
// description sets in its Data folder (Data/<line>/<device system>/*.xml), each zipped and encrypted
// for the public key that the client id sent, in the layout the configurator's SecureService writes:
// AES IV, key length (2 bytes), the AES key encrypted with RSA (PKCS#1), then the AES-CBC data.
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace StoreServer;

public class Server : IDisposable
{
    public const string StoreName = "ECL-3R";
    private readonly HttpListener _listener = new();
    private readonly Dictionary<string, string> _keys = new();

    public string DataDir { get; }
    public int Port { get; private set; }
    public Action<string> Log { get; set; } = _ => { };

    public Server(string dataDir = null)
    {
        DataDir = dataDir ?? Path.Combine(AppContext.BaseDirectory, "Data");
    }

    /// <summary>Listens on 127.0.0.1 at the port (0: a free one).</summary>
    public Server Start(int port = 0)
    {
        if (port == 0)
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        Port = port;
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Prefixes.Add($"http://localhost:{port}/");
        _listener.Start();
        _ = Task.Run(Loop);
        return this;
    }

    private async Task Loop()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            try { Handle(ctx); }
            catch (Exception e) { Reply(ctx, 500, e.Message); }
        }
    }

    private void Handle(HttpListenerContext ctx)
    {
        var parts = ctx.Request.Url!.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
        Log($"{ctx.Request.HttpMethod} {ctx.Request.Url.AbsolutePath}");
        var id = parts.Length > 1 ? parts[1] : null;
        switch (parts[0])
        {
            case "KeepAlive":
                Reply(ctx, 200, "");
                return;
            case "SetKey" when id != null && ctx.Request.HttpMethod == "POST":
                using (var reader = new StreamReader(ctx.Request.InputStream))
                {
                    var key = JsonDocument.Parse(reader.ReadToEnd()).RootElement.GetProperty("PublicKey").GetString();
                    lock (_keys) _keys[id] = key;
                }
                Reply(ctx, 200, "");
                return;
            case "GetStoreList" when parts.Length == 3:
                if (!HasKey(id, ctx)) return;
                Reply(ctx, 200, JsonSerializer.Serialize(new
                {
                    Store = Sets(parts[2], null).Select(d => new { Name = Path.GetFileName(d), ChangeTS = Directory.GetFiles(d).Max(File.GetLastWriteTimeUtc) })
                }));
                return;
            case "GetStore" when parts.Length >= 3:
                if (!HasKey(id, ctx)) return;
                string publicKey;
                lock (_keys) publicKey = _keys[id];
                Reply(ctx, 200, JsonSerializer.Serialize(new
                {
                    Store = Sets(parts[2], parts.Length > 3 && parts[3] != "" ? parts[3] : null).Select(d => new
                    {
                        Name = Path.GetFileName(d),
                        Type = ".zip.lbin",
                        StoreName,
                        Data = Convert.ToBase64String(Encrypt(Zip(d), publicKey))
                    })
                }));
                return;
            default:
                Reply(ctx, 404, "");
                return;
        }
    }

    private bool HasKey(string id, HttpListenerContext ctx)
    {
        lock (_keys)
            if (_keys.ContainsKey(id)) return true;
        Reply(ctx, 404, "");
        return false;
    }

    private IEnumerable<string> Sets(string line, string deviceSystem)
    {
        var dir = Path.Combine(DataDir, line);
        if (!Directory.Exists(dir)) return Enumerable.Empty<string>();
        return Directory.GetDirectories(dir).Where(d => deviceSystem == null || Path.GetFileName(d) == deviceSystem).OrderBy(d => d);
    }

    /// <summary>The set's files as one zip: &lt;sys&gt;.xml, &lt;sys&gt;_conf.xml, ...</summary>
    public static byte[] Zip(string setDir)
    {
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
            foreach (var file in Directory.GetFiles(setDir))
                zip.CreateEntryFromFile(file, Path.GetFileName(file));
        return ms.ToArray();
    }

    public static byte[] Encrypt(byte[] data, string publicKeyPem)
    {
        using var aes = Aes.Create();
        using var rsa = RSA.Create();
        rsa.ImportFromPem(publicKeyPem);
        var key = rsa.Encrypt(aes.Key, RSAEncryptionPadding.Pkcs1);
        using var ms = new MemoryStream();
        ms.Write(aes.IV);
        ms.Write(BitConverter.GetBytes((ushort)key.Length));
        ms.Write(key);
        ms.Write(aes.EncryptCbc(data, aes.IV));
        return ms.ToArray();
    }

    private static void Reply(HttpListenerContext ctx, int code, string body)
    {
        ctx.Response.StatusCode = code;
        var bytes = Encoding.UTF8.GetBytes(body);
        ctx.Response.ContentType = "application/json";
        ctx.Response.OutputStream.Write(bytes);
        ctx.Response.Close();
    }

    public void Dispose()
    {
        if (_listener.IsListening) _listener.Stop();
        _listener.Close();
    }
}
