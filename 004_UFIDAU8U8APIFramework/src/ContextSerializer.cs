/*
 * Converts a MomCallContext to and from XML, so that its environment values and by-reference
 * parameters can travel inside message strings. SerializeCallContext builds a new MomCallContext
 * document with EnvContext and ByRefParameters children, while SerializeForReturn rewrites the
 * values inside an existing ByRefParameters element that is in the MOM_XMLNS namespace. On the
 * receiving side, both DeserializeCallContext overloads restore EnvContext, hand the context's
 * data sources to UAPMetaDbAccessor, record extension-entity meta IDs from the message body in
 * __extBoMetaIds, and then call RecoverByRefParameters. RecoverByRefParameters needs those IDs to
 * build new ExtensionBusinessEntity values, so GetMetaIdsFromMsgBody must run first. When an
 * exception occurs, each public method logs its message and stack trace and rethrows them as a
 * plain Exception.
 */
using System;
using System.Xml;
using ADODB;
using MSXML2;
using UFIDA.U8.UAP.VoucherMetaUpgrade;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SelsaRo.AIF.MOM.Common;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;
using UFIDA.U8.MomServiceCommon;
using UFIDA.U8.U8APIFramework.Parameter;

namespace UFIDA.U8.U8APIFramework
{
    /// <summary>.NET上下文序列化器.</summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("F92FF359-C2ED-43a9-A5EE-750E30D28754")]
    public class ContextSerializer
    {
        /// <summary>
        /// Holds the dictionary returned by ByRefParameters for the context most recently handled
        /// by SerializeForReturn or RecoverByRefParameters; RecoverByRefParameters adds and
        /// replaces entries through it.
        /// </summary>
        private Dictionary<string, object> _byRefParams;

        /// <summary>序列化上下文信息.</summary>
        /// <param name="serviceDesc">如果设为null则不会进行参数扩充(源数据类型为空时,不会对Dictionary中没有的参数进行扩充)</param>
        public virtual string SerializeCallContext(string serviceDesc, MomCallContext momCallCtx)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // The skeleton carries no namespace; the string overload of DeserializeCallContext
                // likewise looks up EnvContext and ByRefParameters without one.
                xmlDoc.LoadXml("<MomCallContext><EnvContext></EnvContext><ByRefParameters></ByRefParameters></MomCallContext>");

                momCallCtx.EnvContext.SerializeToXML(ref xmlDoc);//环境变量序列化

                XmlDocument serviceDescDoc = new XmlDocument();
                serviceDescDoc.XmlResolver = null;
                // With serviceDesc null or empty, serviceDescDoc stays empty and its
                // DocumentElement is null, so every parameter type falls back to the runtime type
                // of its value, or to System.Object.
                if (!string.IsNullOrEmpty(serviceDesc))
                {
                    serviceDescDoc.LoadXml(serviceDesc);
                }
                XmlElement serviceElement = serviceDescDoc.DocumentElement;

