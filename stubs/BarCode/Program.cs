// Stand-in for BarCode.exe, the bar-code printing tool: a plain window that shows the arguments it was given.
using System;
using System.Windows.Forms;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        Application.Run(new Form { Text = "条码打印工具", Controls = { new Label { Dock = DockStyle.Fill, Text = "参数: " + string.Join(" ", args) } } });
    }
}
