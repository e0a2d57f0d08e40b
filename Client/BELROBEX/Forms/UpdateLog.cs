/*
 * Shows the update history. On construction the form reads updater.log from the startup directory
 * into its read-only text box, and keeps the default text when the file is missing.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace Client.BELROBEX.Forms
{
    public partial class UpdateLog : Form
    {

        readonly string path = Application.StartupPath + "\\updater.log";

        public UpdateLog()
        {
            InitializeComponent();
            ReadLog();
        }

        public void ReadLog()
        {
            try
            {
                if(File.Exists(path))
                {
                    StringBuilder sb = new StringBuilder();
                    using(StreamReader sr = new StreamReader(path,Encoding.Default))
                    {
                        String line;
                        // Read and display lines from the file until the end of
                        // the file is reached.
                        while ((line = sr.ReadLine()) != null)
                        {
                            // Lines are re-joined with "\n", so a newline also follows the last
                            // line.
                            sb.Append(line + "\n");
                        }
                        richTextBox1.Text = sb.ToString();
                    }
                }
                
            }
            catch (IOException e)
            {
                // Only an IOException is caught and shown in a message box; other exceptions
                // propagate out of the constructor.
                MessageBox.Show(e.Message); 
            }
        }
    }
}
