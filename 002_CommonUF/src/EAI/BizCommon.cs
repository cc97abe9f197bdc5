/*
 * Builds XML documents from template files filled with DataSet rows, posts them to an import page,
 * and reads back a key or an error from the reply. Init must run first: it sets the import URL,
 * the web service URL, the credentials and the template folder, all kept in static fields that
 * every caller shares. Incept_Add, Incept_Edit and Incept_Delete all go through Incept. Incept
 * loads a template, lets GetXML expand it table by table, fills in [opertype], sends the result
 * with InceptToUF and checks the reply in getReKey.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Data;
using System.Xml;
using CommonUF.UFWeb;
using System.Net;
using MSXML2;
using System.Runtime.InteropServices;
using CommonAll.UserSys;
using System.IO;


namespace CommonUF.EAI
{
    public class BizCommon
    {
        /// <summary>
        /// When true, SaveDebug writes each outgoing XML and each failed reply to a new file; when
        /// false it writes nothing.
        /// </summary>
        public static bool IsTest = false;
        /// <summary>
        /// When false, Incept still builds and logs the XML but skips sending and reply parsing,
        /// returning true with msg untouched.
        /// </summary>
        public static bool IsSend = true;
        /// <summary>
        /// A non-empty value replaces the template file for every Incept call until it is set back
        /// to empty.
        /// </summary>
        public static string UXMLTemplate = string.Empty;
        private static string url = string.Empty;

        private static string pathxml = string.Empty;

        /// <summary>
        /// Encoding name used both to read templates and to write debug files; empty means the
        /// StreamReader and StreamWriter defaults.
        /// </summary>
        public static string TextCode = string.Empty;
        /// <summary>
        /// Proxy built by the first SPExec call and kept afterwards, so its URL and credentials
        /// come from the Init that ran before that first call.
        /// </summary>
        private static Service sv = null;
        private static string urlSV = string.Empty;
        private static string user = string.Empty;
        private static string pwd = string.Empty;

        /// <summary>
        /// 初始化各个参数
        /// </summary>
        /// <param name="url">接口url</param>
        /// <param name="pathxml">接口xml模版路径,参数为空时，用 UserInfo.PathConfig\\UFXML\\ 做路径</param>
        /// <param name="user">u8用户</param>
        /// <param name="pwd">u8密码</param>
        public static void Init(string url, string pathxml, string user,string pwd)
        {
            BizCommon.url = url + "/import.asp";

            BizCommon.urlSV = url + "/UFWeb/Service.asmx";

            BizCommon.user = user;

            BizCommon.pwd = pwd;

            if (pathxml == string.Empty)
            {
                BizCommon.pathxml = UserInfo.PathConfig + "\\UFXML\\";

            }
            else
            {
                BizCommon.pathxml = pathxml;
                
            }
        }
        /// <summary>
        /// 初始化各个参数
        /// </summary>
        /// <param name="url">接口url</param>
        /// <param name="pathxml">接口xml模版路径,参数为空时，用 UserInfo.PathConfig\\UFXML\\ 做路径</param>
        public static void Init(string url, string pathxml)
        {
            BizCommon.Init(url, pathxml,string.Empty,string.Empty);
        }

        /// <summary>
        /// Returns true with msg holding the reply attribute named by reKey. On failure msg holds
        /// the raw reply, the reply's dsc text or an exception message. A missing template node or
        /// a non-XML reply also ends here as false.
        /// </summary>
        private static bool Incept(string xmlFile, DataSet dsData,string reKey,string opertype, ref string msg)
        {
            try
            {
                string strXML = string.Empty;
                if (UXMLTemplate == string.Empty)
                {
                    strXML = GetTemplate(xmlFile);
                }
                else
                {
                    strXML = UXMLTemplate;
                }
                // The template is filled before [opertype] is replaced, so a DataSet column named
                // opertype would take that placeholder first.
                strXML = GetXML(strXML, dsData);


                strXML = strXML.Replace("[opertype]", opertype);

                BizCommon.SaveDebug(strXML);

                if (IsSend)
                {

                // InceptToUF returns false only when the post itself failed; the reply body is
                // judged next by getReKey.
                if (!InceptToUF(strXML, ref msg))
                {
                    BizCommon.SaveDebug(msg);
                    return false;
                   
                }

                // msg is both the reply passed in and the out target, so afterwards it holds the
                // key or the error text instead of the raw reply.
                if (!getReKey(msg, reKey, out msg))
                {
                    return false;
                    
                }
                }
                return true;
            }
            catch (Exception exception)
            {
                msg = exception.Message;
                return false;
                
            }
        }


        public static bool Incept_Add(string xmlFile, DataSet dsData,string reKey, ref string msg)
        {
            return Incept(xmlFile, dsData, reKey, "add", ref msg);
        }

        public static bool Incept_Edit(string xmlFile, DataSet dsData, string reKey, ref string msg)
        {
            return Incept(xmlFile, dsData, reKey, "edit", ref msg);
        }

        public static bool Incept_Delete(string xmlFile, DataSet dsData, string reKey, ref string msg)
        {
            return Incept(xmlFile, dsData, reKey, "delete", ref msg);
        }

        /// <summary>
        /// Runs a query through the web service and returns its text result; any exception,
        /// including an unreachable service, yields an empty string.
        /// </summary>
        public static string SPExec(string sql)
        {
            if (sv == null)
            {
                sv = new Service();
                if (user != string.Empty)
                {
                    sv.Credentials = new NetworkCredential(user, pwd);
                }
                sv.Url = urlSV;
            }
            string msg;
            try
            {

            msg = sv.SQLSearchObj(sql);
            }
            catch
            {
                msg = string.Empty;
            }

            return msg;

        }

        /// <summary>
        /// 接口webservice地址
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool InceptToUF(string xml, ref string msg)
        {
            XMLHTTPClass http = null;
            try
            {
                // Only Init sets url, so an empty url means Init has not run; the message asks for
                // the interface address to be initialized.
                if (url == string.Empty)
                {
                    msg = "需要初始化接口地址!";
                    return false;
                }
                http = new XMLHTTPClass();
                // The third argument false makes the request synchronous, so send blocks and
                // responseText is ready on the next line.
                http.open("POST", url, false, null, null);
                http.send(xml);
                msg = http.responseText;

                return true;
            }
            catch (Exception exception)
            {
                msg = exception.Message;
                return false;
            }
            finally
            {
                if (http != null && Marshal.IsComObject(http)) Marshal.FinalReleaseComObject(http);
            }
        }

        /// <summary>
        /// Parses the import reply, which needs an ufinterface/item element. Without one it returns
        /// false with the whole reply as strKey. Otherwise success depends on the item's dsc
        /// attribute: "ok" in any case counts, as does text containing 成功 but not 不成功. On success
        /// strKey is the key attribute (empty if absent); on failure it is the dsc text.
        /// </summary>
        private static bool getReKey(string strBPM, string nodename, out string strKey)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(strBPM);
            XmlNode node = document.SelectSingleNode("ufinterface/item");
            if (node == null)
            {
                strKey = strBPM;
                return false;
            }
            string key = string.Empty;
            // The key is read only when nodename appears in the reply text as an attribute on item.
            if ((document.InnerXml.IndexOf(nodename) != -1) && (nodename != "") && (node.Attributes[nodename] != null))
            {
                key = node.Attributes[nodename].Value;
            }
            string dsc = node.Attributes["dsc"].Value;
            if ((dsc.ToUpper() == "OK") || (dsc.Contains("成功") && !dsc.Contains("不成功")))
            {
                strKey = key;
                return true;
            }
            else
            {
                strKey = dsc;
                return false;
            }
        }


        /// <summary>
        /// Expands the template with every table of dsData. The parsed document is only used to
        /// find fragments by XPath, and all edits are string replacements on xml. xml is first
        /// rewritten as OuterXml so that fragments taken from nodes match its text exactly. Tables
        /// filled as children during recursion land in tableList, so the loop expands only tables
        /// not yet handled.
        /// </summary>
        public static string GetXML(string xml, DataSet dsData)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);

            xml = xmldoc.OuterXml;

            List<string> tableList = new List<string>();

            for (int i = 0; i < dsData.Tables.Count; i++)
            {
                if (tableList.Contains(dsData.Tables[i].TableName))
                {
                    continue;
                }
                //得到模板数据
                string strNode = getxmlnode(dsData.Tables[i]);
                // A first name part that matches no node makes SelectSingleNode return null and
                // this line throw, which Incept reports as false.
                string strXML = xmldoc.SelectSingleNode(strNode).OuterXml;
                //从顶级表里开始替换，[]对应的表，[]//构造，循环一个xml片段返回模板
                string text = getXML(xmldoc, strXML, dsData, dsData.Tables[i], i, ref tableList);
                xml = xml.Replace(strXML, text);
                tableList.Add(dsData.Tables[i].TableName);
            }

            return xml;
        }
        /// <summary>
        /// 构造模板
        /// </summary>
        /// <param name="xmldoc"></param>
        /// <param name="strXML"></param>
        /// <param name="dsData"></param>
        /// <param name="dataTable"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private static string getXML(XmlDocument xmldoc, string strXML, DataSet dsData, DataTable dataTable, int index, ref List<string> tableList)
        {
            // Repeats the fragment once per row and concatenates the copies; a table with no rows
            // yields an empty string, which removes the fragment from the output.
            string text = string.Empty;
            foreach (DataRow dr in dataTable.Rows)
            {
                //顺便向下深度找一层，接着返回xml
                string strRowXML = getXMLReplace(xmldoc, dsData, strXML, index, dr, ref tableList);

                // Child fragments are filled before the row's own placeholders. A placeholder
                // inside a child therefore takes the child row's value, and only names missing
                // from the child table fall back to the parent row.
                text += GetXMLReplace(strRowXML, dr);
            }
            return text;
        }

        private static string getXMLReplace(XmlDocument xmldoc, DataSet dsData, string strXML, int index, DataRow dr, ref List<string> tableList)
        {
            // Only tables after index can be children, so a child table must follow its parent in
            // the DataSet. A table counts as a child when its second name part equals index.
            for (int i = index + 1; i < dsData.Tables.Count; i++)
            {
                //级联关系
                if (!IsLink(dsData, index, i))
                {
                    continue;
                }
                //关联条件列
                string drcolumn = getdatacolumn(dsData.Tables[i]);
                //dataset上一层列
                string columnname = getcolumnname(dsData.Tables[i]);

                // Child rows are those whose fourth-part column equals the parent row's third-part
                // column, with quotes doubled. For example, parts KeyNo,KeyNo and a parent value
                // of 12 give the filter " KeyNo = '12'".
                string strwh = string.Format(" {0} = '{1}'", columnname, dr[drcolumn].ToString().Replace("'", "''"));

                DataRow[] drs = dsData.Tables[i].Select(strwh);

                string strM1Node = getxmlnode(dsData.Tables[i]);
                string strM1Node1 = xmldoc.SelectSingleNode(strM1Node).OuterXml;

                string strM2Node = string.Empty;


                for (int j = 0; j < drs.Length; j++)
                {
                    DataRow drM2 = drs[j];

                    //递归，将一级表数据替换
                    string strM1Text = getXMLReplace(xmldoc, dsData, strM1Node1, i, drM2, ref tableList);

                    strM2Node += GetXMLReplace(strM1Text, drM2);

                    

                }
                //当前替换
                // With no matching child rows the child fragment is removed entirely rather than
                // left with placeholders.
                if (drs.Length == 0)
                {
                    strXML = strXML.Replace(strM1Node1, "");
                }
                else
                {
                    strXML = strXML.Replace(strM1Node1, strM2Node);
                }

                tableList.Add(dsData.Tables[i].TableName);
            }
            return strXML;
        }

        /// <summary>
        /// True when table j names table i as its parent; a table with no second name part gets -1
        /// and never matches, since indices start at 0.
        /// </summary>
        private static bool IsLink(DataSet ds, int i, int j)
        {
            return i == getLayNo(ds.Tables[j]);
        }


        /// <summary>
        /// Each [ColumnName] placeholder gets the row value, XML-escaped; DBNull becomes an empty string.
        /// </summary>
        private static string GetXMLReplace(string xml, DataRow dr)
        {
            foreach (DataColumn dc in dr.Table.Columns)
            {
                xml = xml.Replace("[" + dc.ColumnName + "]", System.Security.SecurityElement.Escape(dr[dc].ToString()));
            }

            return xml;
        }

        /// <summary>
        /// 模版数据源 template,用接口模版构造正确格式
        /// </summary>
        /// <param name="type">模版名称</param>
        /// <returns></returns>
        public static string GetTemplate(string type)
        {
            string file = string.Format(pathxml + "{0}.XML", type);

            
            StreamReader sr = null;
            if (TextCode == string.Empty)
            {
                sr= new StreamReader(file);
            }
            else {
                sr = new StreamReader(file, System.Text.Encoding.GetEncoding(TextCode));
            
            }
            string xml = sr.ReadToEnd();
            sr.Close();
            xml = xml.Replace("\n", "");
            return xml;

        }




        #region 表扩展属性
        private static string charGet(DataTable dt, int index)
        {
            // Table names hold comma-separated parts: template node XPath, parent table index,
            // parent column and child column. For example,
            // "ufinterface/voucher/voucher_body/entry,0,KeyNo,KeyNo" is a child of table 0 joined
            // on KeyNo. A missing part reads as an empty string.
            string[] parts = dt.TableName.Split(',');
            if (parts.Length > index)
            {
                return parts[index];
            }
            else
            {
                return string.Empty;
            }

        }

        private static string getxmlnode(DataTable dt)
        {
            return charGet(dt, 0);
        }

        private static int getLayNo(DataTable dt)
        {
            string slayno = charGet(dt, 1);
            if (slayno == string.Empty)
            {
                return -1;
            }
            return  CommonAll.CommonFun.BizDataConvert.ToInt( slayno);
            
        }
        private static string getdatacolumn(DataTable dt)
        {
            return charGet(dt, 2);

        }
        private static string getcolumnname(DataTable dt)
        {
            return charGet(dt, 3);

        }
        #endregion

        public static void SaveDebug(string text)
        {
            if (IsTest)
            {
                // Each call writes a new file named by a fresh GUID in the config folder, so no
                // earlier debug file is overwritten.
                string strPath = UserInfo.PathConfig + "\\" + Guid.NewGuid().ToString() + ".xml";

                StreamWriter sw = null;
                if (TextCode == string.Empty)
                {
                    sw = new StreamWriter(strPath);
                }
                else
                {
                    sw = new StreamWriter(strPath, false, System.Text.Encoding.GetEncoding(TextCode));

                }
            
            sw.Write(text);
            sw.Close();
            }

        }
    }
}
