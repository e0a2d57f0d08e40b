/*
 * A small topmost window without a taskbar button shows one message. ShowWin places it at the
 * bottom-right of the primary screen's working area each time, and a user close only hides it, so
 * the same instance can be reused.
 */
using System.Drawing;
using System.Windows.Forms;

namespace JalnoVan
{
    /// <summary>
    /// 收款通知窗口（右下角；关闭只是隐藏，下一条通知再显示）
    /// </summary>
    public class FrmNotifyForm : Form
    {
        private readonly Label lblMessage = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(FontFamily.GenericSansSerif, 14) };

        public FrmNotifyForm()
        {
            Text = "收款通知";
            Size = new Size(320, 160);
            TopMost = true;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Controls.Add(lblMessage);
            FormClosing += (s, e) =>
            {
                // Only user closes are cancelled; closes from code or from application shutdown go
                // ahead and dispose the form.
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    Hide();
                }
            };
        }

        public string ShowMessage
        {
            get { return lblMessage.Text; }
            set { lblMessage.Text = value; }
        }

        public void ShowWin()
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // The working area excludes the taskbar and is read again on each show, so a 1920×1040
            // area with this 320×160 window gives location (1600, 880).
            Location = new Point(area.Right - Width, area.Bottom - Height);
            Show();
        }

        public void CloseWin()
        {
            Hide();
        }
    }
}
