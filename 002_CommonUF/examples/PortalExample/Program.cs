using System;
using System.Drawing;
using System.Windows.Forms;
using CommonUF.UAP;
using UFIDA.U8.Portal.Framework.Actions;

namespace PortalExample
{
    /// <summary>
    /// Does the portal's part for the plug-in: login, one menu call with the control embedded in the portal's
    /// window, the user's login, and the plug-in's buttons on the toolbar.
    /// Arguments: user (default admin), command line of the menu (default FrmTest).
    /// </summary>
    public class Program
    {
        private class PortalAction : IAction
        {
            private readonly string id;

            public PortalAction(string id)
            {
                this.id = id;
            }

            public string Id
            {
                get { return id; }
            }
        }

        [STAThread]
        public static void Main(string[] args)
        {
            string user = args.Length > 0 ? args[0] : "admin";
            string cmdLine = args.Length > 1 ? args[1] : "FrmTest";

            Form portal = new Form();
            portal.Text = "Portal";
            portal.Size = new Size(800, 560);
            ToolStrip toolbar = new ToolStrip();
            portal.Controls.Add(toolbar);

            ModelBase model = new ModelBase();
            model.Window = portal;
            model.SubSysLogin();
            model.CallFunction("CUF01", "样例界面", "CUF01", cmdLine);
            CommonUF.UAP.BizCommon.InitLogin(user);

            foreach (string name in CommonUF.UAP.BizCommon.ButtonList())
            {
                string id = "Dratarex_" + name;
                toolbar.Items.Add(name, null, delegate { CommonUF.UAP.BizCommon.objToolBar.Run(new PortalAction(id)); });
            }
            Application.Run(portal);
        }
    }
}
