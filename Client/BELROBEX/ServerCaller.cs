/*
 * Posts a request packet as JSON over HTTP to a service address and parses the JSON reply into a
 * response packet. The rent id given at construction goes out in a RentId header on each call, and
 * DataCenterServerCaller takes its rent id and address from AppUtil.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Zenberex.QPYun.Contract.Data;

namespace Client.BELROBEX
{
    /// <summary>
    /// ERP服务调用：请求包以JSON提交到服务地址，返回响应包
    /// </summary>
    public class QPYunERPServerCaller
    {
        private readonly int _rentId;
        private readonly string _url;

        public QPYunERPServerCaller(int rentId, string url)
        {
            _rentId = rentId;
            _url = url;
        }

        public ResponsePacket Entrance(RequestPacket request)
        {
            // A new WebClient is created for each call, and UTF-8 is used both to send the body
            // and to decode the reply.
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                client.Headers["RentId"] = _rentId.ToString();
                // UploadString throws WebException on network failure or an HTTP error status, so
                // callers get an exception rather than a failed packet.
                return JsonConvert.DeserializeObject<ResponsePacket>(client.UploadString(_url, JsonConvert.SerializeObject(request)));
            }
        }
    }

    /// <summary>
    /// 数据中心服务调用
    /// </summary>
    public class DataCenterServerCaller : QPYunERPServerCaller
    {
        /// <summary>
        /// The rent id and address are read once at construction, so a later change to
        /// AppUtil.RentId does not affect an existing instance.
        /// </summary>
        public DataCenterServerCaller() : base(AppUtil.RentId, AppUtil.DataCenterSoaUrl)
        {
        }
    }

    public class Security
    {
        public object Decode(string value)
        {
            return XFrame.Util.Coder.Decrypt(value);
        }
    }
}
