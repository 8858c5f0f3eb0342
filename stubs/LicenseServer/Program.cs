// Stands in for the licence server (the OData device/licence feed): it listens on
// http://127.0.0.1:<RALVITRA_LICENSE_PORT, default 5080>/ and refuses every request with
// 401 Unauthorized and a short plain-text body, printing each request line to stdout.
// It runs until Ctrl+C, SIGTERM, or the end of stdin (stdin that is /dev/null is not watched,
// so it can run in the background).
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

var portSetting = Environment.GetEnvironmentVariable("RALVITRA_LICENSE_PORT");
var port = 5080;
if (!string.IsNullOrWhiteSpace(portSetting) && (!int.TryParse(portSetting.Trim(), out port) || port < 1 || port > 65535))
{
    Console.Error.WriteLine($"RALVITRA_LICENSE_PORT is not a port number: '{portSetting}'");
    return 2;
}

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
try { listener.Start(); }
catch (HttpListenerException e)
{
    Console.Error.WriteLine($"Cannot listen on 127.0.0.1:{port}: {e.Message}");
    return 1;
}

using var stop = new CancellationTokenSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Cancel(); };
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Cancel(); });
if (!StdinIsDevNull())
    new Thread(() => { try { while (Console.In.ReadLine() != null) { } } catch (IOException) { } stop.Cancel(); }) { IsBackground = true }.Start();

Console.WriteLine($"LicenseServer listening on http://127.0.0.1:{port}/");
var body = Encoding.UTF8.GetBytes("401 Unauthorized: no licence is granted by this server.\n");
while (!stop.IsCancellationRequested)
{
    HttpListenerContext context;
    try { context = await listener.GetContextAsync().WaitAsync(stop.Token); }
    catch (OperationCanceledException) { break; }
    catch (HttpListenerException) { if (stop.IsCancellationRequested) break; continue; }

    var request = context.Request;
    Console.WriteLine($"{request.HttpMethod} {request.RawUrl} HTTP/{request.ProtocolVersion}");
    try
    {
        var response = context.Response;
        response.StatusCode = (int)HttpStatusCode.Unauthorized;
        response.StatusDescription = "Unauthorized";
        response.ContentType = "text/plain; charset=utf-8";
        response.AddHeader("WWW-Authenticate", "Bearer realm=\"ralvitra-licence\"");
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
        response.Close();
    }
    catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException)
    {
        Console.Error.WriteLine($"Answer failed: {e.Message}"); // client went away
    }
}

listener.Close();
Console.WriteLine("LicenseServer stopped");
return 0;

static bool StdinIsDevNull()
{
    try { return new FileInfo("/proc/self/fd/0").LinkTarget == "/dev/null"; }
    catch (IOException) { return false; }
    catch (UnauthorizedAccessException) { return false; }
}
