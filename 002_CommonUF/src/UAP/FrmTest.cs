/*
 * Sample form that ModelBase.FormCreate returns by default; ShowForm sets the label text and shows
 * it. The button reports parent width, parent height, own width and own height, separated by
 * commas.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CommonAll.MyForm;
using CommonAll.UserSys;
using CommonAll;
using CommonAll.CommonFun;
namespace CommonUF.UAP
{
    /// <summary>
    /// 样例界面
    /// </summary>
    public partial class FrmTest : Form
    {
        public FrmTest()
        {
            InitializeComponent();
        }

        public void ShowForm(string text)
        {

            labelX1.Text = text;
            base.Show();


        }

        private void button1_Click(object sender, EventArgs e)
        {
            string Msg = "{0},{1},{2},{3}";

            MessageBox.Show(string.Format(Msg, this.Parent.Size.Width.ToString(), this.Parent.Size.Height.ToString(), this.Size.Width.ToString(), this.Size.Height.ToString()));


        }

    }
}
