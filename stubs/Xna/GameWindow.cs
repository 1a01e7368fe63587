// Stand-in for Microsoft XNA Framework 3.1, which cannot run here: only the members that
// ElsaNex.XNA calls, written from those callers, on Windows Forms.
using System.Windows.Forms;

namespace Microsoft.Xna.Framework
{
    public class GameWindow
    {
        public bool AllowUserResizing
        {
            get { return Form.FormBorderStyle == FormBorderStyle.Sizable; }
            set { Form.FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle; }
        }

        public string Title
        {
            get { return Form.Text; }
            set { Form.Text = value; }
        }

        internal GameWindow(Form Form)
        {
            this.Form = Form;
        }

        private readonly Form Form;
    }
}
