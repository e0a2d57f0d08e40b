/*
 * Keeps recording entries in a local SQLite file in the sound folder under the startup directory.
 * CheckFile creates the file and the SoundList table once, when the file is missing. Each static
 * Execute helper opens its own connection from the shared connection string, runs one statement,
 * disposes the connection and rethrows any error. The constructor only logs when the file is
 * absent and creates nothing, so CheckFile must run first for the helpers to find a table.
 */
using System;
using System.Windows;
using System.Data;
using System.Data.SQLite;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Client.BELROBEX
{
    public class DBer
    {
        /// <summary>
        /// fileName is fixed when the type loads, and connectionStr is built from it once, so
        /// reassigning fileName later does not change where the helpers connect.
        /// </summary>
        public static string fileName = Application.StartupPath + "\\sound\\sounds.db";
        private static string connectionStr = @"data source = " + fileName;
        public DBer()
        {

            if (!System.IO.File.Exists(fileName))
            {
                XFrame.Data.JLogger.Current.Error("数据库保存文件不存在,无法完成录音记录保存！");
            }

        }
        public static void CheckFile()
        {
            if (!System.IO.File.Exists(fileName))
            {
                // CreateFile makes an empty database file, and the table is then created on a
                // fresh connection.
                System.Data.SQLite.SQLiteConnection.CreateFile(fileName);
                using (SQLiteConnection conn = new SQLiteConnection(connectionStr))
                {
                    conn.Open();
                    // arrFieldName and arrFieldType are paired by index, so both arrays must keep
                    // the same length and order; the loop below joins them as "NAME TYPE" pairs.
                    string[] arrFieldName = new string[] { "NGUID", "PHONE", "CNAME", "CID", "STATE", "SOUNDID", "UPSTATE", "CDATE", "LNAME", "LID", "LENTIME", "RENT", "CHAIN", "ZENBEREX", "USERID", "USERNAME" };
                    string[] arrFieldType = new string[] { "TEXT", "TEXT", "TEXT", "INTEGER", "INTEGER", "TEXT", "INTEGER", "TEXT", "TEXT", "INTEGER", "TEXT", "INTEGER", "INTEGER", "INTEGER", "INTEGER", "TEXT" };

                    string table_name = "SoundList";
                    // For example, the first two pairs give "CREATE TABLE IF NOT EXISTS SoundList(
                    // NGUID TEXT, PHONE TEXT".
                    string sSQLCreate = "CREATE TABLE IF NOT EXISTS " + table_name + "( " + arrFieldName[0] + " " + arrFieldType[0];
                    for (int count = 1; count < arrFieldName.Length; count++)
                        sSQLCreate = sSQLCreate + ", " + arrFieldName[count] + " " + arrFieldType[count];
                    sSQLCreate = sSQLCreate + " \u00A0) ";

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = sSQLCreate;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
        public static int ExecuteNonQuery(string sql)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionStr))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                    // Returns the number of rows the statement changed. The SQL string is run as
                    // given, with no parameters.
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public static object ExecuteScalar(string sql)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionStr))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = conn;
                    cmd.CommandText = sql;
                    return cmd.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public static DataSet ExecuteDataSet(string sql)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionStr))
                {
                    DataSet ds = new DataSet();
                    // Fill opens and closes the unopened connection itself, so no explicit Open is
                    // needed here.
                    SQLiteDataAdapter ad = new SQLiteDataAdapter(sql, conn);
                    ad.Fill(ds);
                    ad.Dispose();
                    return ds;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads one page of a whole table. rcount receives the total row count, and the adapter
        /// skips rows to reach the page.
        /// </summary>
        public static DataTable ExecuteDatable(string table, string orderBy, int pageIndex, int pageSize, ref int rcount)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionStr))
                {
                    // Doubling "]" keeps the table name inside the [ ] quoting used below; a null
                    // table becomes an empty name.
                    string safeTable = (table ?? "").Replace("]", "]]");
                    // orderBy is used only if it holds nothing but word characters, spaces,
                    // commas, dots and brackets; anything else drops the ORDER BY clause instead
                    // of failing.
                    bool hasOrder = !string.IsNullOrEmpty(orderBy) && Regex.IsMatch(orderBy, @"^[\w\s,\.\[\]]+$");
                    string sql = "select count(1) as cn from [" + safeTable + "]";
                    // The count runs through ExecuteScalar on its own connection. A table with no
                    // rows returns null without running the page query.
                    int.TryParse(ExecuteScalar(sql).ToString(), out rcount);
                    if (rcount == 0)
                    {
                        return null;
                    }
                    sql = "select * from [" + safeTable + "] " + (!hasOrder ? "" : " order by " + orderBy);
                    DataSet ds = new DataSet();
                    SQLiteDataAdapter ad = new SQLiteDataAdapter(sql, conn);
                    // pageIndex is 1-based. With pageIndex 3 and pageSize 20, start is 40, so Fill
                    // skips 40 rows and loads up to 20 into a table named "table".
                    var start = (pageIndex - 1) * pageSize;
                    ad.Fill(ds, start, pageSize, "table");
                    ad.Dispose();
                    if (ds == null || ds.Tables.Count==0)
                    {
                        return null;
                    }
                    return ds.Tables[0];
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 获取Table集
        /// </summary>
        /// <param name="cmdText">sql语句</param>
        /// <returns>Table集</returns>
        public static DataTable ExecuteDatable(string cmdText)
        {
            // With no rows the reader still loads the columns, so an empty table is returned
            // instead of null.
            DataTable resultDatable = new DataTable();
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionStr))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand(conn);
                    cmd.CommandText = cmdText;
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        resultDatable.Load(reader);
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are rethrown as a new Exception that carries only the original message.
                throw new Exception(ex.Message);
            }
            return resultDatable;
        }
    }
}
