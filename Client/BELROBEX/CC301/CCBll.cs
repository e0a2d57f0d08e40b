/*
 * Stores call records for the phone box in the local SQLite table SoundList, one row per call,
 * answered or missed. AddCall runs CheckStore before every insert, and the SoundList form reads
 * the same table back page by page.
 */
using System;
using System.Data.SQLite;

namespace Client.BELROBEX.CC301
{
    /// <summary>
    /// 来电记录
    /// </summary>
    public class CCBll
    {
        /// <summary>
        /// 确保录音目录与来电记录库存在
        /// </summary>
        public static void CheckStore()
        {
            System.IO.Directory.CreateDirectory(CCHelper.DirectorySound);
            DBer.CheckFile();
        }

        /// <summary>
        /// 保存一次来电（接通或未接）到SoundList
        /// </summary>
        public static void AddCall(string phone, string file, int rentId, int chainId, int xpartsId, int userId, bool answered)
        {
            // Runs on each insert, so the insert does not depend on CheckStore having been called
            // elsewhere first.
            CheckStore();
            using (SQLiteConnection conn = new SQLiteConnection("data source = " + DBer.fileName))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand("insert into SoundList(NGUID,PHONE,STATE,SOUNDID,UPSTATE,CDATE,RENT,CHAIN,ZENBEREX,USERID) values(@id,@phone,@state,@file,0,@date,@rent,@chain,@xparts,@user)", conn);
                // Each row gets a fresh GUID as NGUID, so repeated calls from the same number
                // remain separate rows.
                cmd.Parameters.AddWithValue("@id", Guid.NewGuid().ToString());
                // A null phone or file is stored as an empty string, not NULL.
                cmd.Parameters.AddWithValue("@phone", phone ?? string.Empty);
                // STATE is 1 for answered and 0 for missed; UPSTATE is always inserted as 0.
                cmd.Parameters.AddWithValue("@state", answered ? 1 : 0);
                cmd.Parameters.AddWithValue("@file", file ?? string.Empty);
                // Local time is stored as text in the sortable yyyy-MM-dd HH:mm:ss form, so string
                // order on CDATE matches time order, which the newest-first list relies on.
                cmd.Parameters.AddWithValue("@date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                cmd.Parameters.AddWithValue("@rent", rentId);
                cmd.Parameters.AddWithValue("@chain", chainId);
                cmd.Parameters.AddWithValue("@xparts", xpartsId);
                cmd.Parameters.AddWithValue("@user", userId);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
