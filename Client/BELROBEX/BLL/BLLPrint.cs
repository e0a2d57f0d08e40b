/*
 * Wraps the print-related service calls. Each method builds a RequestPacket naming a server
 * action, adds the tenant and store from AppUtil plus its own arguments, and sends it through a
 * caller bound to a service URL. Most calls go to BarCodeSoaUrl through QPYunERPServerCaller. An
 * isview of "3" switches the template lookups to PrintReportSoaUrl, and the server-date and MAC
 * lookups go through DataCenterServerCaller instead. A State below 1 marks failure; some methods
 * log it, and every method that returns a ResponsePacket returns it either way, so callers decide
 * what to do. No state is kept between calls.
 */
using Zenberex.QPYun.Contract.Data;

namespace Client.BELROBEX.BLL
{
    /// <summary>
    /// 打印业务
    /// </summary>
    public class BLLPrint
    {
        /// <summary>
        /// 获取打印单个模板设置的数据
        /// </summary>
        /// <param name="flagId">打印配置id</param>
        /// <param name="docId">单据id</param>
        /// <param name="rdlcId">打印样式</param>
        /// <param name="localversion">当前模板版本</param>
        /// <param name="isview">是否预览[1:打印;0:预览;2:路由批量打印]</param>
        /// <param name="parameterId">强制模板打印条件id</param>
        /// <returns></returns>
        public ResponsePacket GetPrintInfo(string flagId, string docId,string rdlcId, string localversion,string isview="",string parameterId="")
        {
            QPYunERPServerCaller caller = new QPYunERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl);
            RequestPacket request = new RequestPacket("PrintAction.GetPrintInfo");
            request.ShardId = AppUtil.RentId;
            request.SetParameter("flag_id", flagId);
            request.SetParameter("doc_id", docId);
            // Unlike the other string arguments, rdlc_id goes through _c.ToInt instead of being
            // sent as the raw string.
            request.SetParameter("rdlc_id", XFrame.Util._c.ToInt(rdlcId));
            request.SetParameter("localversion", localversion);
            // parameterId and isview default to empty strings, so a caller that omits them still
            // sends both keys with empty values.
            request.SetParameter("parameterId", parameterId);
            request.SetParameter("chainid", AppUtil.ChainId);
            request.SetParameter("rentid", AppUtil.RentId);
            request.SetParameter("userId", AppUtil.ErpUserId);
            request.SetParameter("isview", isview);
            var result = caller.Entrance(request);
            // A State below 1 is treated as failure. The request and response are written to the
            // server log, but the packet is returned either way, so callers must check State
            // themselves.
            if (result.State < 1)
            {
                Loger.WriteServerLog(string.Concat("[打印页面读取数据失败]参数:", request, ",返回结果:", result), "BLLPrint.GetPrintInfo");
            }
            return result;
        }

        /// <summary>
        /// 新的设置数据格式
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        public ResponsePacket GetPrintInfoByNewMethods(System.Collections.Generic.Dictionary<string,string> dic)
        {
            var url = AppUtil.BarCodeSoaUrl;
            // Only an isview of "3" sends the request to PrintReportSoaUrl; any other value, or no
            // isview key, keeps BarCodeSoaUrl. A null dictionary throws here.
            if(dic.ContainsKey("isview")&&dic["isview"]=="3")
            {
                url = AppUtil.PrintReportSoaUrl;
            }

            //串联门店
            string chainIdTemp = dic.ContainsKey("_ccd") ? new Security().Decode(dic["_ccd"] ?? "").ToString() : "";

            QPYunERPServerCaller caller = new QPYunERPServerCaller(AppUtil.RentId, url);
            RequestPacket request = new RequestPacket("PrintAction.GetPrintInfoByNewMethods");
            request.ShardId = AppUtil.RentId;
            request.SetParameter("rentId", AppUtil.RentId);
            // The decoded store id replaces the logged-in store only when _c.ToInt of it is above
            // 0; otherwise AppUtil.ChainId is sent.
            if (XFrame.Util._c.ToInt(chainIdTemp) > 0)
            {
                request.SetParameter("chainId", chainIdTemp);
            }
            else
            {
                request.SetParameter("chainId", AppUtil.ChainId);
            }
            
            request.SetParameter("userId", AppUtil.ErpUserId);
            // Every dictionary entry is forwarded after the fixed parameters, including isview and
            // the still-encoded _ccd, so the server receives the caller's keys as given.
            foreach (var item in dic)
            {
                request.SetParameter(item.Key, item.Value);
            }
            
            // Unlike GetPrintInfo, a failed State is not logged here; the packet goes straight
            // back to the caller.
            return caller.Entrance(request);
        }




