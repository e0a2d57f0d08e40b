/*
 * Holds the login context passed between parts of the client: tenant, store, session token and
 * user id as plain get/set properties. A string dictionary carries further parameters, which are
 * read through GetKeyValue.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using XFrame.Data;
using Newtonsoft.Json;
using System.Management;
using Zenberex.QPYun.Contract.Data;
using System.Drawing.Imaging;

namespace Client.BELROBEX
{
    /// <summary>
    /// 运行参数类
    /// </summary>
    public class FrmArgs
    {
         private int _currentRentId;

        /// <summary>
        /// 当前登录的租户id
        /// </summary>
        public int CurrentRentId
        {
            get { return _currentRentId; }
            set { _currentRentId = value; }
        }

        private int _currentChainId;

        /// <summary>
        /// 当前登录的门店id
        /// </summary>
        public int CurrentChainId
        {
            get { return _currentChainId; }
            set { _currentChainId = value; }
        }

        private String _currentToken;
        /// <summary>
        /// 当前登录会话凭证
        /// </summary>
        public String CurrentToken
        {
            get { return _currentToken; }
            set { _currentToken = value; }
        }

        private int _currentErpUserId;
        /// <summary>
        /// 当前登录用户编码
        /// </summary>
        public int CurrentErpUserId
        {
            get { return _currentErpUserId; }
            set { _currentErpUserId = value; }
        }

        /// <summary>
        /// 参数
        /// </summary>
        public Dictionary<string, string> KeyValues { get; set; }

        /// <summary>
        /// 获取参数的值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetKeyValue(string key)
        {
            // A null dictionary or a missing key gives string.Empty, so callers can look up any
            // key without checking first. A value that is present goes through _c.IfNull before it
            // is returned.
            if (KeyValues != null && KeyValues.ContainsKey(key))
            {
                return XFrame.Util._c.IfNull(KeyValues[key]);
            }
            return string.Empty;
        }
    }
}
