/*
 * Static facade that forwards configuration, login, button and form calls to objModel.
 * ModelBase.SubSysLogin sets objModel, so the forwarding calls throw until that has run; FormOpen
 * instead shows the error and returns null.
 */
using System;
using System.Collections.Generic;
using CommonAll.MyForm;
using System.Windows.Forms;
using CommonAll.UserSys;
using UFIDA.U8.Portal.Framework.Actions;

namespace CommonUF.UAP
{
    public class BizCommon
    {
        public static ModelBase objModel = null;

        /// <summary>
        /// Held until InitToolBar replaces it.
        /// </summary>
        public static ToolBarBase objToolBar = new ToolBarBase();
                
        public static void InitConfig(string path)
        {
            BizCommon.objModel.InitConfig(path);
        }

        public static bool InitLogin(string user)
        {
            return BizCommon.objModel.InitLogin(user);
        }
        public static void InitToolBar(ToolBarBase obj)
        {
            objToolBar = obj;
        }

        public static List<string> ButtonList()
        {

            return BizCommon.objModel.ButtonList();
        }

        public static void ButtonExec(string fun)
        {
            BizCommon.objModel.ButtonExec(fun);
        }

        public static Form FormOpen(Control ct, string fun)
        {
            try
            {
                return BizCommon.objModel.FormOpen(ct, fun);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
                return null;
            }
        }

    }
}