        /// <summary>
        /// 调用 [新版本之后才有的设置,根据moudule和action来确定打印条件]
        /// </summary>
        /// <param name="moduleId">模块id</param>
        /// <param name="action">模块接口</param>
        /// <param name="isview">是否，1打印，2预览，3，批量路由打印，4，wpf预览</param>
        /// <param name="conditionId">打印条件id,打印模板,强制【预览用】</param>
        /// <param name="reportId">指定选择的模板，【预览用】</param>
        /// <returns></returns>
        public ResponsePacket GetPrintInfoByNew(string moduleId, string action, string isview, string conditionId, string reportId)
        {
            var url = AppUtil.BarCodeSoaUrl;
            // Only "3" selects PrintReportSoaUrl; "1", "2" and "4" stay on BarCodeSoaUrl.
            if (isview == "3")
            {
                url = AppUtil.PrintReportSoaUrl;
            }
            QPYunERPServerCaller caller = new QPYunERPServerCaller(AppUtil.RentId, url);
            RequestPacket request = new RequestPacket("PrintAction.GetPrintInfoByNew");
            request.ShardId = AppUtil.RentId;
            request.SetParameter("rentId", AppUtil.RentId);
            request.SetParameter("chainId", AppUtil.ChainId);
            request.SetParameter("moduleid", moduleId);
            request.SetParameter("action", action);
            request.SetParameter("isview", isview);
            // conditionId and reportId are sent under the short keys cid and reportid, and no
            // userId is sent for this action.
            request.SetParameter("cid", conditionId);
            request.SetParameter("reportid", reportId);
            return caller.Entrance(request);
        }





        /// <summary>
        /// 获取打印模板设置的数据
        /// </summary>
        /// <param name="rdlcId">打印模板</param>
        /// <returns></returns>
        public ResponsePacket GetPrintStyle(string rdlcId)
        {
            QPYunERPServerCaller caller = new QPYunERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl);
            RequestPacket request = new RequestPacket("PrintAction.GetPrintStyleDetail");
            request.SetParameter("rdlc_id", rdlcId);
            request.SetParameter("chainid", AppUtil.ChainId);
            request.SetParameter("rentid", AppUtil.RentId);
            var result = caller.Entrance(request);
            // On failure both the request and the response are logged, and the failed packet is
            // still returned.
            if (result.State < 1)
            {
                Loger.WriteServerLog(string.Concat("[获取打印模板失败]参数:", request, ",返回结果:", result), "BLLPrint.GetPrintStyle");
            }
            return result;
        }

        /// <summary>
        /// 从服务器获取UTC日期【格式：yyyyMMddHHmmss】
        /// </summary>
        /// <returns></returns>
        public static string GetServerUtcDate()
        {
            // The local UTC clock, formatted as 14 digits, is the fallback returned when the
            // server call throws or reports a State of 0 or below.
            string str = System.DateTime.UtcNow.ToString("yyyyMMddHHmmss");
            try
            {
                DataCenterServerCaller caller = new DataCenterServerCaller();
                RequestPacket request = new RequestPacket("AccountAction.GetPlatformDate");
                request.SetParameter("utc", "1");  //utc时间
                var result = caller.Entrance(request);
                if (result.State > 0)
                {
                    // On success the server's date item is returned as given, without
                    // reformatting, so its format depends on the server.
                    str = result.GetStringItemValue("date");
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged and swallowed, so this method always returns a string
                // instead of throwing from the server call.
                Loger.WriteServerLog("[获取系统日期异常]" + ex.Message, "BLLPrint.GetServerDate");
            }
            return str;
        }

        /// <summary>
        /// 更新打印次数
        /// </summary>
        /// <param name="billType">单据编码</param>
        /// <param name="billId">单据id</param>
        /// <param name="userId">当前操作用户ID</param>
        /// <param name="isview">是否，1打印，2预览</param>
        /// <returns></returns>
        public ResponsePacket UpdatePrintQty(string billType,int billId, int userId,int isview)
        {
            QPYunERPServerCaller caller = new QPYunERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl);
            RequestPacket request = new RequestPacket("PrintAction.UpdatePrintQty");
            // userId comes from the argument rather than AppUtil.ErpUserId, so the caller chooses
            // which user the count is recorded against.
            request.SetParameter("billId", billId);
            request.SetParameter("billType", billType);
            request.SetParameter("isview", isview);
            request.SetParameter("chainId", AppUtil.ChainId);
            request.SetParameter("rentId", AppUtil.RentId);
            request.SetParameter("userId", userId);
            var result = caller.Entrance(request);
            if (result.State < 1)
            {
                // Only the response is logged on failure, not the request.
                Loger.WriteServerLog(string.Concat("修改打印次数失败,返回结果:" , result), "PrintAction.UpdatePrintQty");
            }
            return result;
        }

        /// <summary>
        /// 获取有背道机配置的mac
        /// </summary>
        /// <returns></returns>
        public System.Data.DataTable GetMacForPrint()
        {
            try
            {
                DataCenterServerCaller caller = new DataCenterServerCaller();
                RequestPacket request = new RequestPacket("CompanyAction.GetMacConfigInfoAll");
                request.SetParameter("rentid", AppUtil.RentId);
                request.SetParameter("chainid", AppUtil.ChainId);
                var result = caller.Entrance(request);
                // Returns the "table" item on success. A State of 0 or below or an exception both
                // end in null, so callers must handle null.
                if (result.State > 0)
                {
                    return result.GetDataTableItemValue("table");
                }
            }
            catch (System.Exception ex)
            {
                Loger.WriteServerLog("[查询打印mac设置]" + ex.Message, "BLLPrint.GetMacForPrint");
            }
            return null;
        }
    }
}
