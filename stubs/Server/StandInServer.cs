// Stand-in for the servers JalnoVan calls, on http://127.0.0.1:<port> (default 18080):
//   POST /erp/...               ERP service: answers the actions the program sends from data.json and the request
//   GET  /Ashx/SpeechHandler.ashx?text=..   speech service: a WAV of the text made by espeak-ng
//   ws   /push                  push host for remote print jobs and payment notices; POST /push sends its body to every listener
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp.Server;

public class StandInServer
{
    private readonly HttpServer _http;
    private readonly JObject _data;

    /// <summary>Print counts by "billType:billId".</summary>
    public readonly Dictionary<string, int> PrintCounts = new Dictionary<string, int>();
    /// <summary>Each ERP call as "path request".</summary>
    public readonly List<string> Calls = new List<string>();
    public readonly List<string> Spoken = new List<string>();

    public static void Main(string[] args)
    {
        var server = new StandInServer(args.Length > 0 ? int.Parse(args[0]) : 18080, args.Length > 1 ? args[1] : null);
        server.Start();
        Console.WriteLine("stand-in server on http://127.0.0.1:{0}", server._http.Port);
        Thread.Sleep(Timeout.Infinite);
    }

    public StandInServer(int port, string dataFile = null)
    {
        _data = JObject.Parse(File.ReadAllText(dataFile ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")));
        _http = new HttpServer(IPAddress.Loopback, port);
        _http.AddWebSocketService<WebSocketBehavior>("/push", () => new Listener());
        _http.OnGet += (s, e) =>
        {
            string text = e.Request.QueryString["text"];
            if (!e.Request.Url.AbsolutePath.EndsWith("/SpeechHandler.ashx") || string.IsNullOrEmpty(text))
            {
                e.Response.StatusCode = 404;
                e.Response.Close();
                return;
            }
            lock (Spoken) Spoken.Add(text);
            string wav = Path.GetTempFileName();
            Process.Start(new ProcessStartInfo("espeak-ng", "-v zh -w " + wav + " \"" + text.Replace("\"", "") + "\"") { UseShellExecute = false }).WaitForExit();
            Reply(e.Response, "audio/wav", File.ReadAllBytes(wav));
            File.Delete(wav);
        };
        _http.OnPost += (s, e) =>
        {
            string body = new StreamReader(e.Request.InputStream, Encoding.UTF8).ReadToEnd();
            if (e.Request.Url.AbsolutePath == "/push")
            {
                _http.WebSocketServices["/push"].Sessions.Broadcast(body);
                Reply(e.Response, "text/plain", Encoding.UTF8.GetBytes("sent"));
                return;
            }
            JObject request = JObject.Parse(body);
            lock (Calls) Calls.Add(e.Request.Url.AbsolutePath + " " + body);
            Reply(e.Response, "application/json", Encoding.UTF8.GetBytes(Answer(request.Value<string>("Action"), (JObject)request["Parameters"]).ToString()));
        };
    }

    public void Start() { _http.Start(); }
    public void Stop() { _http.Stop(); }

    private static void Reply(WebSocketSharp.Net.HttpListenerResponse response, string type, byte[] body)
    {
        response.ContentType = type;
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
        response.Close();
    }

    private static JObject Packet(int state, object items)
    {
        return new JObject { ["State"] = state, ["Items"] = JObject.FromObject(items) };
    }

    private JObject Answer(string action, JObject p)
    {
        Func<string, string> arg = key => p[key] == null ? "" : p[key].ToString();
        JObject doc;
        switch (action)
        {
            case "PrintAction.GetPrintInfo":
                return Document(_data["documents"].FirstOrDefault(d => (string)d["billType"] == arg("flag_id") && (string)d["billId"] == arg("doc_id")));
            case "PrintAction.GetPrintInfoByNewMethods":
                return Document(_data["documents"].FirstOrDefault(d => (string)d["billType"] == arg("billType") && (string)d["billId"] == arg("billId")));
            case "PrintAction.GetPrintInfoByNew":
                return Document(_data["documents"].FirstOrDefault(d => (string)d["moduleid"] == arg("moduleid") && (string)d["action"] == arg("action")));
            case "PrintAction.GetPrintStyleDetail":
                doc = (JObject)_data["documents"].FirstOrDefault(d => (string)d["billId"] == arg("rdlc_id"));
                return doc == null ? Packet(0, new { message = "模板不存在" }) : Packet(1, new { template = doc["template"] });
            case "PrintAction.UpdatePrintQty":
                string key = arg("billType") + ":" + arg("billId");
                lock (PrintCounts)
                {
                    PrintCounts[key] = (PrintCounts.ContainsKey(key) ? PrintCounts[key] : 0) + 1;
                    return Packet(1, new { qty = PrintCounts[key] });
                }
            case "AccountAction.GetPlatformDate":
                return Packet(1, new { date = (arg("utc") == "1" ? DateTime.UtcNow : DateTime.Now).ToString("yyyyMMddHHmmss") });
            case "AccountAction.CheckUserByToken":
                bool known = _data["users"].Any(u => (string)u["rentId"] == arg("rentId") && (string)u["chainId"] == arg("chainId") && (string)u["userId"] == arg("userId") && (string)u["token"] == arg("token"));
                return Packet(known ? 1 : 0, new { message = known ? "已登录" : "未登录" });
            case "CompanyAction.GetMacConfigInfoAll":
                return Packet(1, new { table = _data["macs"].Where(m => (string)m["rentid"] == arg("rentid") && (string)m["chainid"] == arg("chainid")) });
            default:
                return Packet(0, new { message = "未知的接口：" + action });
        }
    }

    private JObject Document(JToken doc)
    {
        if (doc == null)
        {
            return Packet(0, new { message = "单据不存在" });
        }
        return Packet(1, new { template = doc["template"], table = doc["rows"], billType = doc["billType"], billId = doc["billId"], message = doc["message"] });
    }

    private class Listener : WebSocketBehavior
    {
    }
}
