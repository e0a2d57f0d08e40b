/*
 * Runs a tray-resident Windows Forms host that accepts JSON commands over a local WebSocket server
 * and turns them into print jobs, spoken announcements, device and network queries, and listener
 * start/stop calls. Each connection from Fleck is kept in a shared list, and Receiver dispatches
 * each message by its "action" field. Printing is marshalled to the UI thread, while replies go
 * straight back on the socket. The window handle is given to the telephone box SDK, so line events
 * arrive as window messages in DefWndProc, which records calls, logs them and pushes caller
 * numbers to the first connected client. Login identifiers written by heartbeat messages live in
 * static AppUtil properties, and the phone handler reads them when it stores calls or checks the
 * token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Client.BELROBEX.CC301;
using Fleck;
using System.Timers;
using System.Threading;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.IO;
using System.Text.RegularExpressions;
using XFrame.Util;
using XFrame.Json;
using System.Net.Http;
using System.Web;
using NAudio.Wave;

namespace JalnoVan
{
    /// <summary>
    /// Main window, tray icon and message host. It must stay alive, hidden when minimized, because
    /// it receives the device window messages and owns the WebSocket server.
    /// </summary>
    public class FrmMain : Form
    {
        const int WM_SYSCOMMAND = 0x0112;
        const int SC_CLOSE = 0xF060;
        const int SC_MINIMIZE = 0xF020;
        const int SC_MAXIMIZE = 0xF030;
        const int SC_NORMAL = 0xF120;

        private const int SW_NORMAL = 1;

        private TextBox txtmsg;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem menuQuit;
        private System.Windows.Forms.ToolStripMenuItem showToolStripMenuItem;

        WebSocketServer server;

        /// <summary>
        /// Open connections. Socket callbacks add and remove entries under a lock on this list, and
        /// SendMsg and the PRINT broadcast also lock it while they walk it. ServerInit replaces the
        /// whole list.
        /// </summary>
        List<IWebSocketConnection> _sockets;
        /// <summary>
        /// Performs the print work for PRINTWITH, PRINT and the local debug dialog.
        /// </summary>
        Printer _printer;
        /// <summary>
        /// rp forwards its messages to ShowMessage. It is started by REMOTEPRINTER and reset or
        /// listed from the Help and File menus.
        /// </summary>
        RemotePrinter rp;

        /// <summary>
        /// Created only on older Windows versions, where it drives the periodic automatic restart
        /// set up in FrmMain_Load.
        /// </summary>
        System.Timers.Timer restartTimer;
        /// <summary>
        /// Reads and writes the static AppUtil value rather than a field, so a value set here by a
        /// heartbeat is seen by other code that reads AppUtil. chainId and userId work the same
        /// way.
        /// </summary>
        private int rentId { get { return Client.BELROBEX.AppUtil.RentId; } set { Client.BELROBEX.AppUtil.RentId = value; } }
        private int chainId { get { return Client.BELROBEX.AppUtil.ChainId; } set { Client.BELROBEX.AppUtil.ChainId = value; } }
        /// <summary>
        /// Set only by heartbeat messages whose xid is greater than zero. Passed to every call
        /// record.
        /// </summary>
        private int xpartsId;
        private int userId { get { return Client.BELROBEX.AppUtil.ErpUserId; } set { Client.BELROBEX.AppUtil.ErpUserId = value; } }
        private int _port;
        /// <summary>
        /// Token from the latest heartbeat, used when the caller ID handler checks whether a user
        /// is logged in.
        /// </summary>
        private string token;
        /// <summary>
        /// 线路状态
        /// </summary>
        bool phoneState;

        /// <summary>
        /// Recording handle filled by StartRecordFile through ref when the handset goes off hook.
        /// StopRecordFile needs the same value on hang-up.
        /// </summary>
        int CurrentRecHandle;
        /// <summary>
        /// 来电号码
        /// </summary>
        public string CurrentPhone { get; set; }
        /// <summary>
        /// 来去标识
        /// </summary>
        public int InOut { get; set; }
        /// <summary>
        /// 接通状态
        /// </summary>
        public bool State { get; set; }
        /// <summary>
        /// 当前文件
        /// </summary>
        public string CurrentFile { get; set; }

        /// <summary>
        /// A single static popup reused for every payment notice. ShowPayNotify closes and refills
        /// it rather than creating a second one.
        /// </summary>
        private static FrmNotifyForm frmNotifyForm = null;
        /// <summary>
        /// Non-null only while a payment listener is running. Receiver checks it so only one
        /// listener is started at a time.
        /// </summary>
        private static PaymentNotification pn = null;
        private static readonly object _printLock = new object();

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// CreateMainMenu runs before InitializeComponent, so the menu bar exists before the
        /// designer lays out the form. Load, closing and resize handlers are wired here. The server
        /// itself starts only in FrmMain_Load.
        /// </summary>
        public FrmMain()
        {
            CreateMainMenu();
            InitializeComponent();
            _printer = new Printer();
            this.Load += FrmMain_Load;
            this.FormClosing += new FormClosingEventHandler(FrmMain_FormClosing);
            this.SizeChanged += new EventHandler(FrmMain_SizeChanged);
            rp = new RemotePrinter();
            rp.OnReceiveEvent += ShowMessage;
        }

        /// <summary>
        /// Builds the docked log text box, the tray icon, and a tray menu whose Show item restores
        /// the window and whose Quit item runs the full shutdown in menuQuit_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.txtmsg = new System.Windows.Forms.TextBox();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.showToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuQuit = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtmsg
            // 
            this.txtmsg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtmsg.Location = new System.Drawing.Point(0, 0);
            this.txtmsg.Multiline = true;
            this.txtmsg.Name = "txtmsg";
            this.txtmsg.Size = new System.Drawing.Size(576, 261);
            this.txtmsg.TabIndex = 0;
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "汽配云打印服务";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.ShowMainFrm_Click);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showToolStripMenuItem,
            this.menuQuit});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(108, 48);
            // 
            // showToolStripMenuItem
            // 
            this.showToolStripMenuItem.Name = "showToolStripMenuItem";
            this.showToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.showToolStripMenuItem.Text = "Show";
            this.showToolStripMenuItem.Click += new System.EventHandler(this.ShowMainFrm_Click);
            // 
            // menuQuit
            // 
            this.menuQuit.Name = "menuQuit";
            this.menuQuit.Size = new System.Drawing.Size(107, 22);
            this.menuQuit.Text = "Quit";
            this.menuQuit.Click += new System.EventHandler(this.menuQuit_Click);
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(576, 261);
            this.Controls.Add(this.txtmsg);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "汽配云打印服务";
            this.Shown += new System.EventHandler(this.FrmMain_Shown);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Device events posted to the window handle registered with monitorPhoneOpt arrive here.
        /// Any message other than the two SDK notifications goes to the base implementation.
        /// </summary>
        protected override void DefWndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                case (int)BriSDKLib.msgNotify.DEV_STATUS_CHANGE:
                    // Status-change notifications are only acknowledged with a result of 1, with
                    // no other handling.
                    m.Result = (IntPtr)1;
                    break;
                case (int)BriSDKLib.msgNotify.BRI_EVENT_MESSAGE:
                    // LParam points to an unmanaged event structure. PtrToStructure copies it into
                    // a managed struct before its fields are read.
                    BriSDKLib.TBriEvent_Data lpParam = (BriSDKLib.TBriEvent_Data)Marshal.PtrToStructure(m.LParam, typeof(BriSDKLib.TBriEvent_Data));
                    String strInfo = "";

                    // Event numbers are matched to the channel texts logged for them. The channel
                    // is shown one-based, so uChannelID 0 appears as channel 1.
                    switch (lpParam.lEventType)
                    {
                        // Off hook: recording starts into <sound dir>\<phone>\<14-digit
                        // timestamp>.wav. For example, number 5551234 gives a file under the
                        // folder 5551234, and an empty number gives a file under "unknown".
                        case 1:
                            strInfo = "通道" + (lpParam.uChannelID + 1).ToString() + "：电话机摘机";

                            try
                            {
                                string path = CCHelper.DirectorySound.Trim();
                                string filename = (string.IsNullOrEmpty(CurrentPhone) ? "unknown" : CurrentPhone).Trim();
                                path = path.Trim() + "\\" + filename;
                                // The per-number folder is created on first use, so
                                // StartRecordFile always writes into a folder that exists.
                                if (!System.IO.Directory.Exists(path))
                                {
                                    System.IO.Directory.CreateDirectory(path);
                                }
                                filename = path.Trim() + "\\" + DateTime.Now.ToString("yyyyMMddHHmmss").Trim();
                                filename = filename.Trim() + ".wav";
                                ///当打开起始录音后，电话机暂停拨号，并且当关闭录音或用空文件名（即文件名长度为0）调用该函数此过程自动恢复
                                Client.BELROBEX.CC301.CCHelper.StartRecordFile(lpParam.uChannelID, filename, ref CurrentRecHandle);
                                //给临时变量赋值事件结束后保存值
                                CurrentFile = filename;
                            }
                            catch (Exception ex)
                            {
                                // Recording errors are logged and shown in a message box, but the
                                // event is still logged below with the off-hook text.
                                Client.BELROBEX.Loger.WriteErrorLog("【录音盒子】DefWndProc.BRI_EVENT_MESSAGE：" + ex.Message, ex);
                                MessageBox.Show(ex.Message);
                            }
                            break;
                        // Hang-up: the call is saved with the file path and State from earlier
                        // events, and only then is the recording stopped using the handle stored
                        // on off-hook.
                        case 2:
                            strInfo = "通道" + (lpParam.uChannelID + 1).ToString() + "：电话机挂机";

                            // A null or blank number is stored as "unknown", matching the folder
                            // name used on off-hook.
                            CCBll.AddCall((string.IsNullOrEmpty((CurrentPhone ?? string.Empty).Trim()) ? "unknown" : CurrentPhone), CurrentFile, rentId, chainId, xpartsId, userId, State);
                            Client.BELROBEX.CC301.CCHelper.StopRecordFile(lpParam.uChannelID, CurrentRecHandle);

                            break;
                        case 3:
                            strInfo = "通道" + (lpParam.uChannelID + 1).ToString() + "：来电响铃";

                            break;
                        // Caller ID: the digits are cleaned and stored, then the number is pushed
                        // to a client, but only when the token check passes.
                        case 4:
                            InOut = 1;
                            State = true;
                            // Strips dashes, spaces and trailing NUL padding from the fixed-size
                            // buffer. For example, "010-1234 5678\0\0" becomes "01012345678".
                            string n = CCHelper.FromASCIIByteArray(lpParam.szData).Trim().Replace("-", "").Replace(" ", "").TrimEnd(new char[] { '\0' });
                            if (!string.IsNullOrEmpty(n))
                            {
                                // Only one leading zero is removed, so "01012345678" becomes
                                // "1012345678", and that shorter value is what gets displayed and
                                // sent.
                                if (n.StartsWith("0"))
                                {
                                    n = n.Substring(1);
                                }
                                strInfo = "通道" + (lpParam.uChannelID + 1).ToString() + "：接收到来电号码 " + n;

                                // The alternation matches a string that starts with a digit or
                                // ends in 0. Anything else is stored as an unrecognised number
                                // followed by the timestamp.
                                string pattern = @"^[0-9]\d*|0$";
                                Regex reP = new Regex(pattern);
                                //电话号码为空处理
                                if (!reP.IsMatch(n))
                                {
                                    CurrentPhone = "未识别" + DateTime.Now.ToString("yyyyMMddHHmmss");
                                }
                                else
                                {
                                    CurrentPhone = n;
                                }
                                ShowMessage("当前来电号码：" + CurrentPhone);
                                ///区分登录用户来电则触发主界面服务端口发通知服务
                                Client.BELROBEX.FrmArgs fm = new Client.BELROBEX.FrmArgs();
                                fm.CurrentChainId = chainId;
                                fm.CurrentErpUserId = userId;
                                fm.CurrentRentId = rentId;
                                fm.CurrentToken = token;
                                // A result of 0 from the token check shows a message box and
                                // returns straight out of DefWndProc, so no client is notified and
                                // nothing is logged for this event.
                                if (new Client.BELROBEX.BLL.BLLBarCode().CheckUserByToken(fm) == 0)
                                {
                                    MessageBox.Show(string.Format("来电号码:{0},当前未登录无法提供相关客户信息！", n));
                                    return;
                                }
                                // Sends the cleaned number n rather than CurrentPhone. SendMsg
                                // passes it only to the first open connection.
                                SendMsg("{'action':'phone','phone':'" + n.Trim() + "'}");

                            }
                            break;
                        // Missed call: State goes false and a record is saved with an empty file
                        // path, since no recording was started.
                        case 5:
                            strInfo = "通道" + (lpParam.uChannelID + 1).ToString() + "：停止呼入，产生一个未接电话 ";
                            State = false;

                            CCBll.AddCall(CurrentPhone, string.Empty, rentId, chainId, xpartsId, userId, State);

                            break;
                        case 15:
                            strInfo = "通道" + (lpParam.uChannelID + 1).ToString() + "：接收到按键 " + CCHelper.FromASCIIByteArray(lpParam.szData).Trim().Replace("-", "").Replace(" ", "").TrimEnd(new char[] { '\0' });

                            break;
                        case 17:
                            strInfo = "通道" + (lpParam.uChannelID + 1).ToString() + "：远程挂机 ";
                            State = true;
                            break;
                        case 18:
                            strInfo = "通道" + (lpParam.uChannelID + 1).ToString() + "：接收到忙音,线路已经断开 ";
                            State = false;
                            break;
                        case 19:
                            InOut = -1;
                            strInfo = "通道" + (lpParam.uChannelID + 1).ToString() + "：检测到拨号音 ";

                            break;
                        case 20:
                            // Dialled digits become CurrentPhone with dashes, spaces, NULs, * and
                            // # removed, so a later off-hook recording is filed under the dialled
                            // number.
                            CurrentPhone = CCHelper.FromASCIIByteArray(lpParam.szData).Trim().Replace("-", "").Replace(" ", "").TrimEnd(new char[] { '\0' }).Replace("*", "").Replace("#", "");
                            strInfo = "通道" + (lpParam.uChannelID + 1).ToString() + "：电话机拨号 " + CCHelper.FromASCIIByteArray(lpParam.szData).Trim().Replace("-", "").Replace(" ", "").TrimEnd(new char[] { '\0' });

                            break;
                        case 21:
                            InOut = -1;
                            State = true;
                            strInfo = "通道" + (lpParam.uChannelID + 1).ToString() + "：拨号后接收到回铃音 ";

                            break;
                        // This case writes a message only when lResult reports a device error. Any
                        // other result leaves strInfo empty, so nothing is logged.
                        case (int)BriSDKLib.EBriResultInfo.BDTR_OTHER_TERMIANTED:
                            if (lpParam.lResult == (int)BriSDKLib.EBriChannelStatus.ECSTATUS_DEVICE_ERROR)
                            {
                                  strInfo = "通道" + (lpParam.uChannelID + 1).ToString() + "：设备可能被移除 ";
                            }
                            break;
                        default:
                            break;
                    }
                    // Only events that produced a text are written to the log. Unknown event types
                    // fall through silently.
                    if (strInfo.Length > 0)
                    {
                        XFrame.Data.JLogger.Current.Info("【录音盒子消息循环】" + strInfo);
                    }
                    break;
                default:
                    base.DefWndProc(ref m);
                    break;
            }
        }


        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Registers per-connection callbacks. ServerInit must have run first, because this uses
        /// server and _sockets as created there.
        /// </summary>
        public void Start()
        {
            server.Start(socket =>
            {
                socket.OnOpen = () =>
                {
                    // The add happens under the lock, but the count in the message is read
                    // afterwards without it, so it may already include later changes.
                    lock (_sockets) _sockets.Add(socket);
                    ShowMessage("连接成功！当前连接数：" + _sockets.Count);
                };
                socket.OnClose = () => { lock (_sockets) _sockets.Remove(socket); };
                // An error on a connection removes it just like a close, then logs the exception.
                socket.OnError = ex => { lock (_sockets) _sockets.Remove(socket); ShowMessage("服务异常！" + ex.Message); XFrame.Data.JLogger.Current.Error(ex.Message, ex); };
                // Every text frame goes to Receiver on the thread that runs the Fleck callback,
                // not on the UI thread.
                socket.OnMessage = message => Receiver(socket, message);
            });
            ShowMessage("打印服务已成功启动！");

        }

        /// <summary>
        /// Full restart of the listener: close connections and server, force a collection, then
        /// build a fresh server and list and start again.
        /// </summary>
        public void ServerReset()
        {

            ShowMessage("重置监听服务");

            if (server != null)
            {
                ServerClose();
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
            ServerInit();
            Start();

        }

        /// <summary>
        /// Tries port 16660 first and falls back to 26660 only if the first is taken. A client has
        /// to try both to find the service.
        /// </summary>
        public void ServerInit()
        {
            ShowMessage("启动监听服务");

            PortHelper ph = new PortHelper();
            _port = 16660;
            bool result = ph.portInUse(_port, PortType.TCP);
            if (result)
            {
                _port = 26660;
            }
            string p = "ws://127.0.0.1:" + _port;
            // The listener binds to the loopback address only, so only processes on this machine
            // can connect.
            server = new WebSocketServer(p, false);
            // RestartAfterListenError lets Fleck restart its listener after an accept error
            // instead of stopping.
            server.RestartAfterListenError = true;
            server.ListenerSocket.NoDelay = true;

            // A new empty list replaces any earlier one, so connections tracked before a reset are
            // dropped from the list.
            _sockets = new List<IWebSocketConnection>();

        }

        /// <summary>
        /// Closes every tracked connection, then disposes the server. If the list was never
        /// created, it returns before touching the server.
        /// </summary>
        public void ServerClose()
        {
            ShowMessage("关闭监听服务");
            if (_sockets == null)
            {
                return;
            }
            for (int i = 0; i < _sockets.Count; i++)
            {

                _sockets[i].Close();
            }
            if (server != null)
            {
                server.Dispose();

            }
        }

        /// <summary>
        /// Sends data to at most one client: the loop breaks after the first connection in list
        /// order. With no connections it does nothing.
        /// </summary>
        public void SendMsg(string data)
        {

            ShowMessage("当前连接数：" + _sockets.Count);
            if (_sockets == null || _sockets.Count == 0)
            {
                return;
            }
            lock (_sockets)
            foreach (var socket in _sockets)
            {
                socket.Send(data);
                break;
            }
        }

        /// <summary>
        /// Logs the port and, for each connection, its cookies as JSON. Serialisation errors are
        /// shown in the log instead of being thrown.
        /// </summary>
        public void ShowCookies()
        {

            ShowMessage("当前端口：" + _port);
            ShowMessage("当前连接数：" + _sockets.Count);
            if (_sockets == null || _sockets.Count == 0)
            {
                return;
            }
            try
            {
                for (int i = 0; i < _sockets.Count; i++)
                {
                    ShowMessage(i + "：" + JsonUtil.ObjectToJson(_sockets[i].ConnectionInfo.Cookies));
                }
            }
            catch(Exception ex)
            {
                ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// Parses a JSON command and dispatches on the upper-cased action. Both "action" and
        /// "datas" must be non-empty, so even MAC or HEARTBEAT requests need some datas value or
        /// they are silently ignored.
        /// </summary>
        public void Receiver(IWebSocketConnection socket, string msg)
        {
            try
            {
                ShowMessage(msg);
                JToken j = JToken.Parse(msg);
                if (j == null)
                {
                    ShowMessage("不是有效数据格式，打印失败！");
                }
                // IfNull turns a missing field into a value that Trim and IsNullOrEmpty accept, so
                // a message without the key falls into the early return.
                string action = j.Value<string>("action").IfNull().Trim();
                string datas = j.Value<string>("datas").IfNull();
                if (string.IsNullOrEmpty(action) || string.IsNullOrEmpty(datas))
                {
                    return;
                }
                switch (action.ToUpper())
                {
                    //收银模块打印
                    case "PRINTWITH":
                        // Cashier printing runs on the UI thread through BeginInvoke. The socket
                        // thread returns at once, and the "source" value and mode 1 are passed to
                        // the printer.
                        this.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                string source = j.Value<string>("source").IfNull();
                                _printer.ClientInfo(datas, source, 1);
                                GC.Collect();
                                GC.WaitForPendingFinalizers();
                            }
                            finally
                            {
                            }
                        }));

                        break;
                    //管理打印端 (排队) (显示叫号信息)
                    case "PRINT":
                        // Queue printing: the result is expected as "state:…". For example,
                        // "1:A012" gives state 1, and the full result is then broadcast as an
                        // updateNumber message to every connection.
                        this.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                string result = _printer.ClientInfo(datas, "", 0);
                                GC.Collect();
                                GC.WaitForPendingFinalizers();
                                // If the result has no colon, the whole string is converted to a
                                // number. Any exception here is only logged and shown in the
                                // window.
                                int state = result.Split(':')[0].ToInt();
                                if (state == 1)
                                {
                                    lock (_sockets)
                                    for (int i = 0; i < _sockets.Count; i++)
                                    {
                                        var item = _sockets[i];
                                        item.Send("{'action':'updateNumber','datas':'" + result + "'}");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ShowMessage(ex.Message);
                                XFrame.Data.JLogger.Current.Error(ex.Message, ex);
                            }
                            finally
                            {
                            }
                        }));
                        break;
                    // MAC and LANIP reply with the bare value. The CURRENT… variants below wrap
                    // the value in a small JSON object with its own action name.
                    case "MAC":
                        string mr = new Client.BELROBEX.Cmd.MacHelper().GetFirstMacAddress();
                        ShowMessage("MAC:" + mr);
                        socket.Send(mr);
                        break;
                    case "LANIP":
                        string ip = Client.BELROBEX.Cmd.MacHelper.GetFirstIPAddress();
                        ShowMessage("LANIP:" + ip);
                        socket.Send(ip);
                        break;
                    case "CURRENTMAC":
                        string cr = new Client.BELROBEX.Cmd.MacHelper().GetFirstMacAddress();
                        ShowMessage("CURRENTMAC:" + cr);
                        socket.Send("{'action':'currentmac','mac':'" + cr.Trim() + "'}");
                        break;
                    case "CURRENTLANIP":
                        string ipr = Client.BELROBEX.Cmd.MacHelper.GetFirstIPAddress();
                        ShowMessage("CURRENTLANIP:" + ipr);
                        socket.Send("{'action':'currentlanip','lanip':'" + ipr.Trim() + "'}");
                        break;
                    //开启cc301监听
                    case "STARTCC301":
                        // First turns monitoring off on a separate thread and waits for it with
                        // Join, then turns it back on from this thread with the window handle, so
                        // events keep arriving at DefWndProc.
                        ThreadStart threadStart = new ThreadStart(delegate
                        {
                            Client.BELROBEX.CC301.CCHelper.monitorPhoneOpt(false, (int)this.Handle);
                        });
                        Thread thread = new Thread(threadStart);
                        thread.Start();//启动公共函数执行线程
                        thread.Join();
                        Client.BELROBEX.CC301.CCHelper.monitorPhoneOpt(true, (int)this.Handle);

                        ShowMessage("启动电话监听设备！");
                        break;
                    //检测socket服务打印端心跳信息 非心跳消息为正常客户端打印消息
                    case "HEARTBEAT":
                        // A heartbeat changes the shared identifiers only when xid is positive.
                        // rid and cid arrive encrypted and are decrypted, while uid and tt are
                        // used as they are.
                        int xid = j.Value<string>("xid").ToInt();
                        if (xid > 0)
                        {
                            rentId = Coder.Decrypt(j.Value<string>("rid")).ToInt();
                            chainId = Coder.Decrypt(j.Value<string>("cid")).ToInt();
                            xpartsId = xid;
                            userId = j.Value<string>("uid").ToInt();
                            token = j.Value<string>("tt").IfNull();
                        }
                        break;
                    case "SPEAK":
                        // datas takes the form "text&_&domain". Only the first two parts are used,
                        // and without the separator the default domain applies.
                        if (datas.Contains("&_&"))
                        {
                            string[] _datas = datas.Split(new string[] { "&_&" }, StringSplitOptions.None);
                            Speak(_datas[0], _datas[1]);
                        }
                        else
                        {
                            Speak(datas);
                        }
                        break;
                    case "REMOTEPRINTER":
                        // PrintListen receives datas and its returned text is appended to the log
                        // line.
                        string strRP = rp.PrintListen(datas);
                        ShowMessage(string.Concat("启动远程主机打印监听！",strRP));
                        break;
                    case "PAYMENT_NOTIFICATION":
                        // Only one payment listener runs at a time. A repeated request while pn
                        // exists is ignored, and its messages go to ShowPayNotify.
                        if (XFrame.Util._v.IsNull(pn))
                        {
                            pn = new PaymentNotification();
                            pn.OnReceiveEvent += ShowPayNotify;
                            string strPn = pn.Listen(datas);
                            ShowMessage(string.Concat("启动收款通知监听！", strPn));
                        }
                        break;
                    case "CLOSE_PAYMENT_NOTIFICATION":
                        // Stops the listener and clears pn, so a later PAYMENT_NOTIFICATION can
                        // start a new one.
                        if (!XFrame.Util._v.IsNull(pn))
                        {
                            pn.StopListen();
                            pn = null;
                        }
                        break;
                    default:
                        // Any unknown action is acknowledged with the plain text "success".
                        socket.Send("success");
                        break;
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
                XFrame.Data.JLogger.Current.Error(ex.Message,ex);
            }
        }

        /// <summary>
        /// Safe to call from socket, timer and device threads, because the update is queued to the
        /// text box's UI thread. Once the text is longer than 5600 characters, for example 5601, it
        /// is cleared before the new line is added.
        /// </summary>
        public void ShowMessage(string msg)
        {
            txtmsg.BeginInvoke(new Action(() =>
            {
                if (txtmsg.TextLength > 5600)
                {
                    txtmsg.Text = string.Empty;
                }
                txtmsg.AppendText(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ":" + msg + "\r\n");
            }));
        }

        /// <summary>
        /// msg must hold three parts joined by "&amp;_&amp;": the popup text, the speech text and
        /// the speech domain. The popup is updated synchronously on the UI thread, then the speech
        /// plays on the calling thread.
        /// </summary>
        public void ShowPayNotify(string msg)
        {
            string[] result = msg.Split(new string[] { "&_&" }, StringSplitOptions.None);
            this.Invoke(new Action(() =>
            {
                // An existing popup is closed and reused rather than replaced, so only one
                // notification window exists.
                if (!XFrame.Util._v.IsNull(frmNotifyForm))
                {
                    frmNotifyForm.CloseWin();
                }
                else
                {
                    frmNotifyForm = new FrmNotifyForm();
                }
                lock (frmNotifyForm)
                {
                    frmNotifyForm.ShowMessage = result[0];
                    frmNotifyForm.ShowWin();
                }
            }));
            Speak(result[1], result[2]);
        }

        /// <summary>
        /// 播放语音
        /// </summary>
        /// <param name="speechText">播放文本</param>
        /// <param name="speechDomain">播放域名</param>
        public void Speak(string speechText, string speechDomain = "")
        {
            if (string.IsNullOrEmpty(speechDomain))
            {
                speechDomain = "http://popup.erp.test.example";
            }
            using (var httpClient = new HttpClient())
            {
                // Seeds Random by OR-ing the low and high 32 bits of the tick count. The result
                // gives a 4-digit value from 1000 to 9999 that makes each request URL different.
                long t = DateTime.Now.Ticks;
                Random rd = new Random(((int)(t & 0xffffffffL)) | ((int)(t >> 32)));
                int rd2 = rd.Next(1000, 10000);
                // .Result waits synchronously on the download. A network failure is thrown here as
                // an AggregateException to the caller.
                var speechByteSource = httpClient.GetByteArrayAsync(string.Format("{0}/Ashx/SpeechHandler.ashx?text={1}&rd={2}", speechDomain, HttpUtility.UrlEncode(speechText), rd2)).Result;
                using (MemoryStream speechStream = new MemoryStream(speechByteSource))
                using (var waveOutEvent = new WaveOutEvent())
                {
                    // The bytes must be WAV data, because WaveFileReader reads the RIFF header.
                    waveOutEvent.Init(new WaveFileReader(speechStream));
                    waveOutEvent.Play();
                    // Polls every 100 ms, so the using blocks do not dispose the output device
                    // while audio is still playing.
                    while (waveOutEvent.PlaybackState == PlaybackState.Playing)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }
        }

        /// <summary>
        /// Startup order: build and start the socket server, then register the window handle for
        /// device events. On older Windows the process also gets a 6-hour restart timer
        /// (1000*60*60*6 ms).
        /// </summary>
        private void FrmMain_Load(object sender, EventArgs e)
        {
            ServerInit();
            Start();
            phoneState = true;
            Client.BELROBEX.CC301.CCHelper.monitorPhoneOpt(true, (int)this.Handle);
            if (IsOldWindows())
            {
                restartTimer = new System.Timers.Timer(1000 * 60 * 60 * 6);
                restartTimer.Elapsed += new System.Timers.ElapsedEventHandler((s, ent) =>
                {
                    // The timer fires on a thread-pool thread, so the restart is marshalled to the
                    // UI thread. It restarts only when the tick falls before 13:00, so a tick at
                    // 14:00 does nothing and the next check comes six hours later.
                    this.Invoke(new Action(() =>
                    {
                        if (System.DateTime.Now.Hour < 13)
                        {
                            XFrame.Data.JLogger.Current.Info("重新启动打印服务程序！");
                            Application.Restart();
                        }
                    }));
                });
                restartTimer.Start();
            }
        }

        /// <summary>
        /// Minimizing on first show triggers FrmMain_SizeChanged, which hides the window to the
        /// tray.
        /// </summary>
        private void FrmMain_Shown(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }

        private void RestApp(object sender, EventArgs e)
        {
            Application.Restart();
        }

        /// <summary>
        /// Reconnects the remote printer listener, or logs that it is not running when rp is null.
        /// </summary>
        private void RestRemote(object sender, EventArgs e)
        {
            if (rp != null)
            {
                rp.RestConn();
            }
            else
            {
                ShowMessage("远程主机打印监听未启动");
            }
        }

        /// <summary>
        /// True for Windows versions 5.0, 5.1, 6.0 and 6.1 (up to Windows 7). Version 6.2 and above
        /// return false, so no restart timer is made.
        /// </summary>
        private bool IsOldWindows()
        {
            Version vs = System.Environment.OSVersion.Version;

            if (vs.Major == 5 && vs.Minor == 1)
            {
                return true;
            }
            else if (vs.Major == 6 && vs.Minor == 0) //win vista  win server 2008
            {
                return true;
            }
            else if (vs.Major == 6 && vs.Minor == 1) //win7  win req server 2008
            {
                return true;
            }
            else if (vs.Major == 5 && vs.Minor == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Minimized means hidden from the taskbar with only the tray icon visible. Any other state
        /// shows the window and hides the tray icon.
        /// </summary>
        private void FrmMain_SizeChanged(object sender, System.EventArgs e)
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                if (this.ShowInTaskbar)
                {
                    this.ShowInTaskbar = false;
                }
                this.Hide();
                this.notifyIcon1.Visible = true;
            }
            else
            {
                this.Show();
                this.ShowInTaskbar = true;
                this.notifyIcon1.Visible = false;

            }
        }
        /// <summary>
        /// Show comes before the state change, because a hidden window must be visible before it
        /// can be restored and activated.
        /// </summary>
        private void ShowMainFrm_Click(object sender, System.EventArgs e)
        {
            this.Show();
            this.WindowState = FormWindowState.Normal;
            this.Activate();
        }
        /// <summary>
        /// The only full shutdown path: it stops device monitoring and closes connections, then
        /// ends the process with Environment.Exit, which skips the FormClosing cancellation.
        /// </summary>
        private void menuQuit_Click(object sender, System.EventArgs e)
        {
            Client.BELROBEX.CC301.CCHelper.monitorPhoneOpt(false, (int)this.Handle);
            ServerClose();
            Environment.Exit(0);
        }

        /// <summary>
        /// Closing from the title bar only minimizes to the tray. Other close reasons, such as
        /// Windows shutdown, go ahead.
        /// </summary>
        void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                this.WindowState = FormWindowState.Minimized;
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Turns monitoring on or off and relabels the clicked menu item with the action the next
        /// click would take.
        /// </summary>
        private void PhoneOpt(object sender, EventArgs e)
        {
            this.phoneState = !phoneState;

            Client.BELROBEX.CC301.CCHelper.monitorPhoneOpt(phoneState, (int)this.Handle);

            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                mi.Text = phoneState ? "关闭电话盒子" : "启动电话盒子";
            }
        }

        /// <summary>
        /// Builds the classic MainMenu bar: File (device, records, connections, exit), Tools
        /// (printing, network, debug, MAC, phone test) and Help (settings, about, restart,
        /// reconnect, machine code).
        /// </summary>
        private void CreateMainMenu()
        {
            this.Menu = new System.Windows.Forms.MainMenu(new System.Windows.Forms.MenuItem[]{
                new System.Windows.Forms.MenuItem("文件", new System.Windows.Forms.MenuItem[]{     

                    new System.Windows.Forms.MenuItem("启动电话盒子",new System.EventHandler(this.PhoneOpt)),
                    new System.Windows.Forms.MenuItem("电话录音记录", new System.EventHandler(this.OpenSoundList)),
	                new System.Windows.Forms.MenuItem("显示当前连接", new System.EventHandler(this.ConnectView)),
                    new System.Windows.Forms.MenuItem("显示远程监听", new System.EventHandler(this.ConnectRemote)),
                    new System.Windows.Forms.MenuItem("清空显示信息", (s,e)=> { this.txtmsg.Text = string.Empty; }),
                    new System.Windows.Forms.MenuItem("退出", new System.EventHandler(this.menuQuit_Click))
                }),
	            new System.Windows.Forms.MenuItem("工具",new System.Windows.Forms.MenuItem[]{  
                    new System.Windows.Forms.MenuItem("条码打印工具",new System.EventHandler(this.OpenPrinterMenuItem_Click)),
                    new System.Windows.Forms.MenuItem("网络监测", new System.EventHandler(this.PingDomain)),
                    new System.Windows.Forms.MenuItem("本地调试", new System.EventHandler(this.PrintTest)),
                    new System.Windows.Forms.MenuItem("本机MAC地址", new System.EventHandler(this.GetLocalMac)),
                    new System.Windows.Forms.MenuItem("测试电话盒子", (s,e)=> {
                        // The phone test sends a random 10-digit number from 1000000001 to
                        // 1999999999 through the same path as a real caller ID, skipping the token
                        // check.
                        Random rd = new Random();
                        string str = rd.Next(1000000001, 2000000000).ToString();
                        SendMsg("{'action':'phone','phone':'" + str + "'}");
                    })
                }),
                 new System.Windows.Forms.MenuItem("帮助",new System.Windows.Forms.MenuItem[]{  
                    new System.Windows.Forms.MenuItem("设置",new System.EventHandler(this.SettingsCommand)),
                    new System.Windows.Forms.MenuItem("关于", new System.EventHandler(this.HelpAboutCommand)),
                    new System.Windows.Forms.MenuItem("重启程序", new System.EventHandler(this.RestApp)),
                    new System.Windows.Forms.MenuItem("远程主机重连", new System.EventHandler(this.RestRemote)),
                    new System.Windows.Forms.MenuItem("本机标识码", new System.EventHandler(this.GetLocalUniqueCode))
                })
            });


        }

        private void SettingsCommand(object sender, System.EventArgs e)
        {
            FrmSettings frm = new FrmSettings();
            frm.ShowDialog();
        }

        private void ConnectView(object sender, System.EventArgs e)
        {
            this.ShowCookies();
        }

        private void ConnectRemote(object sender, System.EventArgs e)
        {
            if (rp != null)
            {
                rp.ShowConnections();
            }
        }



        /// <summary>
        /// The MAC is copied to the clipboard only when it is not empty, but the message box shows
        /// either way.
        /// </summary>
        private void GetLocalMac(object sender, System.EventArgs e)
        {
            string r = new Client.BELROBEX.Cmd.MacHelper().GetFirstMacAddress();
            if (!string.IsNullOrEmpty(r))
            {
                Clipboard.SetDataObject(r);
            }
            MessageBox.Show("MAC(已复制):" + r);
        }

        /// <summary>
        /// Sends the JSON entered in the test dialog to the printer with mode 0, the same call as a
        /// PRINT command but with no broadcast of the result.
        /// </summary>
        private void PrintTest(object sender, System.EventArgs e)
        {
            FrmTest frm = new FrmTest();
            if (frm.ShowDialog() == DialogResult.OK)
            {
                string data = frm.JsonDatas;
                JToken j = JToken.Parse(data);
                string datas = j.Value<string>("datas").IfNull();
                _printer.ClientInfo(datas, "", 0);
            }
        }


        /// <summary>
        /// Clipboard failures are ignored, because the code has already been shown in the message
        /// box.
        /// </summary>
        private void GetLocalUniqueCode(object sender, System.EventArgs e)
        {
            MessageBox.Show(Client.BELROBEX.Loger.UniqueCode, "本机标识码");
            try
            {
                Clipboard.SetDataObject(Client.BELROBEX.Loger.UniqueCode);
            }
            catch { }
        }

        protected void OpenSoundList(object sender, EventArgs e)
        {
            try
            {
                Client.BELROBEX.CC301.SoundList frm = new Client.BELROBEX.CC301.SoundList();
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                XFrame.Data.JLogger.Current.Error("[查看来电清单]异常:" + ex.Message, "DemoAppImpl.OpenSoundList", ex);
            }

        }

        /// <summary>
        /// Refuses to start a second printing tool while a process named "BarCode" is running.
        /// Launch errors are logged and shown.
        /// </summary>
        public void OpenPrinterMenuItem_Click(object sender, EventArgs e)
        {
            try
            {

                if (Process.GetProcessesByName("BarCode").Length > 0)
                {
                    MessageBox.Show("亲,打印工具已在运行,不能再次开启！");
                    return;
                }
                Client.BELROBEX.FrmHelper.OpenPrinterProcess(new string[1]);
            }
            catch (Exception ex)
            {

                XFrame.Data.JLogger.Current.Error("[启动条码打印]异常:" + ex.Message, "openPrinterMenuItem_Click", ex);
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        private void PingDomain(object sender, System.EventArgs e)
        {
            Client.BELROBEX.Forms.FrmPing frm = new Client.BELROBEX.Forms.FrmPing();
            frm.Show();
        }

        /// <summary>
        /// The about text ends with the current year taken from the clock.
        /// </summary>
        private void HelpAboutCommand(object sender, System.EventArgs e)
        {
            MessageBox.Show("汽配云客户端(浏览器版)" + System.DateTime.Now.Year.ToString());
        }
    }
}
