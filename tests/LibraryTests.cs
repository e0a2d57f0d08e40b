using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Client.BELROBEX;
using Client.BELROBEX.BLL;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>The library's rules that the jobs rest on.</summary>
[Collection("app")]
public class LibraryTests
{
    private readonly App app;

    public LibraryTests(App app)
    {
        this.app = app;
        AppUtil.RentId = 1;
        AppUtil.ChainId = 2;
        AppUtil.ErpUserId = 3;
    }

    private JObject LastCall(string path)
    {
        string call = app.Server.Calls.Last();
        Assert.StartsWith(path + " ", call);
        // Fails unless the newest call went to this path. For "/erp/report {...}" it skips the
        // path and the space, parses the body and returns its Parameters object.
        return (JObject)JObject.Parse(call.Substring(path.Length + 1))["Parameters"];
    }

    [Fact]
    public void PrintInfoGoesToTheReportAddressOnlyForIsview3AndUsesADecodedChainOnlyWhenPositive()
    {
        BLLPrint bll = new BLLPrint();
        var doc = new Dictionary<string, string> { { "billType", "PDH" }, { "billId", "7" }, { "isview", "3" }, { "_ccd", "OQ==" } };
        // With isview 3 the request goes to /erp/report, and the chain comes from the decoded _ccd
        // as "9".
        Assert.Equal(1, bll.GetPrintInfoByNewMethods(doc).State);
        Assert.Equal("9", (string)LastCall("/erp/report")["chainId"]);
        doc["isview"] = "1";
        // A negative decoded chain, -4, is not used: with isview 1 the request goes to
        // /erp/barcode and carries AppUtil.ChainId, 2.
        doc["_ccd"] = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("-4"));
        bll.GetPrintInfoByNewMethods(doc);
        Assert.Equal(2, (int)LastCall("/erp/barcode")["chainId"]);
        Assert.Equal("单据不存在", bll.GetPrintInfoByNew("queue", "none", "3", "", "").GetStringItemValue("message"));
        LastCall("/erp/report");
        Assert.Equal("A007", bll.GetPrintInfo("PDH", "7", "0", "").GetDataTableItemValue("table").Rows[0]["number"]);
    }

    [Fact]
    public void DataCentreCallsFallBackWhenTheServiceCannotBeReached()
    {
        Assert.Equal("02-FC-00-00-00-01", new BLLPrint().GetMacForPrint().Rows[0]["mac"]);
        string url = AppUtil.DataCenterSoaUrl;
        // A .invalid host never resolves, so every data-centre call fails and the fallbacks are
        // used.
        AppUtil.SaveSetting("DataCenterSoaUrl", "http://nohost.invalid/erp/datacenter");
        try
        {
            string before = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
            string date = BLLPrint.GetServerUtcDate();
            // The dates are fixed-width yyyyMMddHHmmss digits, so string order is time order.
            // InRange therefore checks that the fallback date lies between the two readings of the
            // clock.
            Assert.InRange(date, before, DateTime.UtcNow.ToString("yyyyMMddHHmmss"));
            Assert.Null(new BLLPrint().GetMacForPrint());
        }
        finally
        {
            AppUtil.SaveSetting("DataCenterSoaUrl", url);
        }
    }

    private static long[] N(System.Data.DataTable table)
    {
        // Each value must come back as a long; any other column type fails the cast.
        return table.Rows.Cast<System.Data.DataRow>().Select(r => (long)r["N"]).ToArray();
    }

    [Fact]
    public void StorePagesRowsInOrderAndAnEmptyTableGivesNull()
    {
        Client.BELROBEX.CC301.CCBll.CheckStore();
        DBer.ExecuteNonQuery("drop table if exists Paging; create table Paging(N integer)");
        // Starts at -1 so the assertion shows the call wrote 0 for the empty table.
        int count = -1;
        Assert.Null(DBer.ExecuteDatable("Paging", "N", 1, 2, ref count));
        Assert.Equal(0, count);
        DBer.ExecuteNonQuery("insert into Paging values (3),(1),(5),(2),(4)");
        // Sorted 5,4,3,2,1 and cut into pages of 2, page 2 is 3,2. The count is the total number
        // of rows, 5, not the page size.
        Assert.Equal(new long[] { 3, 2 }, N(DBer.ExecuteDatable("Paging", "N desc", 2, 2, ref count)));
        Assert.Equal(5, count);
        // The last page is short: only 1 is left.
        Assert.Equal(new long[] { 1 }, N(DBer.ExecuteDatable("Paging", "N desc", 3, 2, ref count)));
        // 3,1 are the first two rows in the order they were inserted, so order text with a
        // statement appended must not sort by N.
        Assert.Equal(new long[] { 3, 1 }, N(DBer.ExecuteDatable("Paging", "N; drop table Paging", 1, 2, ref count)));
    }

    [Fact]
    public void FileHelperSizesClearsOnlyOldFilesAndCopiesATree()
    {
        string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(Path.Combine(root, "a", "b"));
        File.WriteAllText(Path.Combine(root, "new.txt"), "12345");
        File.WriteAllText(Path.Combine(root, "a", "b", "old.txt"), "123");
        File.SetLastWriteTime(Path.Combine(root, "a", "b", "old.txt"), DateTime.Now.AddMonths(-3));
        // 5 bytes of new.txt plus 3 of the nested old.txt: the size includes subfolders.
        Assert.Equal(8, FileHelper.GetDirectoryLength(root));
        // A folder that does not exist gives 0 instead of an error.
        Assert.Equal(0, FileHelper.GetDirectoryLength(Path.Combine(root, "missing")));

        Assert.True(FileHelper.CopyFilesToNew(root, root + "-copy"));
        Assert.Equal("123", File.ReadAllText(Path.Combine(root + "-copy", "a", "b", "old.txt")));
        Directory.CreateDirectory(Path.Combine(root + "-bad", "a"));
        File.WriteAllText(Path.Combine(root + "-bad", "a", "b"), "a file where the tree has a folder");
        // A file named a/b stands where the copy needs a folder, and CopyFilesToNew reports false
        // rather than throwing.
        Assert.False(FileHelper.CopyFilesToNew(root, root + "-bad"));

        // With 2, the nested file written three months ago is removed and the file just written
        // stays.
        FileHelper.ClearCacheFiles(root, 2);
        Assert.True(File.Exists(Path.Combine(root, "new.txt")));
        Assert.False(File.Exists(Path.Combine(root, "a", "b", "old.txt")));
        // Removes the copy's files whatever their age, so its size drops to 0.
        FileHelper.ClearCacheAllFiles(root + "-copy");
        Assert.Equal(0, FileHelper.GetDirectoryLength(root + "-copy"));
    }

    [Fact]
    public void UpdateLogShowsTheLogOrNoRecord()
    {
        string log = Path.Combine(Application.StartupPath, "updater.log");
        // The window reads updater.log beside the program; when there is none, its first control
        // shows 没有记录.
        File.Delete(log);
        Assert.Equal("没有记录", new Client.BELROBEX.Forms.UpdateLog().Controls[0].Text);
        File.WriteAllLines(log, new[] { "1.0.1 修复打印", "1.0.2 电话盒子" });
        try
        {
            // Each line of the log is shown followed by \n.
            Assert.Equal("1.0.1 修复打印\n1.0.2 电话盒子\n", new Client.BELROBEX.Forms.UpdateLog().Controls[0].Text);
        }
        finally
        {
            // Deleted so the log does not stay behind for later runs.
            File.Delete(log);
        }
    }
}
