using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

/// <summary>
/// The network-lock web service stand-in on a free port, with ApiClient pointed at it.
/// </summary>
public sealed class Server : IDisposable
{
    private readonly NetLockServer server;

    public string Url { get; }

    public Server()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        server = new NetLockServer(port);
        server.Start();
        ApiClient.BaseUrl = Url;
    }

    /// <summary>
    /// The raw list reply for the Web ID, asked without the program's code.
    /// </summary>
    public string List(string webId)
    {
        using (var client = new WebClient { Encoding = Encoding.UTF8 })
        {
            return client.DownloadString(Url + "?OP=list&Client=&WID=" + webId);
        }
    }

    public void Dispose()
    {
        server.Stop();
    }
}
