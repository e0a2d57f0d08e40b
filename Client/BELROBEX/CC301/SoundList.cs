/*
 * Shows call records newest first, 20 per page. On load it prepares the store and shows page 1.
 * The previous and next buttons both go through ShowPage, which checks bounds, reloads the grid
 * and gets the total row count back through a ref parameter for the page label.
 */
using System;
using System.Windows.Forms;

namespace Client.BELROBEX.CC301
{
    /// <summary>
    /// 电话录音记录（新的在前，分页）
    /// </summary>
    public class SoundList : Form
    {
        private const int PageSize = 20;
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        private readonly Label lblPage = new Label { AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
        private int pageIndex = 1;
        private int count;

        private int Pages
        {
            // Ceiling division with a floor of 1: count 0 gives 1 page, 20 gives 1, and 41 gives
            // 3.
            get { return Math.Max(1, (count + PageSize - 1) / PageSize); }
        }

        public SoundList()
        {
            Text = "电话录音记录";
            Size = new System.Drawing.Size(800, 500);
            StartPosition = FormStartPosition.CenterScreen;
            Button btnPrev = new Button { Text = "上一页" };
            Button btnNext = new Button { Text = "下一页" };
            btnPrev.Click += (s, e) => ShowPage(pageIndex - 1);
            btnNext.Click += (s, e) => ShowPage(pageIndex + 1);
            FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32 };
            bar.Controls.AddRange(new Control[] { btnPrev, btnNext, lblPage });
            Controls.Add(grid);
            Controls.Add(bar);
            Load += (s, e) =>
            {
                CCBll.CheckStore();
                ShowPage(1);
            };
        }

        private void ShowPage(int page)
        {
            // Rejects pages below 1; the upper bound applies only while count is positive.
            if (page < 1 || (count > 0 && page > Pages))
            {
                return;
            }
            pageIndex = page;
            // count is passed by ref, so the call can refresh it before the label computes Pages
            // from it.
            grid.DataSource = DBer.ExecuteDatable("SoundList", "CDATE desc", pageIndex, PageSize, ref count);
            lblPage.Text = string.Format("第{0}/{1}页，共{2}条", pageIndex, Pages, count);
        }
    }
}
