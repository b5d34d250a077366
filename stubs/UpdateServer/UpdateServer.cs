// Stand-in for the update and registration API server that the installer talks to (it cannot be
// had here): serves the routes of the installer's Refit interfaces on 127.0.0.1, from a folder of
// packages laid out as PACKAGES/RUNTIME-ID/PRODUCT-VERSION.zip.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace UpdateServer;

public sealed class UpdateServer : IDisposable
{
    private readonly HttpListener _Listener = new HttpListener();
    private readonly string _Packages;

    public UpdateServer(int port, string packages)
    {
        _Packages = packages;
        _Listener.Prefixes.Add($"http://127.0.0.1:{port}/");
    }

    /// <summary>Each unregister received, as its JSON body.</summary>
    public ConcurrentQueue<string> Unregistered { get; } = new ConcurrentQueue<string>();

    public static async Task Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: UpdateServer PORT PACKAGES-FOLDER");
            Environment.Exit(2);
        }
        using var server = new UpdateServer(int.Parse(args[0]), args[1]);
        server.Start();
        Console.WriteLine($"Update server on http://127.0.0.1:{args[0]}/ serving {Path.GetFullPath(args[1])}");
        await Task.Delay(-1);
    }

    public void Start()
    {
        _Listener.Start();
        _ = Task.Run(async () =>
        {
            while (_Listener.IsListening)
            {
                try
                {
                    var context = await _Listener.GetContextAsync();
                    _ = Task.Run(() => Handle(context));
                }
                catch (Exception) when (!_Listener.IsListening)
                {
                }
            }
        });
    }

    private record Package(string File, Version Version, Guid Id, string Sha1);

    /// <summary>The packages of one runtime id and product; the id is the first half of the file's SHA1.</summary>
    private Package[] Packages(string rid, string product) =>
        Directory.Exists(Path.Combine(_Packages, rid ?? ""))
            ? Directory.GetFiles(Path.Combine(_Packages, rid), "*.zip")
                .Select(file => (file, match: Regex.Match(Path.GetFileName(file), @"^(.+)-(\d+(\.\d+){1,3})\.zip$")))
                .Where(p => p.match.Success && (product == null || p.match.Groups[1].Value == product))
                .Select(p =>
                {
                    var sha1 = SHA1.HashData(File.ReadAllBytes(p.file));
                    return new Package(p.file, Version.Parse(p.match.Groups[2].Value), new Guid(sha1.AsSpan(0, 16)), Convert.ToHexString(sha1));
                })
                .ToArray()
            : Array.Empty<Package>();

    private async Task Handle(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        var query = request.QueryString;
        Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery}");
        try
        {
            var download = Regex.Match(request.Url.AbsolutePath, "^/api/v1.1/update/download/([0-9a-fA-F-]{36})$");
            if (request.HttpMethod == "GET" && request.Url.AbsolutePath == "/api/v1.1/update/latest")
            {
                var current = new Version(int.Parse(query["major"] ?? "0"), int.Parse(query["minor"] ?? "0"), int.Parse(query["build"] ?? "0"), int.Parse(query["revision"] ?? "0"));
                var latest = Packages(query["buildRuntimeId"], query["product"]).Where(p => p.Version > current).MaxBy(p => p.Version);
                if (latest == null)
                {
                    response.StatusCode = 404;
                    return;
                }
                response.ContentType = "application/json";
                await JsonSerializer.SerializeAsync(response.OutputStream, new { latestVersion = latest.Version.ToString(), latestVersionID = latest.Id, sha1Hash = latest.Sha1 });
            }
            else if (request.HttpMethod == "GET" && download.Success)
            {
                var id = Guid.Parse(download.Groups[1].Value);
                var package = Directory.Exists(_Packages)
                    ? Directory.GetDirectories(_Packages).SelectMany(rid => Packages(Path.GetFileName(rid), null)).FirstOrDefault(p => p.Id == id)
                    : null;
                if (package == null)
                {
                    response.StatusCode = 404;
                    return;
                }
                response.ContentType = "application/zip";
                await using var file = File.OpenRead(package.File);
                await file.CopyToAsync(response.OutputStream);
            }
            else if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/api/v1.1/instance/unregister")
            {
                using var reader = new StreamReader(request.InputStream);
                var body = await reader.ReadToEndAsync();
                Unregistered.Enqueue(body);
                Console.WriteLine($"Unregistered {body}");
            }
            else
            {
                response.StatusCode = 404;
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e);
            response.StatusCode = 500;
        }
        finally
        {
            response.Close();
        }
    }

    public void Dispose()
    {
        _Listener.Close();
    }
}
