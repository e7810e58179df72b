// Stand-in for the network-lock web service that ApiClient calls: a small HttpListener program on
// 127.0.0.1. It answers GET requests with plain text, from records kept in memory and seeded from
// records.txt beside it. Usage: NetLockServer.exe PORT
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

public class NetLockServer
{
    private sealed class Record
    {
        public string Id;
        public string Key;
        public bool InUse;
        public string Client;
    }

    private readonly Dictionary<string, List<Record>> recordsByWid = new Dictionary<string, List<Record>>();
    private readonly HttpListener listener = new HttpListener();

    public NetLockServer(int port)
    {
        string seed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "records.txt");
        foreach (string line in File.ReadAllLines(seed))
        {
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }

            string[] fields = line.Split(';');
            if (!recordsByWid.TryGetValue(fields[0], out List<Record> records))
            {
                records = recordsByWid[fields[0]] = new List<Record>();
            }
            records.Add(new Record { Id = fields[1], Key = fields[2], InUse = fields[3] == "true", Client = fields[4] });
        }
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
    }

    public static void Main(string[] args)
    {
        int port = int.Parse(args[0]);
        new NetLockServer(port).Start();
        Console.WriteLine("Listening on http://127.0.0.1:" + port + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        listener.Close();
    }

    private void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }

            byte[] body = Encoding.UTF8.GetBytes(Answer(ParseQuery(context.Request.Url.Query)));
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    private static Dictionary<string, string> ParseQuery(string query)
    {
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (string part in query.TrimStart('?').Split('&'))
        {
            int equals = part.IndexOf('=');
            if (equals > 0)
            {
                values[part.Substring(0, equals)] = Uri.UnescapeDataString(part.Substring(equals + 1).Replace('+', ' '));
            }
        }
        return values;
    }

    private string Answer(Dictionary<string, string> query)
    {
        string Value(string name) => query.TryGetValue(name, out string value) ? value : "";

        lock (recordsByWid)
        {
            if (!recordsByWid.TryGetValue(Value("WID"), out List<Record> records))
            {
                return "invailid";
            }

            Record record = records.FirstOrDefault(r => r.Id == Value("ID"));
            switch (Value("OP").ToLowerInvariant())
            {
                case "list":
                    var list = new StringBuilder();
                    foreach (Record r in records.Where(r => r.Client.Contains(Value("Client"))))
                    {
                        list.Append(r.Id + ";" + r.Key + ";" + (r.InUse ? "true" : "false") + ";" + r.Client + ";");
                    }
                    return list.ToString();
                case "add":
                    if (record != null)
                    {
                        return "HAVES";
                    }
                    records.Add(new Record { Id = Value("ID"), Key = Value("Key"), InUse = true, Client = Value("Client") });
                    return "OK";
                case "edit":
                    if (record == null)
                    {
                        return "NOTFOUND";
                    }
                    if (record.Key == Value("Key"))
                    {
                        return "HAVES";
                    }
                    record.Key = Value("Key");
                    record.Client = Value("Client");
                    return "OK";
                case "del":
                    return record != null && records.Remove(record) ? "OK" : "NOTFOUND";
                default:
                    return "BADOP";
            }
        }
    }
}
