/*
 * Asks the bar-code service whether the current session token still belongs to the given rent,
 * chain and user, and reduces the response state to 1 or 0.
 */
using Zenberex.QPYun.Contract.Data;

namespace Client.BELROBEX.BLL
{
    /// <summary>
    /// 条码业务
    /// </summary>
    public class BLLBarCode
    {
        /// <summary>
        /// 校验会话凭证是否属于该租户、门店与用户
        /// </summary>
        /// <returns>1：已登录；0：未登录或服务不可达</returns>
        public int CheckUserByToken(FrmArgs args)
        {
            try
            {
                QPYunERPServerCaller caller = new QPYunERPServerCaller(args.CurrentRentId, AppUtil.BarCodeSoaUrl);
                RequestPacket request = new RequestPacket("AccountAction.CheckUserByToken");
                // The rent id is sent twice, as the caller's RentId header and as the packet's
                // ShardId.
                request.ShardId = args.CurrentRentId;
                request.SetParameter("rentId", args.CurrentRentId);
                request.SetParameter("chainId", args.CurrentChainId);
                request.SetParameter("userId", args.CurrentErpUserId);
                request.SetParameter("token", XFrame.Util._c.IfNull(args.CurrentToken));
                // Any positive State counts as logged in, so State 2 gives 1; zero or negative
                // gives 0.
                return caller.Entrance(request).State > 0 ? 1 : 0;
            }
            catch (System.Exception ex)
            {
                Loger.WriteServerLog("[校验登录]" + ex.Message, "BLLBarCode.CheckUserByToken");
                return 0;
            }
        }
    }
}
