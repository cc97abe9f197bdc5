using System.Windows.Forms;

namespace CommonAll.MyForm
{
    /// <summary>
    /// Base of the program's forms.
    /// </summary>
    public class FrmV1 : Form
    {
        /// <summary>
        /// Shows the form, filling its container when it is embedded in one.
        /// </summary>
        public virtual void ShowForm()
        {
            if (this.Parent != null)
            {
                this.Dock = DockStyle.Fill;
            }
            this.Show();
        }
    }
}
