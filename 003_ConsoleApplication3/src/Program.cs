/*
 * Logs in to U8 through the COM login object, then uses the U8 API broker at the MaterialOut/Add
 * address to create one voucher whose header and body rows come from OutData.xml in the current
 * directory. The login object is shared through a U8EnvContext, which the broker is built with
 * before any arguments are set. Header fields fill the single DomHead row, and each
 * /MainInfo/DataRow element becomes one domBody row. The remaining named arguments are assigned
 * before Invoke. Failures from login, from the call itself or from the API's own result are
 * written to the console.
 */
using System;
using UFIDA.U8.U8APIFramework;
using U8Login;
using System.Xml;
using UFIDA.U8.U8MOMAPIFramework;

namespace ConsoleApplication3
{
    class Program
    {
        static void Main(string[] args)
        {
            U8Login.clsLogin oLogin = new clsLogin();

            string cUserId = "AS"; //账套主管姓名
            string cDate = System.DateTime.Now.ToString("yyyy-MM-dd"); //时间
            string cPassword = ""; //用户帐号密码
            string cSubIP = @"(default)@995"; //SQLServer数据库服务器
            string cAccID = "2017"; //账套号
            string cU8DB = "demo"; //帐套数据库名
            string cU8UserID = "u8user"; //操作员
            string cIP = "192.168.0.254"; //IP地址


            // Login takes every argument by ref, so each one must be a local variable. On failure,
            // the object's ShareString holds the reason printed below.
            bool bLogin = oLogin.Login(ref cUserId, ref cSubIP, ref cAccID, ref cU8DB, ref cU8UserID, ref cDate, ref cIP, ref cPassword);
            if (!bLogin)
            {
                Console.WriteLine("登陆失败，原因：" + oLogin.ShareString);
                // The program returns here, so the COM object is released at once. IsComObject
                // ensures FinalReleaseComObject only runs on a runtime-callable wrapper, since it
                // throws otherwise.
                if (System.Runtime.InteropServices.Marshal.IsComObject(oLogin)) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(oLogin);
                Console.Read();
                return;
            }
            Console.WriteLine("登陆成功！！");


            UFIDA.U8.U8APIFramework.U8EnvContext oContext = new UFIDA.U8.U8APIFramework.U8EnvContext();
            // The broker reads the login through this context, so the assignment has to happen
            // before the broker is constructed below.
            oContext.U8Login = oLogin;

            #region 生成领料单


            UFIDA.U8.U8APIFramework.U8ApiAddress addr = new UFIDA.U8.U8APIFramework.U8ApiAddress("U8API/MaterialOut/Add");
            UFIDA.U8.U8APIFramework.U8ApiBroker broker;
            broker = new UFIDA.U8.U8APIFramework.U8ApiBroker(addr, oContext);

            // Plain arguments are set by name with AssignNormalValue, while the business-object
            // arguments DomHead and domBody are fetched with GetBoParam and filled row by row.
            broker.AssignNormalValue("sVouchType", "11");

            UFIDA.U8.U8APIFramework.Parameter.BusinessObject para;
            para = broker.GetBoParam("DomHead");
            // The header holds exactly one row, and RowCount must be set before para[0] can be
            // indexed.
            para.RowCount = 1;

            XmlDocument xmlDoc = new XmlDocument();
            // Load throws if the file is missing. Any header path that SelectSingleNode does not
            // find returns null, so reading its InnerText throws before the API is ever called.
            xmlDoc.Load(System.Environment.CurrentDirectory + "//OutData.xml");
            para[0]["id"] = "*******";
            para[0]["ccode"] = "*******";
            para[0]["ddate"] = DateTime.Now;
            para[0]["cwhcode"] = xmlDoc.SelectSingleNode("/MainInfo/whcode").InnerText;
            para[0]["cbustype"] = "领料";
            para[0]["cmpocode"] = xmlDoc.SelectSingleNode("/MainInfo/cmpocode").InnerText;
            para[0]["iproorderid"] = xmlDoc.SelectSingleNode("/MainInfo/iproorderid").InnerText;
            para[0]["cpspcode"] = xmlDoc.SelectSingleNode("/MainInfo/cpspcode").InnerText;
            para[0]["vt_id"] = xmlDoc.SelectSingleNode("/MainInfo/vt_id").InnerText;
            para[0]["csource"] = "生产订单";
            para[0]["cmaker"] = "";
            para[0]["bomfirst"] = "0";
            para[0]["imquantity"] = xmlDoc.SelectSingleNode("/MainInfo/imquantity").InnerText;


            UFIDA.U8.U8APIFramework.Parameter.BusinessObject bodyPara = broker.GetBoParam("domBody");
            System.Xml.XmlNodeList nodes = xmlDoc.SelectNodes("/MainInfo/DataRow");
            // There is one body row per DataRow element; for example, three DataRow nodes give
            // rows 0, 1 and 2. With no DataRow elements, RowCount is 0 and the loop adds nothing.
            bodyPara.RowCount = nodes.Count;
            for (int i = 0; i < nodes.Count; i++)
            {
                XmlNode node = nodes.Item(i);
                Console.WriteLine();

                bodyPara[i]["autoid"] = 1000000028;
                bodyPara[i]["cinvcode"] = node.SelectSingleNode("cinvcode").InnerText;
                bodyPara[i]["editprop"] = "A";
                bodyPara[i]["iquantity"] = node.SelectSingleNode("iquantity").InnerText;
                bodyPara[i]["cinvm_unit"] = node.SelectSingleNode("cinvm_unit").InnerText;
                bodyPara[i]["cinva_unit"] = node.SelectSingleNode("cinva_unit").InnerText;
                bodyPara[i]["iinvexchrate"] = node.SelectSingleNode("iinvexchrate").InnerText;
                bodyPara[i]["inum"] = node.SelectSingleNode("inum").InnerText;
                bodyPara[i]["inquantity"] = node.SelectSingleNode("inquantity").InnerText;
                bodyPara[i]["innum"] = node.SelectSingleNode("innum").InnerText;
                bodyPara[i]["cassunit"] = node.SelectSingleNode("cassunit").InnerText;
                bodyPara[i]["impoids"] = node.SelectSingleNode("impoids").InnerText;
                // These two values come from the header elements rather than from the row, so
                // every body row repeats the cmpocode and cpspcode already set on the head.
                bodyPara[i]["cmocode"] = xmlDoc.SelectSingleNode("/MainInfo/cmpocode").InnerText;
                bodyPara[i]["invcode"] = xmlDoc.SelectSingleNode("/MainInfo/cpspcode").InnerText;
                bodyPara[i]["imoseq"] = node.SelectSingleNode("imoseq").InnerText;
                bodyPara[i]["iopseq"] = node.SelectSingleNode("iopseq").InnerText;
                bodyPara[i]["iexpiratdatecalcu"] = 0;
                bodyPara[i]["iorderdid"] = 0;
                bodyPara[i]["iordertype"] = 0;
                bodyPara[i]["isotype"] = 0;
            }

            broker.AssignNormalValue("domPosition", "");

            string conStr = "Provider=SQLOLEDB;SERVER=dbserver.example;UID=sa;PWD=<password>;DATABASE=pubs;";  //填写当前U8环境对应的数据库连接字符串，同时需要引用ADO
            ADODB.Connection cnnFrom = new ADODB.Connection();
            cnnFrom.ConnectionString = conStr;
            // The ADO connection object itself is passed as cnnFrom, not the connection string.
            broker.AssignNormalValue("cnnFrom", cnnFrom);

            string vouchID = "";
            // VouchId goes in empty, and after a successful call it is read back with GetResult.
            broker.AssignNormalValue("VouchId", vouchID);

            MSXML2.IXMLDOMDocument2 domMsg = new MSXML2.DOMDocumentClass();
            broker.AssignNormalValue("domMsg", domMsg);

            broker.AssignNormalValue("bCheck", false);
            broker.AssignNormalValue("bBeforCheckStock", false);
            broker.AssignNormalValue("bIsRedVouch", false);
            broker.AssignNormalValue("sAddedState", "");
            broker.AssignNormalValue("bReMote", false);

            // A false result from Invoke means the call itself failed. This is separate from the
            // API's boolean return value, which is checked in the else branch.
            if (!broker.Invoke())
            {
                Exception exceptionResult = broker.GetException();
                if (exceptionResult != null)
                {
                    // Only these two exception types print a message line. Any other type reaches
                    // just the exception-string check below.
                    if (exceptionResult is MomSysException)
                    {
                        MomSysException msEx = exceptionResult as MomSysException;
                        Console.WriteLine("系统异常：" + msEx.Message);
                    }
                    else if (exceptionResult is MomBizException)
                    {
                        MomBizException msEx = exceptionResult as MomBizException;
                        Console.WriteLine("API异常：" + msEx.Message);
                    }
                    // This runs for every non-null exception, whatever its type, and prints only
                    // when the string is not empty.
                    string argStr = broker.GetExceptionString();
                    if (argStr.Length != 0)
                    {
                        Console.WriteLine("异常原因：" + argStr);
                    }
                }
                // The broker is released on both branches. In this branch, the program ends
                // without waiting for a key.
                broker.Release();
            }
            else
            {
                // The API's boolean return value tells whether the voucher was taken; when not, errMsg
                // is the reason and there is no voucher id.
                bool result = System.Convert.ToBoolean(broker.GetReturnValue());
                // The as cast leaves errMsg null if the result is not a string.
                string errMsg = broker.GetResult("errMsg") as string;
                if (result)
                {
                    Console.WriteLine("broker.GetResult：" + errMsg);
                    // The new voucher's id is read back from the VouchId argument assigned
                    // earlier.
                    string resultVouchID = broker.GetResult("VouchId") as string;
                    Console.WriteLine("broker.GetResult：" + resultVouchID);
                }
                else
                {
                    Console.WriteLine("API返回失败，原因：" + errMsg);
                }

                broker.Release();

                // Waits for input so the console window stays open after the results are printed.
                Console.Read();
            }

            #endregion
        }
    }
}
