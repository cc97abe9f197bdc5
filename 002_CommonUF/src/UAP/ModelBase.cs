/*
 * Entry point that the portal calls for this subsystem. SubSysLogin registers the instance as
 * BizCommon.objModel. CallFunction then loads configuration and shows an embedded
 * ControlContainer, whose Load event comes back through BizCommon.FormOpen to FormOpen here.
 * Subclasses override FormCreate to supply the form for a function name.
 */
using System;
using System.Collections.Generic;
using CommonAll.UserSys;
using UFIDA.U8.Portal.Proxy.supports;
using System.Windows.Forms;
using CommonAll.MyForm;

namespace CommonUF.UAP
{
    public class ModelBase : NetLoginable
    {


        protected virtual Form FormCreate(string fun)
        {

            return new FrmTest();
        }

        protected virtual void FormSet(Control ct, Form frm)
        {
            // TopLevel must be false before Parent is set, because WinForms refuses to add a
            // top-level form as a child control.
            frm.TopLevel = false;
            frm.Parent = ct;
            frm.FormBorderStyle = FormBorderStyle.None;
            frm.ControlBox = false;

        }

        public virtual Form FormOpen(Control ct, string fun)
        {
            Form frm;
            try
            {
                frm = FormCreate(fun);
                FormSet(ct,frm);
                
                // FrmV1 forms are shown through their own ShowForm; any other form through Show.
                if (frm is FrmV1)
                {
                    ((FrmV1)frm).ShowForm();
                }
                else
                {
                    frm.Show();
                }
                return frm;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }

        }

        /// <summary>
        /// Configuration folder that CallFunction passes to InitConfig; subclasses can change it.
        /// </summary>
        protected string strConfig = "C:\\SYTEFEN";
        
        public virtual void InitConfig(string path)
        {
            UserInfo.IsNewAbout = true ;//是否启用新的关于系统
            UserInfo.PathConfig = path;
            UserInfo.ConfigInit(path); 

            // Assigned again after ConfigInit, so PathConfig ends as path whatever ConfigInit
            // leaves in it.
            UserInfo.PathConfig = path;
            CommonAll.DataDB.BizCommon.DLLReg();

        }
        //初始化登陆u8

        public virtual bool InitLogin(string user)
        {
            string strMsg = string.Empty;

            if (UserInfo.Login(user, out strMsg))
            {
                return true;
            }
            else
            {
                MessageBox.Show(strMsg);
                return false;
            }
        }

        /// <summary>
        /// 按钮列表
        /// </summary>
        /// <returns></returns>
        public virtual List<string> ButtonList()
        {
            List<string> list = new List<string>();

            list.Add("技术支持");
            return list;
        }
        /// <summary>
        /// 按钮执行
        /// </summary>
        /// <param name="fun"></param>
        public virtual void ButtonExec(string fun)
        {
            // fun is ignored: every button shows the about dialog.
            UserInfo.ShowAbout();
        }

        #region 菜单

        public override object CallFunction(string cMenuId, string cMenuName, string cAuthId, string cCmdLine)
        {
            try
            {
                string fun = string.Empty;

                // The command line must hold a single value with no semicolon, which becomes the
                // function name; otherwise a parameter error is shown and nothing opens.
                string[] s = cCmdLine.Split(';');
                if (s.Length != 1)
                {
                    System.Windows.Forms.MessageBox.Show("系统功能参数设置错误!");
                    return null;
                }

                fun = s[0];

                // Configuration is reloaded on every menu call, before the container is created.
                BizCommon.InitConfig(this.strConfig);

                ControlContainer cb = new ControlContainer();
                cb.Title = cMenuName;
                cb.Fun = fun;
                ShowEmbedControl(cb , cMenuId, true);

            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            return null;
        }

        public override bool SubSysLogin()
        {
            // Without this assignment BizCommon.objModel stays null and the forwarding calls fail.
            BizCommon.objModel = this;
            return true;
        }

        #endregion
    }
}
