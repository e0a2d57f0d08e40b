using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Client.BELROBEX;
using Xunit;

/// <summary>The page's jobs, through JalnoVan's own WebSocket service as Program starts it.</summary>
[Collection("app")]
public class ServiceTests
{
    private readonly App app;

    public ServiceTests(App app)
    {
        this.app = app;
    }

    [Fact]
    public void UnknownActionAnswersSuccessAndEmptyFieldsGetNoAnswer()
    {
        using (Page page = new Page())
        {
            // An action with no job of its own, here hello, still answers success.
            Assert.Equal("success", page.Ask("{'action':'hello','datas':'x'}"));
            // An empty action or empty datas gets no reply. The 2 s wait keeps the test short, and
            // a late reply would be read by the next Receive.
            Assert.Null(page.Ask("{'action':'','datas':'x'}", 2));
            Assert.Null(page.Ask("{'action':'hello','datas':''}", 2));
        }
    }

    [Fact]
    public void IdentityActionsAnswerThisMachinesMacAndIp()
    {
        string mac = new Client.BELROBEX.Cmd.MacHelper().GetFirstMacAddress();
        string ip = Client.BELROBEX.Cmd.MacHelper.GetFirstIPAddress();
        // Six upper-case hex pairs joined by dashes, for example 02-FC-00-00-00-01.
        Assert.Matches("^([0-9A-F]{2}-){5}[0-9A-F]{2}$", mac);
        Assert.NotEqual("127.0.0.1", ip);
        // The service must not be reachable on the LAN address; Page reaches it only through
        // 127.0.0.1.
        Assert.ThrowsAny<Exception>(() => new System.Net.WebSockets.ClientWebSocket().ConnectAsync(new Uri("ws://" + ip + ":16660"), System.Threading.CancellationToken.None).Wait());
        using (Page page = new Page())
        {
            // MAC and LANIP answer with the bare value. The CURRENT forms wrap it in single-quoted
            // JSON with the action in lower case.
            Assert.Equal(mac, page.Ask("{'action':'MAC','datas':'x'}"));
            Assert.Equal(ip, page.Ask("{'action':'LANIP','datas':'x'}"));
            Assert.Equal("{'action':'currentmac','mac':'" + mac + "'}", page.Ask("{'action':'CURRENTMAC','datas':'x'}"));
            Assert.Equal("{'action':'currentlanip','lanip':'" + ip + "'}", page.Ask("{'action':'CURRENTLANIP','datas':'x'}"));
        }
    }

    [Fact]
    public void HeartbeatWithXidSetsLoginContextAndXidZeroChangesNothing()
    {
        using (Page page = new Page())
        {
            Heartbeat(page, 1, 2, 3, "tok-3");
            // xid 0 with other ids must leave the context alone. HEARTBEAT gets no reply, so the
            // hello below is what the test waits on before reading the context.
            page.Send("{'action':'HEARTBEAT','datas':'x','xid':'0','rid':'OQ==','cid':'OQ==','uid':'9','tt':'t'}");
            Assert.Equal("success", page.Ask("{'action':'hello','datas':'x'}"));
            Assert.Equal(new[] { 1, 2, 3 }, new[] { AppUtil.RentId, AppUtil.ChainId, AppUtil.ErpUserId });
        }
    }

