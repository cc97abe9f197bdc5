/*
 * Hosts the form for the function named in Fun. On Load it asks BizCommon.FormOpen to embed that
 * form inside this control, and on each resize it gives the form the control's size. Fun must be
 * set before the control loads.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace CommonUF.UAP
{
    public partial class ControlContainer : System.Windows.Forms.UserControl
    {

        string fun = string.Empty;

        public string Fun
        {
            get { return fun; }
            set { fun = value; }
        }

        public string Title
        {
            get { return this.Text; }
            set { this.Text = value; }
        }

        /// <summary>
        /// Stays null if FormOpen failed, which SizeChanged checks.
        /// </summary>
        Form form = null;

        public ControlContainer()
        {
            InitializeComponent();
        }

        private void ControlContainer_Load(object sender, EventArgs e)
        {
            form = BizCommon.FormOpen(this, Fun);
            
        }

        private void ControlContainer_SizeChanged(object sender, EventArgs e)
        {
            if (form != null)
            {
                form.Size = this.Size;
            }

        }

    }
}
