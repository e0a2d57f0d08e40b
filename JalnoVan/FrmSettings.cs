/*
 * Builds a label and text box row for every appSettings entry in the configuration file. Save
 * writes each box back through AppUtil.SaveSetting and then closes, so only keys already in the
 * file can be edited here.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Windows.Forms;
using Client.BELROBEX;

namespace JalnoVan
{
    /// <summary>
    /// 设置：程序读取的配置项（服务地址、打印机等），保存到配置文件
    /// </summary>
    public class FrmSettings : Form
    {
        private readonly Dictionary<string, TextBox> boxes = new Dictionary<string, TextBox>();

        public FrmSettings()
        {
            Text = "设置";
            Size = new System.Drawing.Size(560, 260);
            StartPosition = FormStartPosition.CenterParent;
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // The values are read once, at construction, so on save the box contents overwrite any
            // changes made to the file while the window was open.
            foreach (KeyValueConfigurationElement setting in AppUtil.OpenConfig().AppSettings.Settings)
            {
                boxes[setting.Key] = new TextBox { Dock = DockStyle.Fill, Text = setting.Value };
                table.Controls.Add(new Label { Text = setting.Key, AutoSize = true, Anchor = AnchorStyles.Left });
                table.Controls.Add(boxes[setting.Key]);
            }
            Button btnSave = new Button { Text = "保存", Dock = DockStyle.Bottom };
            btnSave.Click += (s, e) =>
            {
                foreach (var item in boxes)
                {
                    // Each call reopens and saves the file, one save per key, and unchanged values
                    // are written too.
                    AppUtil.SaveSetting(item.Key, item.Value.Text);
                }
                Close();
            };
            Controls.Add(table);
            Controls.Add(btnSave);
        }
    }
}
