/*
 * Debug dialog in which JSON text is typed and then read through JsonDatas. When the dialog is
 * shown modally, the OK button's DialogResult closes it with OK without needing a click handler.
 */
using System.Windows.Forms;

namespace JalnoVan
{
    /// <summary>
    /// 本地调试：输入打印消息（JSON）
    /// </summary>
    public class FrmTest : Form
    {
        private readonly TextBox txtJson = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };

        public FrmTest()
        {
            Text = "本地调试";
            Size = new System.Drawing.Size(480, 300);
            StartPosition = FormStartPosition.CenterParent;
            Button btnOk = new Button { Text = "确定", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(txtJson);
            Controls.Add(btnOk);
        }

        public string JsonDatas
        {
            get { return txtJson.Text; }
        }
    }
}
