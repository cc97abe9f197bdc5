/*
 * Wraps the XML string of an extension entity and guards it: the string constructor and the Xml
 * setter accept only text that IsValid approves, and otherwise they log and throw. The entity
 * constructor takes the entity's ToString output without checking it. The stored string can be
 * returned as text or parsed into an XmlDocument. It can also be turned back into an
 * ExtensionBusinessEntity by reading the root metaId attribute, calling Init with it, and then
 * calling Deserialize with the whole string.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Xml;
using UFIDA.U8.MomServiceCommon;

namespace UFIDA.U8.U8APIFramework.Parameter
{
    /// <summary>
    /// 扩展BO的XML封装类
    /// </summary>
    public class ExtensionEntityXML : IExtensionEntityXML
    {
        private string _xml;

        /// <summary>构造，使用xml字符串创建XML对象</summary>
        /// <exception cref="System.Exception" />
        public ExtensionEntityXML(string xml)
        {
            if (!IsValid(xml))
            {
                string error = "构造ExtensionBusinessXML出错:无效XML.";
                U8APILogger.WriteLog(error);
                throw new Exception(error);
            }
            _xml = xml;
        }

        /// <summary>构造，使用ExtensionBusinessEntity创建XML对象</summary>
        public ExtensionEntityXML(ExtensionBusinessEntity extEntity)
        {
            // This path skips IsValid, so the stored text is whatever the entity's ToString
            // returns.
            _xml = extEntity.ToString();
        }

        /// <summary>XML数据</summary>
        /// <value>xml</value>
        /// <exception cref="System.Exception" />
        public string Xml
        {
            get { return _xml; }
            set
            {
                if (!IsValid(value))
                {
                    string error = "ExtensionBusinessXML赋值出错:无效XML.";
                    U8APILogger.WriteLog(error);
                    throw new Exception(error);
                }
                _xml = value;
            }
        }

        /// <summary>取得xml字符串，DOMDocument类型使用</summary>
        public XmlDocument ToXmlDocument()
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(_xml);

            return doc;
        }

        /// <summary>到扩展BO的转化</summary>
        public ExtensionBusinessEntity ToExtensionBusinessEntity()
        {
            ExtensionBusinessEntity extBO = new ExtensionBusinessEntity();
            // The root must carry a numeric metaId: e.g. metaId="12" gives Init(12), while an
            // empty value makes Convert.ToInt32 throw before Deserialize runs.
            extBO.Init(Convert.ToInt32(ToXmlDocument().DocumentElement.GetAttribute("metaId")));
            extBO.Deserialize(_xml);

            return extBO;
        }

        public override string ToString()
        {
            return _xml;
        }

        /// <summary>校验传入XML是否是合法的，具体格式请参见设计文档.</summary>
        /// <param name="xml">需要校验的XML字符串，长度为0将返回false.</param>
        /// <returns>bool值，实际上如果校验不合法可以抛出异常，不过考虑到org.com中对异常不是很好处理，所以作罢.</returns>
        private bool IsValid(string xml)
        {
            // A null argument throws at Trim instead of returning false.
            string strXml = xml.Trim();
            if (strXml.Length == 0)
            {
                U8APILogger.WriteLog("传入空字符串.");
                return false;//空串不是合法的XML
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(strXml);
            }
            catch (XmlException e)
            {
                U8APILogger.WriteLog("不是合法的XML." + e.Message);
                return false;//如果转换并不是合法的XML
            }

            // The root needs a metaId attribute, and every grandchild (a row under each table
            // child) must itself pass IsValid, so rows need metaId too and their own rows are
            // checked recursively: e.g. <e metaId="1"><t><r metaId="2"/></t></e> passes, but
            // removing the row's metaId fails.
            XmlElement docEle = doc.DocumentElement;
            if (docEle != null)
            {
                if (!docEle.HasAttribute("metaId"))
                {
                    U8APILogger.WriteLog("不符合定义的XML结构.节点名：" + docEle.Name);
                    return false;
                }
                IEnumerator childEnumerator = docEle.ChildNodes.GetEnumerator();
                while (childEnumerator.MoveNext())
                {
                    XmlNode tableNode = (XmlNode)childEnumerator.Current;

                    foreach (XmlNode rowNode in tableNode.ChildNodes)
                    {
                        if (!IsValid(rowNode.OuterXml))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
    }
}