                XmlNode byRefParamsNode = xmlDoc.DocumentElement.SelectSingleNode("ByRefParameters");
                foreach (KeyValuePair<string, object> entry in momCallCtx.ByRefParameters)
                {
                    XmlElement parameterElement = xmlDoc.CreateElement("Parameter");
                    XmlAttribute attrName = xmlDoc.CreateAttribute("name");
                    XmlAttribute attrType = xmlDoc.CreateAttribute("type");
                    parameterElement.SetAttributeNode(attrName);
                    parameterElement.SetAttributeNode(attrType);

                    string paramName = entry.Key;
                    attrName.Value = paramName;

                    XmlNode paramDefineNode = null;
                    if (serviceElement != null)
                    {
                        // The return value is matched by its direction attribute rather than its
                        // name; every other key is matched by the parameter's name attribute.
                        if (paramName.Equals("retval"))
                        {
                            paramDefineNode = serviceElement.SelectSingleNode("operation/parameters/parameter[@direction='retval']");//取得返回值类型
                        }
                        else
                        {
                            paramDefineNode = serviceElement.SelectSingleNode("operation/parameters/parameter[@name='" + paramName + "']");//根据参数名字取得参数类型
                        }
                    }
                    // Type resolution order: the type attribute from the service description, then
                    // the value's runtime type, then System.Object when the value is null and no
                    // definition was found.
                    string paramTypeFullName = "System.Object";//默认类型
                    object paramValue = entry.Value;

                    if (paramDefineNode != null)
                    {
                        paramTypeFullName = paramDefineNode.Attributes["type"].Value;
                    }
                    else if (paramValue != null)
                    {
                        paramTypeFullName = paramValue.GetType().ToString();
                    }

                    attrType.Value = paramTypeFullName;
                    // A null value is written as an empty element that still keeps its name and
                    // type attributes, so the receiver knows the parameter exists.
                    if (paramValue == null)
                    {
                        parameterElement.InnerText = string.Empty;
                        byRefParamsNode.AppendChild(parameterElement);
                        continue;
                    }

                    // Only the last dot-separated segment, lower-cased, picks the branch: e.g.
                    // MSXML2.DOMDocument becomes domdocument, and System.Int32 becomes int32,
                    // which falls to the default branch and goes to ParseDataValue.
                    string[] sArray = paramTypeFullName.Split(new char[] { '.' });
                    paramTypeFullName = sArray[sArray.Length - 1].ToLower();
                    switch (paramTypeFullName)
                    {
                        // All three DOM type names store the document's xml text; because it is
                        // set through InnerText, it is written as escaped text rather than as
                        // child nodes.
                        case "domdocument":
                            parameterElement.InnerText = (paramValue as DOMDocument).xml;
                            break;
                        case "domdocumentclass":
                            parameterElement.InnerText = (paramValue as DOMDocument).xml;
                            break;
                        case "ixmldomdocument2":
                            parameterElement.InnerText = (paramValue as DOMDocument).xml;
                            break;
                        // An extension entity is written using its own ToString output.
                        case "extensionbusinessentity":
                            parameterElement.InnerText = paramValue.ToString();
                            break;
                        default:
                            // Every other type is converted by MOMEnvContext.ParseDataValue, which
                            // receives the shortened lower-case type name together with the
                            // parameter name.
                            parameterElement.InnerText = MOMEnvContext.ParseDataValue(paramName, paramTypeFullName, paramValue);//序列化
                            break;
                    }
                    byRefParamsNode.AppendChild(parameterElement);
                }
                return xmlDoc.OuterXml;
            }
            catch (Exception e)
            {
                // The message and stack trace are joined, logged and rethrown as a new Exception,
                // so callers receive a plain Exception whatever the original type was.
                string errorInfo = e.Message + e.StackTrace;
                U8APILogger.WriteLog(errorInfo);
                throw new Exception(errorInfo);
            }
        }

        /// <summary>.net序列化返回消息体</summary>
        /// <param name="callCtxXml">调用上下文xml数据</param>
        /// <param name="momCallCtx">返回的MomCallContext对象</param>
        public virtual string SerializeForReturn(string callCtxXml, MomCallContext momCallCtx)
        {
            try
            {
                // Empty input is logged and yields an empty string instead of an exception.
                if (string.IsNullOrEmpty(callCtxXml))
                {
                    U8APILogger.WriteLog("传入字符串为空.");
                    return string.Empty;
                }

                XmlDocument callCtxXmlDoc = new XmlDocument();
                callCtxXmlDoc.XmlResolver = null;
                callCtxXmlDoc.LoadXml(callCtxXml);
                XmlNamespaceManager nsm = new XmlNamespaceManager(callCtxXmlDoc.NameTable);
                nsm.AddNamespace("mom", XMLNameSpace.MOM_XMLNS);

                // The lookup needs ByRefParameters to be in the MOM_XMLNS namespace; when no such
                // element is found, the input string is returned unchanged.
                XmlNode parameterNode = callCtxXmlDoc.SelectSingleNode("//mom:ByRefParameters", nsm);
                if (parameterNode == null)
                {
                    return callCtxXml;//未找到则返回原值
                }
                _byRefParams = momCallCtx.ByRefParameters;

                foreach (XmlNode node in parameterNode.ChildNodes)
                {
                    // Each child must be an element with name and type attributes, and its name
                    // must be a key in the context's dictionary; otherwise the lookup throws, and
                    // the catch below logs and rethrows.
                    string paramName = node.Attributes["name"].Value;
                    string paramTypeFullName = node.Attributes["type"].Value;
                    object paramValue = _byRefParams[paramName];
                    // Only Parameter elements that already exist are rewritten: dictionary entries
                    // without a matching element are not added, and the type attribute already in
                    // the input decides the conversion.
                    if (paramValue == null)
                    {
                        node.InnerText = string.Empty;
                        continue;
                    }
                    // Uses the same type shortening and branch table as SerializeCallContext, so
                    // both forms can be read back by RecoverByRefParameters.
                    string[] sArray = paramTypeFullName.Split(new char[] { '.' });
                    paramTypeFullName = sArray[sArray.Length - 1].ToLower();
                    switch (paramTypeFullName)
                    {
                        case "domdocument":
                            node.InnerText = (paramValue as DOMDocument).xml;
                            break;
                        case "domdocumentclass":
                            node.InnerText = (paramValue as DOMDocument).xml;
                            break;
                        case "ixmldomdocument2":
                            node.InnerText = (paramValue as DOMDocument).xml;
                            break;
                        case "extensionbusinessentity":
                            node.InnerText = paramValue.ToString();
                            break;
                        default:
                            node.InnerText = MOMEnvContext.ParseDataValue(paramName, paramTypeFullName, paramValue);
                            break;
                    }

                }
                return callCtxXmlDoc.OuterXml;
            }
            catch (Exception e)
            {
                string errorInfo = e.Message + e.StackTrace;
                U8APILogger.WriteLog(errorInfo);
                throw new Exception(errorInfo);
            }
        }

        /// <summary>反序列为MomCallContext</summary>
        /// <param name="msg">消息,其消息头中的UserContext节点包含调用上下文.</param>
        /// <param name="callCtx">更新调用上下文信息.</param>
        public virtual void DeserializeCallContext(MOMMessage msg, MomCallContext callCtx)
        {
            string sResult = string.Empty;
            try
            {
                // A null message is only logged, and callCtx is left unchanged.
                if (msg == null)
                {
                    sResult = "传入空消息.";
                    U8APILogger.WriteLog(sResult);
                    return;
                }
                // UserContextData must be well-formed XML, or LoadXml throws; its EnvContext and
                // ByRefParameters are looked up in the MOM_XMLNS namespace.
                string userCtxData = msg.MsgHead.UserContext.UserContextData;
                XmlDocument userCtxDoc = new XmlDocument();
                userCtxDoc.XmlResolver = null;
                userCtxDoc.LoadXml(userCtxData);

                XmlNamespaceManager nsm = new XmlNamespaceManager(userCtxDoc.NameTable);
                nsm.AddNamespace("mom", XMLNameSpace.MOM_XMLNS);

                XmlNode envCtxNode = userCtxDoc.SelectSingleNode("//mom:EnvContext", nsm);

                // A missing EnvContext is logged but does not stop the call: the database
                // connection is not set, and the body and parameters are still processed.
                if (envCtxNode == null)
                {
                    sResult = "UserContext节点构造错误:无EnvContext子节点.";
                    U8APILogger.WriteLog(sResult);
                }
                else
                {
                    callCtx.EnvContext.DeserializeFromXML(envCtxNode);//环境变量反序列化
                    // Set only after EnvContext has been restored, from the context's
                    // U8MetaDataSource and U8AccountDataSource.
                    DBAccess.UAPMetaDbAccessor.SetDbConnection(callCtx.U8MetaDataSource, callCtx.U8AccountDataSource);
                }
                string msgBodyXml = msg.MsgBody.MessageBodyData;
                // GetMetaIdsFromMsgBody must run before RecoverByRefParameters, because recovering
                // an extension entity that is not yet in the dictionary reads its meta ID from
                // __extBoMetaIds. With no body, IDs from an earlier call on this instance stay in
                // place.
                if (string.IsNullOrEmpty(msgBodyXml))
                {
                    sResult = "消息构造错误:无消息体.";
                    U8APILogger.WriteLog(sResult);
                }
                else
                {
                    GetMetaIdsFromMsgBody(msgBodyXml);
                }

                // A missing ByRefParameters element is logged and leaves the parameter dictionary
                // untouched.
                XmlNode byRefParamsNode = userCtxDoc.SelectSingleNode("//mom:ByRefParameters", nsm);
                if (byRefParamsNode == null)
                {
                    sResult = "UserContext节点构造错误:无ByRefParameters子节点.";
                    U8APILogger.WriteLog(sResult);
                }
                else
                {
                    //参数反序列化
                    RecoverByRefParameters(byRefParamsNode, callCtx);
                }
            }
            catch (Exception e)
            {
                string errorInfo = e.Message + e.StackTrace;
                U8APILogger.WriteLog(errorInfo);
                //把错误信息返向外抛，以便在响应消息体中添加错误信息
                throw new Exception(errorInfo);
            }
        }

        /// <summary>
        /// Follows the same sequence as the message overload, but takes the user-context and body
        /// XML strings directly and searches without a namespace, matching the unprefixed skeleton
        /// that SerializeCallContext produces. A null or malformed userContextData makes LoadXml
        /// throw, and that exception is logged and rethrown.
        /// </summary>
        public void DeserializeCallContext(string userContextData, string msgBodyXml, MomCallContext callCtx)
        {
            string sResult = string.Empty;
            try
            {
                XmlDocument userCtxDoc = new XmlDocument();
                userCtxDoc.XmlResolver = null;
                userCtxDoc.LoadXml(userContextData);

                XmlNode envCtxNode = userCtxDoc.SelectSingleNode("//EnvContext");

                if (envCtxNode == null)
                {
                    sResult = "UserContext节点构造错误:无EnvContext子节点.";
                    U8APILogger.WriteLog(sResult);
                }
                else
                {
                    callCtx.EnvContext.DeserializeFromXML(envCtxNode);//环境变量反序列化
                    DBAccess.UAPMetaDbAccessor.SetDbConnection(callCtx.U8MetaDataSource, callCtx.U8AccountDataSource);
                }
                // As in the other overload, the meta IDs are gathered before any parameter is
                // recovered.
                if (string.IsNullOrEmpty(msgBodyXml))
                {
                    sResult = "消息构造错误:无消息体.";
                    U8APILogger.WriteLog(sResult);
                }
                else
                {
                    GetMetaIdsFromMsgBody(msgBodyXml);
                }

                XmlNode byRefParamsNode = userCtxDoc.SelectSingleNode("//ByRefParameters");
                if (byRefParamsNode == null)
                {
                    sResult = "UserContext节点构造错误:无ByRefParameters子节点.";
                    U8APILogger.WriteLog(sResult);
                }
                else
                {
                    //参数反序列化
                    RecoverByRefParameters(byRefParamsNode, callCtx);
                }
            }
            catch (Exception e)
            {
                string errorInfo = e.Message + e.StackTrace;
                U8APILogger.WriteLog(errorInfo);
                throw new Exception(errorInfo);
            }
        }

        /// <summary>.net反序列化消息返回体的ByRefParameters</summary>
        /// <param name="callCtxXml">消息返回体中的ByRefParameters节点xml字符串.</param>
        /// <param name="callCtx">返回的消息体上下文</param>
        public virtual void DeserializeCallContextForReturn(string callCtxXml, MomCallContext callCtx)
        {
            string sResult = string.Empty;
            try
            {
                // Empty input is logged, and the method returns without changing callCtx.
                if (string.IsNullOrEmpty(callCtxXml))
                {
                    sResult = "传入字符串为空.";
                    U8APILogger.WriteLog(sResult);
                    return;
                }
                XmlDocument callCtxDoc = new XmlDocument();
                callCtxDoc.XmlResolver = null;
                callCtxDoc.LoadXml(callCtxXml);

                XmlNamespaceManager nsm = new XmlNamespaceManager(callCtxDoc.NameTable);
                nsm.AddNamespace("mom", XMLNameSpace.MOM_XMLNS);

                // Only the namespaced ByRefParameters element is read. EnvContext and
                // __extBoMetaIds are not touched here, so extension entities not already in
                // callCtx depend on IDs recorded by an earlier DeserializeCallContext call on the
                // same instance.
                XmlNode parameterNode = callCtxDoc.SelectSingleNode("//mom:ByRefParameters", nsm);
                if (parameterNode == null)
                {
                    sResult = "UserContext节点下无ByRefParameters子节点.";
                    U8APILogger.WriteLog(sResult);
                }
                else
                {
                    RecoverByRefParameters(parameterNode, callCtx);
                }
            }
            catch (Exception e)
            {
                string errorInfo = e.Message + e.StackTrace;
                U8APILogger.WriteLog(errorInfo);
                throw new Exception(errorInfo);
            }
        }

        /// <summary>
        /// Maps a parameter name, or retval for the return value, to the meta ID of an
        /// extension-entity parameter; 0 marks a parameter whose uapMetaID was empty. The map
        /// persists on the instance between calls.
        /// </summary>
        Dictionary<string, int> __extBoMetaIds = new Dictionary<string, int>();
        /// <summary>
        /// Reads the body's operation/parameters/parameter elements marked
        /// uapMetaType='extensionEntity' and rebuilds __extBoMetaIds from them; when none match,
        /// the previous map is kept.
        /// </summary>
        private void GetMetaIdsFromMsgBody(string msgBodyXml)
        {
            XmlDocument msgBodyDoc = new XmlDocument();
            msgBodyDoc.XmlResolver = null;
            msgBodyDoc.LoadXml(msgBodyXml);
            XmlNode msgBodyNode = msgBodyDoc.DocumentElement;
            string xpath = "operation/parameters/parameter[@uapMetaType='extensionEntity']";//无需使用命名空间,因为在构造时,所有消息都没有采用命名空间.
            XmlNodeList extParams = msgBodyNode.SelectNodes(xpath);
            if (extParams.Count > 0)
            {
                __extBoMetaIds.Clear();
                //记录下每一个扩展BO的metaId
                foreach (XmlNode param in extParams)
                {
                    string paramName = "";
                    // Each matched element needs a direction attribute, a name unless it is
                    // retval, and a uapMetaID attribute; if one is missing, reading its Value
                    // throws a NullReferenceException.
                    if (param.Attributes["direction"].Value == "retval")
                    {
                        paramName = "retval";
                    }
                    else
                    {
                        paramName = param.Attributes["name"].Value;
                    }
                    string metaId = param.Attributes["uapMetaID"].Value;
                    if (string.IsNullOrEmpty(metaId))
                    {
                        // e.g. uapMetaID="" is stored as 0, which RecoverByRefParameters later
                        // rejects; a non-numeric ID makes Convert.ToInt32 throw.
                        metaId = "0";//使用0做标识
                    }
                    // A duplicate name, such as two retval parameters, makes Add throw an
                    // ArgumentException.
                    __extBoMetaIds.Add(paramName, Convert.ToInt32(metaId));
                }
            }
        }

        /// <summary>Byref参数反序列化</summary>
        private void RecoverByRefParameters(XmlNode byRefNode, MomCallContext momCallCtx)
        {
            // Each child must be an element with name and type attributes. The inner text is
            // trimmed before conversion, so leading and trailing whitespace in a value is lost.
            _byRefParams = momCallCtx.ByRefParameters;
            foreach (XmlNode node in byRefNode.ChildNodes)
            {
                string paramName = node.Attributes["name"].Value;
                string paramType = node.Attributes["type"].Value.Trim();
                string paramValueXml = node.InnerText.Trim();
                string[] sArray = paramType.Split(new char[] { '.' });
                // e.g. a type of MSXML2.IXMLDOMDocument2 becomes ixmldomdocument2.
                paramType = sArray[sArray.Length - 1].ToLower();
                switch (paramType)
                {
                    // Each of the three DOM type names produces a new DOMDocumentClass loaded from
                    // the text, replacing any existing entry under that name.
                    case "domdocument":
                        DOMDocument domDoc = new DOMDocumentClass();
                        domDoc.loadXML(paramValueXml);
                        if (_byRefParams.ContainsKey(paramName))
                        {
                            _byRefParams[paramName] = domDoc;
                        }
                        else
                        {
                            _byRefParams.Add(paramName, domDoc);
                        }
                        break;
                    case "domdocumentclass":
                        DOMDocument domDoc_ = new DOMDocumentClass();
                        domDoc_.loadXML(paramValueXml);
                        if (_byRefParams.ContainsKey(paramName))
                        {
                            _byRefParams[paramName] = domDoc_;
                        }
                        else
                        {
                            _byRefParams.Add(paramName, domDoc_);
                        }
                        break;
                    case "ixmldomdocument2":
                        DOMDocument domDoc2 = new DOMDocumentClass();
                        domDoc2.loadXML(paramValueXml);
                        if (_byRefParams.ContainsKey(paramName))
                        {
                            _byRefParams[paramName] = domDoc2;
                        }
                        else
                        {
                            _byRefParams.Add(paramName, domDoc2);
                        }
                        break;
                    case "extensionbusinessentity":
                        // An existing extension entity is cleared and refilled in place rather
                        // than replaced, so references already held to it see the new data.
                        if (_byRefParams.ContainsKey(paramName))
                        {
                            try
                            {
                                ExtensionBusinessEntity extBO = _byRefParams[paramName] as ExtensionBusinessEntity;
                                extBO.Clear();//全清
                                extBO.Deserialize(paramValueXml);
                            }
                            catch (Exception e)
                            {
                                string errorInfo = "调用扩展BO反序列化方法:Deserialize失败.";
                                U8APILogger.WriteLog(errorInfo + e.StackTrace + e.Message);
                                throw new Exception(errorInfo);
                            }
                            // The continue skips the Add at the end of this case, which would
                            // throw for a key that already exists.
                            continue;
                        }

                        //入口参数消息体中的扩展BO参数.
                        ExtensionBusinessEntity extensionBO = new ExtensionBusinessEntity();
                        // A new entity is initialised with the meta ID recorded by
                        // GetMetaIdsFromMsgBody; a recorded 0 comes from an empty uapMetaID and is
                        // rejected with an exception.
                        if (__extBoMetaIds.ContainsKey(paramName))
                        {
                            int metaId = __extBoMetaIds[paramName];
                            if (metaId == 0)
                            {
                                string errorInfo = "取出扩展BO参数:" + paramName + "的元数据Id失败.请检查消息体！";
                                U8APILogger.WriteLog(errorInfo);
                                throw new Exception(errorInfo);
                            }
                            U8APILogger.WriteLog("调用扩展BO初始化方法：Init(" + metaId + ")");
                            try
                            {
                                extensionBO.Init(metaId);
                            }
                            catch (Exception e)
                            {
                                string errorInfo = "调用扩展BO初始化方法:Init(" + metaId + ")失败.";
                                U8APILogger.WriteLog(errorInfo + e.StackTrace + e.Message);
                                throw new Exception(errorInfo);
                            }
                            U8APILogger.WriteLog("调用扩展BO初始化方法成功.");
                            // Init must succeed before Deserialize is called on the entity.
                            try
                            {
                                extensionBO.Deserialize(paramValueXml);
                            }
                            catch (Exception e)
                            {
                                string errorInfo = "调用扩展BO反序列化方法:Deserialize失败.";
                                U8APILogger.WriteLog(errorInfo + e.StackTrace + e.Message);
                                throw new Exception(errorInfo);
                            }
                            U8APILogger.WriteLog("调用扩展BO反序列化方法成功.");
                        }
                        // When the name has no recorded meta ID, the entity is added without Init
                        // or Deserialize, so its text is not loaded into it.
                        _byRefParams.Add(paramName, extensionBO);
                        break;
                    default:
                        // Every other type is converted by MOMEnvContext.ParseToData using the
                        // shortened type name, then added or overwritten under the parameter name.
                        object paramValue = MOMEnvContext.ParseToData(paramName, paramType, paramValueXml);
                        if (!_byRefParams.ContainsKey(paramName))
                        {
                            _byRefParams.Add(paramName, paramValue);
                        }
                        else
                        {
                            _byRefParams[paramName] = paramValue;
                        }
                        break;
                }
            }
        }
    }
}
