/*
 * Tests two areas: the EAI helpers, which fill an XML template from a DataSet and post it to a web
 * endpoint, and the portal plug-in's menu, toolbar and login. xUnit creates a new instance for
 * each test, so the constructor reloads the config folder and points the static EAI address at the
 * host before every test. Tests that re-point it, either at a local HttpListener through Listen or
 * at an unreachable port, rely on that reset. Dialogs the code opens are closed by CloseModal,
 * which reports their text.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CommonAll.UserSys;
using CommonUF.EAI;
using CommonUF.UAP;
using UFIDA.U8.Portal.Framework.Actions;
using Xunit;
using EAI = CommonUF.EAI.BizCommon;
using UAP = CommonUF.UAP.BizCommon;

namespace Net48.Tests
{
    /// <summary>002 CommonUF: EAI (E1-E3) against the 001 host and its stand-ins, and the portal plug-in (U1-U4).</summary>
    [Collection("web")]
    public class CommonUFTests
    {
        private const string Url = "http://127.0.0.1:8080";

        /// <summary>
        /// Bracketed names are placeholders filled from the DataSet columns of the same name. This
        /// template is assigned directly only inside the fresh AppDomain, where no configuration
        /// was ever loaded.
        /// </summary>
        private const string Template = "<ufinterface><voucher>[c_Code]<voucher_body><entry>[c_Abstract]</entry></voucher_body></voucher></ufinterface>";

        /// <summary>A model whose config folder is the repo's config/ (the derived models' way to set strConfig).</summary>
        private class ConfigModel : ModelBase
        {
            public ConfigModel()
            {
                // Sets ModelBase's strConfig to the config folder, so the model reads its
                // configuration from there.
                strConfig = SqlServerFixture.Root + "/config";
            }
        }

        /// <summary>
        /// A minimal action whose Id alone selects the toolbar button to run.
        /// </summary>
        private class Action : IAction
        {
            public string Id { get; set; }
        }

        public CommonUFTests()
        {
            new ConfigModel().InitConfig(SqlServerFixture.Root + "/config");
            EAI.Init(Url, string.Empty);
        }

        private static DataSet Voucher(string abstractText)
        {
            DataSet ds = new DataSet();
            DataTable head = ds.Tables.Add("ufinterface");
            head.Columns.Add("KeyNo");
            head.Columns.Add("c_Code");
            head.Rows.Add("9", "PZ0009");
            // The child table's name carries its path under the root, then a number, then the pair
            // of columns that joins each row to its parent row. Here both are KeyNo, so this entry
            // nests under head row 9.
            DataTable entry = ds.Tables.Add("ufinterface/voucher/voucher_body/entry,0,KeyNo,KeyNo");
            entry.Columns.Add("KeyNo");
            entry.Columns.Add("c_Abstract");
            entry.Rows.Add("9", abstractText);
            return ds;
        }

        /// <summary>Runs act and closes the first modal window it opens; gives its message (or its title).</summary>
        private static string CloseModal(System.Action act)
        {
            string text = null;
            // A WinForms timer fires on the UI thread while the dialog's own modal message loop
            // runs, so Tick can find and close the dialog that act is blocked on.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                Form modal = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (modal != null)
                {
                    // Stopped before closing, so a later tick cannot close a second modal form.
                    timer.Stop();
                    // Forms that keep their message in a private msgbox_text field give that text;
                    // any other form gives its title.
                    FieldInfo message = modal.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    text = message != null ? (string)message.GetValue(modal) : modal.Text;
                    modal.Close();
                }
            };
            timer.Start();
            // If act opens no modal form, it returns without pumping messages, the timer never
            // fires and null is returned.
            act();
            timer.Dispose();
            return text;
        }

        [Fact]
        public void E1_InceptAddFillsTheTemplateAndGivesTheImportedKey()
        {
            string msg = string.Empty;
            // On success, msg holds the imported key named by u8voucher_id, which must parse as a
            // positive integer.
            Assert.True(EAI.Incept_Add("voucher", Voucher("办公用品"), "u8voucher_id", ref msg), msg);
            Assert.True(int.Parse(msg) > 0);
            // A value with '&' or '<' goes into the XML escaped, and the endpoint takes it.
            Assert.True(EAI.Incept_Add("voucher", Voucher("A&B <C>"), "u8voucher_id", ref msg), msg);
            Assert.True(int.Parse(msg) > 0);
        }

        [Fact]
        public void E1_InceptBeforeInitAsksForTheAddress()
        {
            // A new AppDomain has its own statics, so EAI there has had neither the constructor's
            // Init nor its config. DoCallBack runs the call inside that domain, and SetData and
            // GetData carry the message back across the boundary.
            AppDomain fresh = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                fresh.DoCallBack(InceptUninitialised);
                Assert.Equal("需要初始化接口地址!", fresh.GetData("msg"));
            }
            finally
            {
                // Unloaded in finally, so the domain does not outlive a failed assertion.
                AppDomain.Unload(fresh);
            }
        }

        private static void InceptUninitialised()
        {
            string msg = string.Empty;
            EAI.UXMLTemplate = Template;
            EAI.Incept_Add("voucher", Voucher("x"), "u8voucher_id", ref msg);
            AppDomain.CurrentDomain.SetData("msg", msg);
        }

        /// <summary>
        /// The cases cover five replies. A reply with the key gives true and the key. A reply whose
        /// dsc counts as success, with no key, gives true and an empty msg. A reply with another
        /// dsc gives false and that dsc. XML without an item gives false and the whole reply. Text
        /// that is not XML gives false and the parser's message.
        /// </summary>
        [Theory]
        [InlineData("<ufinterface><item u8voucher_id=\"7\" dsc=\"ok\"/></ufinterface>", "u8voucher_id", true, "7")]
        [InlineData("<ufinterface><item dsc=\"导入成功\"/></ufinterface>", "u8voucher_id", true, "")]
        [InlineData("<ufinterface><item u8voucher_id=\"7\" dsc=\"导入不成功\"/></ufinterface>", "u8voucher_id", false, "导入不成功")]
        [InlineData("<result>busy</result>", "u8voucher_id", false, "<result>busy</result>")]
        [InlineData("busy", "u8voucher_id", false, "Data at the root level is invalid. Line 1, position 1.")]
        public void E1_TheReplyGivesTheKeyOrTheMessage(string reply, string reKey, bool ok, string expected)
        {
            string msg = string.Empty;
            Listen(reply, delegate { Assert.Equal(ok, EAI.Incept_Add("voucher", Voucher("x"), reKey, ref msg)); });
            Assert.Equal(expected, msg);
        }

        [Fact]
        public void E1_EditAndDeletePostTheirOperationType()
        {
            string msg = string.Empty;
            const string reply = "<ufinterface><item u8voucher_id=\"7\" dsc=\"ok\"/></ufinterface>";
            // Listen returns the posted body, which shows the proc attribute each operation
            // writes.
            Assert.Contains("proc=\"edit\"", Listen(reply, delegate { EAI.Incept_Edit("voucher", Voucher("x"), "u8voucher_id", ref msg); }));
            Assert.Contains("proc=\"delete\"", Listen(reply, delegate { EAI.Incept_Delete("voucher", Voucher("x"), "u8voucher_id", ref msg); }));
        }

        /// <summary>Runs send against a listener that answers reply, with the template read from config/UFXML; gives what was posted.</summary>
        private static string Listen(string reply, System.Action send)
        {
            string posted = null;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:8012/");
            listener.Start();
            // The thread serves exactly one request: it reads the posted body as UTF-8 and answers
            // with reply. Closing the listener while GetContext still waits raises
            // HttpListenerException, which is swallowed so that a send that never posts does not
            // crash the thread.
            Thread answer = new Thread(delegate ()
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    posted = new System.IO.StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    byte[] body = Encoding.UTF8.GetBytes(reply);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (HttpListenerException)
                {
                }
            });
            answer.Start();
            try
            {
                // Re-points EAI at the listener; the next test's constructor points it back at the
                // host.
                EAI.Init("http://127.0.0.1:8012", string.Empty);
                send();
            }
            finally
            {
                // Waits up to five seconds for the answer thread, so posted is read only after it
                // has been written; it stays null if nothing was posted.
                answer.Join(5000);
                listener.Close();
            }
            return posted;
        }

        [Fact]
        public void GetXmlNestsEachLevelUnderItsOwnRow()
        {
            DataSet ds = new DataSet();
            ds.Tables.Add("ufinterface").Columns.Add("KeyNo");
            ds.Tables[0].Rows.Add("1");
            DataTable entry = ds.Tables.Add("ufinterface/voucher/entry,0,KeyNo,KeyNo");
            entry.Columns.Add("KeyNo");
            entry.Columns.Add("Row");
            entry.Rows.Add("1", "1");
            entry.Rows.Add("1", "2");
            entry.Rows.Add("2", "3");
            DataTable aux = ds.Tables.Add("ufinterface/voucher/entry/aux,1,Row,Row");
            aux.Columns.Add("Row");
            aux.Columns.Add("Code");
            aux.Rows.Add("1", "A");
            // Traced through the data: head row KeyNo 1 fills the voucher id. The two entry rows
            // with KeyNo 1 become two entry elements, and the row with KeyNo 2 has no head row and
            // is dropped. The aux row with Row 1 nests only in the first entry, so the second
            // entry has no aux element. The template's newline does not appear in the output.
            string xml = "<ufinterface>\n<voucher id=\"[KeyNo]\"><entry><row>[Row]</row><aux>[Code]</aux></entry></voucher></ufinterface>";
            Assert.Equal("<ufinterface><voucher id=\"1\"><entry><row>1</row><aux>A</aux></entry><entry><row>2</row></entry></voucher></ufinterface>",
                EAI.GetXML(xml, ds));
        }

        [Fact]
        public void E2_SPExecRunsSqlThroughTheWebService()
        {
            // SPExec returns the query's single value as a string.
            Assert.Equal("PZ0002", EAI.SPExec("SELECT c_Code FROM T_PZ_Main WHERE KeyNo = 2"));
        }

        [Fact]
        public void E3_ToUFSendsTheVoucherAndToUFUnTakesItBack()
        {
            string msg = string.Empty;
            // The order matters. The first send succeeds with a key and a second send of the same
            // voucher is refused; the take-back succeeds once and a second take-back is refused,
            // each refusal with its own message.
            Assert.True(BizPZ.ToUF("voucher", "PZ0001", ref msg), msg);
            Assert.True(int.Parse(msg) > 0);
            Assert.False(BizPZ.ToUF("voucher", "PZ0001", ref msg));
            Assert.Equal("凭证已传入!", msg);
            Assert.True(BizPZ.ToUFUn("voucher", "PZ0001", ref msg));
            Assert.False(BizPZ.ToUFUn("voucher", "PZ0001", ref msg));
            Assert.Equal("凭证未传入!", msg);
        }

        [Fact]
        public void ToUFRefreshesOnlyAfterASuccessfulSend()
        {
            string msg = string.Empty;
            // Port 1 is expected to refuse the connection, so the send fails. The voucher's c_UF
            // column then stays empty, which shows the status is written only after a successful
            // send.
            EAI.Init("http://127.0.0.1:1", string.Empty);
            Assert.False(BizPZ.ToUF("voucher", "PZ0002", ref msg));
            Assert.Equal(string.Empty, CommonAll.DataDB.BizCommon.SQLSearchObj("SELECT c_UF FROM T_PZ_Main WHERE c_Code = 'PZ0002'"));
        }

        [Fact]
        public void U1_U4_MenuEmbedsTheFormThatFollowsTheContainerAndShowsTheSizes()
        {
            ModelBase model = new ConfigModel();
            // SubSysLogin runs before CallFunction, which opens FrmTest inside a ControlContainer
            // on model.Window, titled with the given caption.
            model.SubSysLogin();
            model.CallFunction("M01", "样例界面", "M01", "FrmTest");
            try
            {
                ControlContainer container = model.Window.Controls.OfType<ControlContainer>().Single();
                Assert.Equal("样例界面", container.Title);
                FrmTest form = container.Controls.OfType<FrmTest>().Single();
                // After the window is resized, the form still matches its container's size, and
                // clicking its button shows the width and height twice.
                model.Window.Size = new Size(640, 480);
                Assert.Equal(container.Size, form.Size);
                Button button = form.Controls.OfType<Button>().Single();
                Assert.Equal(string.Format("{0},{1},{0},{1}", container.Width, container.Height), CloseModal(button.PerformClick));
            }
            finally
            {
                // Disposing the window in finally keeps the form from outliving the test.
                model.Window.Dispose();
            }
        }

        [Fact]
        public void CallFunctionRefusesACommandLineWithSemicolon()
        {
            ModelBase model = new ConfigModel();
            model.SubSysLogin();
            // A form name containing a semicolon is refused with a message, and no window is
            // created.
            Assert.Equal("系统功能参数设置错误!", CloseModal(delegate { model.CallFunction("M01", "样例界面", "M01", "FrmTest;x"); }));
            Assert.Null(model.Window);
        }

        [Fact]
        public void U2_ToolbarActionShowsTheAbout()
        {
            new ConfigModel().SubSysLogin();
            Assert.Equal(new[] { "技术支持" }, UAP.ButtonList());
            // An action Id is the button name behind a fixed prefix; running it opens the about
            // dialog, whose title CloseModal returns.
            Assert.Equal("关于", CloseModal(delegate { UAP.objToolBar.Run(new Action { Id = "Dratarex_技术支持" }); }));
        }

        [Fact]
        public void U3_InitLoginSignsTheUserInAndRefusesAnUnknownOne()
        {
            new ConfigModel().SubSysLogin();
            // A known user signs in and becomes UserInfo.UserName; an unknown one gets a message
            // box, and InitLogin returns false after that box closes.
            Assert.True(UAP.InitLogin("admin"));
            Assert.Equal("admin", UserInfo.UserName);
            bool ok = true;
            Assert.Equal("用户名不存在!", CloseModal(delegate { ok = UAP.InitLogin("nobody"); }));
            Assert.False(ok);
        }
    }
}
