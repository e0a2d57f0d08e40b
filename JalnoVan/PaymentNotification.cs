/*
 * Opens a SocketListener on the given address and turns each pushed JSON notice into one
 * "&_&"-joined string raised through OnReceiveEvent; a broken connection is only logged.
 */
using System;
using Newtonsoft.Json.Linq;

namespace JalnoVan
{
    /// <summary>
    /// 收款通知监听：每条通知（JSON：message、speech、domain）以"消息&amp;_&amp;播报文本&amp;_&amp;播报域名"报告
    /// </summary>
    public class PaymentNotification
    {
        private SocketListener _listener;

        public event Action<string> OnReceiveEvent;

        /// <param name="datas">通知服务地址</param>
        public string Listen(string datas)
        {
            _listener = new SocketListener(datas.Trim());
            _listener.Message += notice =>
            {
                // A notice that is not valid JSON throws here, and the listener's receive loop
                // catches and logs it, so the connection stays open.
                JObject j = JObject.Parse(notice);
                // Missing fields become empty parts, so {"message":"paid"} gives "paid&_&&_&".
                OnReceiveEvent?.Invoke(string.Join("&_&", j.Value<string>("message"), j.Value<string>("speech"), j.Value<string>("domain")));
            };
            _listener.Broken += error => XFrame.Data.JLogger.Current.Error("收款通知连接断开：" + _listener.Url + " " + error);
            return _listener.Open();
        }

        public void StopListen()
        {
            _listener.Close();
        }
    }
}
