/*
 * After the window first appears, a background task pings the hosts of the three configured
 * service addresses and appends one result line per host to the read-only text box. The lines
 * reach the UI thread through BeginInvoke because the pings run off it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Client.BELROBEX.Forms
{
    /// <summary>
    /// 网络监测：逐个ping配置的服务地址的主机
    /// </summary>
    public class FrmPing : Form
    {
        private readonly TextBox txtResult = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };

        public FrmPing()
        {
            Text = "网络监测";
            Size = new System.Drawing.Size(520, 300);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(txtResult);
            // Shown fires after the window is first displayed, and the pings then run on a pool
            // thread so the window keeps responding while each host may take up to 3 s.
            Shown += (s, e) => Task.Run(() => PingAll());
        }

        private void PingAll()
        {
            // Null or non-absolute addresses are dropped, and addresses on the same host are
            // pinged once, so two services on one host give one line.
            IEnumerable<string> hosts = new[] { AppUtil.BarCodeSoaUrl, AppUtil.PrintReportSoaUrl, AppUtil.DataCenterSoaUrl }
                .Where(u => Uri.IsWellFormedUriString(u, UriKind.Absolute)).Select(u => new Uri(u).Host).Distinct();
            foreach (string host in hosts)
            {
                string line;
                try
                {
                    // Each host has a 3000 ms timeout; a status other than Success, such as
                    // TimedOut, is shown by its name.
                    PingReply reply = new Ping().Send(host, 3000);
                    line = reply.Status == IPStatus.Success ? string.Format("{0}：{1}ms", host, reply.RoundtripTime) : string.Format("{0}：失败（{1}）", host, reply.Status);
                }
                catch (Exception ex)
                {
                    // Ping wraps causes such as name-resolution errors in an inner exception, so
                    // that exception's message is shown when it is present.
                    line = string.Format("{0}：失败（{1}）", host, (ex.InnerException ?? ex).Message);
                }
                // line is a new local on each pass, so each queued UI update appends its own
                // host's text.
                BeginInvoke(new Action(() => txtResult.AppendText(line + "\r\n")));
            }
        }
    }
}
