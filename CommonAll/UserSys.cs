using System;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CommonAll.DataDB;

namespace CommonAll.UserSys
{
    /// <summary>
    /// The config folder, the signed-in user and the about box.
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// The about box as a form of its own (true) or as a message box (false).
        /// </summary>
        public static bool IsNewAbout;

        public static string PathConfig = string.Empty;

        public static string UserName = string.Empty;

        /// <summary>
        /// Reads Config.xml of the config folder and points DBService.m_conn at its connection string.
        /// </summary>
        public static void ConfigInit(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(path, "Config.xml"));
            DBService.m_conn = doc.SelectSingleNode("/Config/ConnectionString").InnerText.Trim();
        }

        /// <summary>
        /// The user must be in B_SysUser with c_Status '正常'; then UserName is the user.
        /// </summary>
        public static bool Login(string user, out string msg)
        {
            SqlCommand cmd = new SqlCommand("SELECT c_Status FROM B_SysUser WHERE c_Code = @Code");
            cmd.Parameters.AddWithValue("@Code", user ?? string.Empty);
            object status;
            try
            {
                using (cmd.Connection = new SqlConnection(DBService.m_conn))
                {
                    cmd.Connection.Open();
                    status = cmd.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
            if (status == null)
            {
                msg = "用户名不存在!";
                return false;
            }
            if (status.ToString() != "正常")
            {
                msg = "此用户已停用!";
                return false;
            }
            UserName = user;
            msg = string.Empty;
            return true;
        }

        public static void ShowAbout()
        {
            AssemblyName an = Assembly.GetExecutingAssembly().GetName();
            string text = an.Name + " " + an.Version + "\r\n用户: " + UserName + "\r\n配置: " + PathConfig;
            if (!IsNewAbout)
            {
                MessageBox.Show(text, "关于");
                return;
            }
            using (Form frm = new Form())
            {
                frm.Text = "关于";
                frm.StartPosition = FormStartPosition.CenterScreen;
                frm.FormBorderStyle = FormBorderStyle.FixedDialog;
                frm.MaximizeBox = false;
                frm.MinimizeBox = false;
                Label lbl = new Label();
                lbl.Text = text;
                lbl.Dock = DockStyle.Fill;
                Button btn = new Button();
                btn.Text = "确定";
                btn.DialogResult = DialogResult.OK;
                btn.Dock = DockStyle.Bottom;
                frm.Controls.Add(lbl);
                frm.Controls.Add(btn);
                frm.AcceptButton = btn;
                frm.ShowDialog();
            }
        }
    }
}
