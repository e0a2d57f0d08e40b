// Stand-in for the ERP service contract (Zenberex.QPYun.Contract.Data, not served): the packets the callers build and read.
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenberex.QPYun.Contract.Data
{
    public class RequestPacket
    {
        public RequestPacket(string action)
        {
            Action = action;
        }

        public string Action { get; set; }
        public int ShardId { get; set; }
        public Dictionary<string, object> Parameters { get; set; } = new Dictionary<string, object>();

        public void SetParameter(string key, object value)
        {
            Parameters[key] = value;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class ResponsePacket
    {
        public int State { get; set; }
        public Dictionary<string, JToken> Items { get; set; } = new Dictionary<string, JToken>();

        public string GetStringItemValue(string key)
        {
            JToken value;
            return Items.TryGetValue(key, out value) && value != null ? value.ToString() : null;
        }

        public DataTable GetDataTableItemValue(string key)
        {
            JToken value;
            return Items.TryGetValue(key, out value) && value is JArray ? value.ToObject<DataTable>() : null;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
