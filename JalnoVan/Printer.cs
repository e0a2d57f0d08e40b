/*
 * Runs one print job. The page's JSON parameters, plus source and mode, go to BLLPrint, whose
 * response supplies a template, a data table, a bill type and a bill id. On success each row is
 * merged into the template and printed, and the bill's print count is then raised by one for the
 * current ERP user. Service failures and exceptions are logged and reported in the returned
 * "state:message" text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using Client.BELROBEX;
using Client.BELROBEX.BLL;
using Newtonsoft.Json.Linq;
using Zenberex.QPYun.Contract.Data;

namespace JalnoVan
{
    /// <summary>
    /// 打印：向服务取单据数据与模板，按模板逐行打印，并更新打印次数
    /// </summary>
    public class Printer
    {
        /// <param name="datas">页面传来的打印参数（JSON对象）</param>
        /// <param name="source">来源</param>
        /// <param name="mode">0：管理打印端；1：收银打印</param>
        /// <returns>"状态:消息"，状态1为成功</returns>
        public string ClientInfo(string datas, string source, int mode)
        {
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                foreach (JProperty p in JObject.Parse(datas).Properties())
                {
                    // String values are copied as they are; a number such as 5 becomes "5", and a
                    // nested object becomes its JSON text.
                    dic[p.Name] = p.Value.ToString();
                }
                // source and mode are set after the page fields, so they replace any keys of the
                // same name sent by the page.
                dic["source"] = source;
                dic["mode"] = mode.ToString();
                BLLPrint bll = new BLLPrint();
                ResponsePacket result = bll.GetPrintInfoByNewMethods(dic);
                string message = result.GetStringItemValue("message");
                // A state below 1 is returned unchanged, for example "-2:" followed by the service
                // message.
                if (result.State < 1)
                {
                    Loger.WriteServerLog(string.Concat("[打印失败]参数:", datas, ",返回结果:", result), "Printer.ClientInfo");
                    return result.State + ":" + message;
                }
                Print(result.GetStringItemValue("template"), result.GetDataTableItemValue("table"));
                // This runs only after Print returns, so a print that throws leaves the count
                // unchanged.
                bll.UpdatePrintQty(result.GetStringItemValue("billType"), XFrame.Util._c.ToInt(result.GetStringItemValue("billId")), AppUtil.ErpUserId, 1);
                return "1:" + message;
            }
            catch (Exception ex)
            {
                Loger.WriteErrorLog(string.Concat("[打印异常]参数:", datas, ",来源:", source, ",", ex.Message), ex);
                return "0:" + ex.Message;
            }
        }

        /// <summary>
        /// 每行数据按模板（{列名}为占位）填好后打印到设置的打印机（未设置时为默认打印机）
        /// </summary>
        private void Print(string template, DataTable table)
        {
            // All lines are built before printing so that PrintPage can dequeue them across pages.
            Queue<string> lines = new Queue<string>();
            foreach (DataRow row in table.Rows)
            {
                string text = template;
                foreach (DataColumn column in table.Columns)
                {
                    // Plain text substitution: template "{Name} x{Qty}" with Name=Tea and Qty=2
                    // gives "Tea x2". A placeholder with no matching column stays as written, and
                    // DBNull becomes empty.
                    text = text.Replace("{" + column.ColumnName + "}", Convert.ToString(row[column]));
                }
                // Splitting on \n and then trimming \r handles both \n and \r\n line endings.
                foreach (string line in text.Split('\n'))
                {
                    lines.Enqueue(line.TrimEnd('\r'));
                }
            }
            using (PrintDocument document = new PrintDocument())
            using (Font font = new Font(FontFamily.GenericSansSerif, 10))
            {
                string printerName = AppUtil.Setting("PrinterName");
                // A missing or empty PrinterName setting leaves the default printer in place.
                if (!string.IsNullOrEmpty(printerName))
                {
                    document.PrinterSettings.PrinterName = printerName;
                }
                document.PrintPage += (s, e) =>
                {
                    float y = e.MarginBounds.Top;
                    // A line is drawn only if its full height fits above the bottom margin, so a
                    // 900-unit margin area with 15-unit lines holds 60 lines.
                    while (lines.Count > 0 && y + font.GetHeight(e.Graphics) <= e.MarginBounds.Bottom)
                    {
                        e.Graphics.DrawString(lines.Dequeue(), font, Brushes.Black, e.MarginBounds.Left, y);
                        y += font.GetHeight(e.Graphics);
                    }
                    // HasMorePages makes the framework raise PrintPage again for the remaining
                    // lines.
                    e.HasMorePages = lines.Count > 0;
                };
                // Print returns only after every page has been rendered, so disposing the font and
                // document afterwards does not cut the job short; an empty table still raises one
                // PrintPage, which draws nothing.
                document.Print();
            }
        }
    }
}