    internal static void Heartbeat(Page page, int rent, int chain, int user, string token)
    {
        // rid and cid are sent as Base64 of the number's text and uid as plain text; for example,
        // rent 1 goes as Base64 of "1".
        Func<int, string> encode = i => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(i.ToString()));
        // xid 5 is not 0, so the ids are taken.
        page.Send("{'action':'HEARTBEAT','datas':'x','xid':'5','rid':'" + encode(rent) + "','cid':'" + encode(chain) + "','uid':'" + user + "','tt':'" + token + "'}");
        Assert.Equal("success", page.Ask("{'action':'hello','datas':'x'}"));
    }

    [Fact]
    public void PrintPrintsTheDocumentCountsItAndTellsEveryPage()
    {
        using (Page page = new Page())
        using (Page other = new Page())
        {
            Heartbeat(page, 1, 2, 3, "tok-3");
            // The count is read first because the server, and the counts it keeps, last across
            // tests.
            int before = app.Server.PrintCounts.ContainsKey("PDH:7") ? app.Server.PrintCounts["PDH:7"] : 0;
            // One second back, so a PDF stamped just before the send still counts.
            DateTime since = DateTime.Now.AddSeconds(-1);
            page.Send("{'action':'PRINT','datas':'{\"billType\":\"PDH\",\"billId\":\"7\"}'}");
            // Allows up to 30 s for the print. The same updateNumber message must reach both the
            // page that asked and the other page.
            Assert.Equal("{'action':'updateNumber','datas':'1:A007'}", page.Receive(30));
            Assert.Equal("{'action':'updateNumber','datas':'1:A007'}", other.Receive());
            Assert.Equal(before + 1, app.Server.PrintCounts["PDH:7"]);
            // The PDF cups-pdf wrote must hold both the ticket number and the window.
            Assert.Contains("Window 3", App.PrintedText(since, "Queue ticket A007"));
        }
    }

    [Fact]
    public void PrintForAnUnknownDocumentPrintsNothingAndIsNotAnnounced()
    {
        using (Page page = new Page())
        {
            page.Send("{'action':'PRINT','datas':'{\"billType\":\"PDH\",\"billId\":\"404\"}'}");
            // With no such document, nothing is announced within 3 s and no count is kept for it.
            Assert.Null(page.Receive(3));
            Assert.Equal(0, app.Server.PrintCounts.Count(c => c.Key == "PDH:404"));
        }
    }

    [Fact]
    public void SpeakFetchesTheTextFromTheSpeechAddress()
    {
        using (Page page = new Page())
        {
            page.Send("{'action':'SPEAK','datas':'您好&_&http://127.0.0.1:18080'}");
            Assert.True(App.Until(() => app.Server.Spoken.Contains("您好")));
        }
    }

    [Fact]
    public void PaymentNoticeShowsTheWindowAndIsSpokenUntilClosed()
    {
        using (Page page = new Page())
        {
            try
            {
                // datas is the push address JalnoVan connects to. The hello reply is awaited
                // before anything is posted.
                page.Send("{'action':'PAYMENT_NOTIFICATION','datas':'" + App.Push + "'}");
                Assert.Equal("success", page.Ask("{'action':'hello','datas':'x'}"));
                App.PostPush("{'message':'收款100元','speech':'收款一百元','domain':'http://127.0.0.1:18080'}");
                Assert.True(App.Until(() => NoticeShown("收款100元")));
                Assert.True(App.Until(() => app.Server.Spoken.Contains("收款一百元")));
            }
            finally
            {
                // In finally, so the notice is closed even when a check failed. Afterwards the
                // second push must not show, and proving that costs the full 3 s.
                page.Send("{'action':'CLOSE_PAYMENT_NOTIFICATION','datas':'x'}");
                Assert.Equal("success", page.Ask("{'action':'hello','datas':'x'}"));
            }
            App.PostPush("{'message':'收款200元','speech':'收款二百元','domain':'http://127.0.0.1:18080'}");
            Assert.False(App.Until(() => NoticeShown("收款200元"), 3));
        }
    }

    private static bool NoticeShown(string message)
    {
        // Only visible notice windows showing exactly this message count.
        return Application.OpenForms.OfType<JalnoVan.FrmNotifyForm>().Any(f => f.Visible && f.ShowMessage == message);
    }

    [Fact]
    public void RemotePrinterPrintsAPushedJob()
    {
        using (Page page = new Page())
        {
            Heartbeat(page, 1, 2, 3, "tok-3");
            // Heartbeat comes first, so the context is set before the job arrives. The pushed
            // billType and billId name the document, and its PDF must list both items.
            page.Send("{'action':'REMOTEPRINTER','datas':'" + App.Push + "'}");
            Assert.Equal("success", page.Ask("{'action':'hello','datas':'x'}"));
            DateTime since = DateTime.Now.AddSeconds(-1);
            App.PostPush("{\"billType\":\"XSD\",\"billId\":\"1001\"}");
            Assert.Contains("Oil filter x 1", App.PrintedText(since, "Brake pad x 2"));
        }
    }

    [Fact]
    public void PhoneBoxCallsReachThePageAndAreSaved()
    {
        string events = Path.GetTempFileName();
        // The path of these lines is handed to the phone box in CC301_EVENTS. The page must get
        // 13800138000 for the event's 013800138000, without the leading 0.
        File.WriteAllLines(events, new[] { "3 0", "4 0 013800138000", "1 0", "2 0", "3 0", "4 0 13900139000", "5 0" });
        Environment.SetEnvironmentVariable("CC301_EVENTS", events);
        try
        {
            using (Page page = new Page())
            {
                Heartbeat(page, 1, 2, 3, "tok-3");
                // The menu's 关闭/启动电话盒子 twice: the box closes and opens again, and reads the events.
                Form main = Application.OpenForms.OfType<JalnoVan.FrmMain>().Single();
                // EndsWith finds the item whichever of its two labels it shows.
                MenuItem phone = main.Menu.MenuItems[0].MenuItems.Cast<MenuItem>().Single(m => m.Text.EndsWith("电话盒子"));
                // Invoke runs both clicks on the UI thread that owns the menu.
                main.Invoke(new Action(() => { phone.PerformClick(); phone.PerformClick(); }));
                Assert.Equal("{'action':'phone','phone':'13800138000'}", page.Receive());
                Assert.Equal("{'action':'phone','phone':'13900139000'}", page.Receive());
            }
            DataTable calls = null;
            int count = 0;
            // Polls because the calls may be saved after the page has them. SoundList is read
            // newest first, up to 100 rows.
            Assert.True(App.Until(() => (calls = DBer.ExecuteDatable("SoundList", "CDATE desc", 1, 100, ref count)) != null
                && calls.Select("PHONE = '13900139000' AND STATE = 0 AND RENT = 1 AND USERID = 3").Length > 0));
            // Last takes the oldest matching row among those read. The row saved with STATE 1 must
            // point to an existing file in SOUNDID.
            DataRow answered = calls.Select("PHONE = '13800138000' AND STATE = 1 AND CHAIN = 2").Last();
            Assert.True(File.Exists(answered["SOUNDID"].ToString()));
        }
        finally
        {
            // Cleared so the setting does not outlive the test in this process.
            Environment.SetEnvironmentVariable("CC301_EVENTS", null);
        }
    }
}
