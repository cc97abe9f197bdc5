// Stand-in for the ERP portal's plug-in base class (UFIDA.U8.Portal.Proxy.supports.NetLoginable): the portal
// calls SubSysLogin and CallFunction; ShowEmbedControl puts the plug-in's control into the portal's window.
using System.Windows.Forms;

namespace UFIDA.U8.Portal.Proxy.supports
{
    public abstract class NetLoginable
    {
        /// <summary>
        /// The portal's window that embedded controls fill; a plain window is made when none is set.
        /// </summary>
        public Form Window { get; set; }

        public virtual bool SubSysLogin()
        {
            return true;
        }

        public virtual object CallFunction(string cMenuId, string cMenuName, string cAuthId, string cCmdLine)
        {
            return null;
        }

        protected void ShowEmbedControl(Control control, string menuId, bool show)
        {
            if (Window == null || Window.IsDisposed)
            {
                Window = new Form();
            }
            control.Name = menuId;
            Window.Controls.Add(control);
            control.BringToFront();
            Window.Text = control.Text;
            if (show)
            {
                Window.Show();
            }
            // Laid out after it is shown (and loaded), as a portal tab is.
            control.Dock = DockStyle.Fill;
        }
    }
}
