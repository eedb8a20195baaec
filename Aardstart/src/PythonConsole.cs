using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Aardstart
{
    /// <summary>
    /// Shows what the scripts print and takes one line of Python at a time; Enter runs it.
    /// </summary>
    public class PythonConsole : System.Windows.Forms.Form
    {
        private TextBox m_output;
        private TextBox m_input;

        public PythonConsole()
        {
            m_output = new TextBox();
            m_output.Multiline = true;
            m_output.ReadOnly = true;
            m_output.ScrollBars = ScrollBars.Vertical;
            m_output.Font = new Font(FontFamily.GenericMonospace, 9);
            m_output.Dock = DockStyle.Fill;

            m_input = new TextBox();
            m_input.Dock = DockStyle.Bottom;
            m_input.KeyDown += new KeyEventHandler(Input_KeyDown);

            // The output is added first so that it fills what the input line leaves.
            Controls.Add(m_output);
            Controls.Add(m_input);

            this.Text = "Python Console";
            this.Width = 640;
            this.Height = 400;
        }

        private void Input_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                string line = m_input.Text;
                m_input.Clear();
                e.SuppressKeyPress = true;
                Program.execute(line);
                update();
            }
        }

        /// <summary>
        /// Shows all that Program.python_stdout holds, scrolled to its end.
        /// </summary>
        public void update()
        {
            m_output.Text = Encoding.Default.GetString(Program.python_stdout.ToArray());
            m_output.SelectionStart = m_output.Text.Length;
            m_output.ScrollToCaret();
        }
    }
}
