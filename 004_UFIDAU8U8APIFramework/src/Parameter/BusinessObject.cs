/*
 * Holds the rows of a business entity, each a BusinessItem shaped by an EntityMeta, and exposes
 * them to COM callers and to the MOM parameter pipeline. Metadata is loaded either from a card
 * number through ConstructBO or from a MOM parameter's uapMetaID, isBoHead and isBoBody properties
 * through InitWithMomParameter. In both cases the header flag is set first, because it decides
 * which metadata U8MetaStore returns. Callers add rows with NewRow or the indexer, and
 * SerializeToMOMParameter then stores a recordset DOM built by BOToRsConverter in the parameter's
 * Value. For Out, InOut and Return parameters, the parameter's return notification runs
 * DeSerializeFromMOMParameter, which rebuilds the rows from the returned recordset XML, typing
 * values by its schema. The IParameter members forward to the attached MOM parameter and fall back
 * to fixed defaults when none is attached.
 */
using System;
using System.Collections.Generic;
using UFIDA.U8.U8MOMAPIFramework;
using UFIDA.U8.U8APIFramework.Meta;
using System.Xml;
using UFIDA.U8.U8MOMAPIFramework.MomParameter;
using MSXML2;
using System.Runtime.InteropServices;
using UFIDA.U8.MomServiceCommon;
using System.Data;
using ADODB;
using System.Collections;
using System.Xml.XPath;
using System.Globalization;

namespace UFIDA.U8.U8APIFramework.Parameter
{
    /// <remarks>
    /// BO == BusinessObject == 业务对象，也是业务实体。
    /// </remarks>
    [Guid("DB6963E7-0262-4435-AF18-52B9E829AEFF")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class BusinessObject : IU8ApiParameter, IParameter
    {
        #region 成员变量
        /// <summary>
        /// Stays null until InitWithMomParameter or Clone attaches a parameter. The IParameter
        /// members and both serialization methods check it before use.
        /// </summary>
        private IMomParameter __momParameter;
        private EntityMeta __entityMeta;
        private string __metaId = "";
        /// <summary>
        /// Passed to U8MetaStore on every metadata lookup, so it must be set before GetUAPMeta is
        /// called.
        /// </summary>
        private bool __isHeader = true;
        /// <summary>
        /// Filled lazily by the Fields property.
        /// </summary>
        private string[] __fields;
        /// <summary>
        /// Filled only by the DOMDocument property, and only from a parameter value that is already
        /// a DOM.
        /// </summary>
        private DOMDocument __domObj;
        #endregion
        #region 构造方法
        public BusinessObject() { }
        public BusinessObject(string cardNumber, bool isHeader)
        {
            ConstructBO(cardNumber, isHeader);
        }


        [ComVisible(true)]
        public void ConstructBO(string cardNumber,bool isHeader)
        {
            __metaId = cardNumber;
            __isHeader = isHeader;
            // __isHeader is assigned just above because GetUAPMeta reads it. A lookup result that
            // is not an EntityMeta leaves __entityMeta null.
            __entityMeta = GetUAPMeta(this.__metaId, MetaType.ENTITY) as EntityMeta;
            BuildBOStructureWithUAPMeta();
        }
        #endregion

        #region ---------------- 外部开 -----------------
        #region 属性
        /// <summary>
        /// 是否检测所以必输列
        /// </summary>
        [ComVisible(true)]
        public bool NeedFieldsCheck
        {
            // Reads and writes the setting stored on the EntityMeta object, so metadata must be
            // loaded before this property is used.
            get { return __entityMeta.NeedCheck; }
            set { __entityMeta.NeedCheck = value; }
        }

        [ComVisible(false)]
        public IMomParameter MomParameter
        {
            get { return __momParameter; }
        }

        [ComVisible(true)]
        public string CardNumber
        {
            get { return __metaId; }
        }

        [ComVisible(true)]
        public string[] Fields
        {
            get {
                // The key list is copied from the metadata on the first read that finds the cache
                // null or empty, and is returned from the cache afterwards.
                if (__fields == null || __fields.Length == 0)
                {
                    ArrayList keys = new ArrayList();
                    foreach(string s in __entityMeta.Fields.Keys)
                    {
                        keys.Add(s);
                    }
                    __fields = (string[])keys.ToArray(typeof(string));
                }
                return __fields; 
            }
        }

        [ComVisible(false)]
        public UFIDA.U8.U8APIFramework.Meta.EntityMeta EntityMeta
        {
            get { return __entityMeta; }
        }

        [ComVisible(false)]
        public BusinessItemList BusinessItems
        {
            get { return _BusinessItems; }
        }

        [ComVisible(true)]
        public int RowCount
        {
            
            get { return _BusinessItems.Count; }
            set
            {
                // The row count can only grow: a value below Count throws. An equal or larger
                // value builds a new list and copies the existing rows into the same positions.
                if (value < _BusinessItems.Count)
                {
                    throw new MomSysException("BO行数只能扩充，不能缩小");
                }
                BusinessItemList newList = new BusinessItemList(value);
                for (int i = 0; i < _BusinessItems.Count; i++)
                {
                    newList[i] = _BusinessItems[i];
                }
                _BusinessItems = newList;
                U8APILogger.WriteLog("RowCount = " + newList.Count);
            }  
        }
        #endregion 属性

        #region 方法
        [ComVisible(true)]
        public BusinessItem NewRow()
        {
            // Each new row is built from the current metadata and appended, so its index equals
            // the previous Count.
            BusinessItem row = new BusinessItem(this.__entityMeta);
            _BusinessItems.Add(row);
            return row;
        }

        [ComVisible(true)]
        public BusinessItem this[int rowIndex]
        {
            get {
                if (rowIndex < 0) { throw new MomSysException("行号不能小于0"); }
                if (_BusinessItems.Count > rowIndex)
                {
                    U8APILogger.WriteLog("CurRow=" + rowIndex);
                    return _BusinessItems[rowIndex];
                }
                else if (_BusinessItems.Count == rowIndex)
                {
                    U8APILogger.WriteLog("NewRow");
                    return NewRow();
                }
                else
                {
                    //如果恰好是最大BO行数的下一行，则新增，否则报错
                    throw new MomSysException("当前最大行号为" + _BusinessItems.Count + ",不能隔行增加行,请使用NewRow方法增加行");
                }
            }
        }
        #endregion 方法
        #endregion

        #region ------------- 外部的 ---------------
        /// <summary>
        /// If the MOM parameter has a value, it is used and cached only when that value is a
        /// DOMDocument; otherwise __domObj stays null and is checked again on the next access. When
        /// there is no parameter value at all, the BO is converted afresh on each access, so rows
        /// added or changed since the last access show.
        /// </summary>
        private DOMDocument DOMDocument
        {
            get
            {
                if (__domObj == null)
                {
                    if (__momParameter != null && __momParameter.Value != null)
                    {
                        if (__momParameter.Value is DOMDocument)
                        {
                            __domObj = __momParameter.Value as DOMDocument;
                        }
                    }
                    else
                    {
                        return BOToRsConverter.ConvertToRSDOM(this);
                    }
                }
                return __domObj;
            }
        }

        #region ComVisible(false)

        #region 方法
        /// <summary>
        /// 通过参数MOMParameter获得命名空间的xml构造RecordSet后，进行构造
        /// </summary>
        /// <param name="momParameter"></param>
        [ComVisible(false)]
        public void InitWithMomParameter(IMomParameter momParameter)
        {
            __momParameter = momParameter;
            // Only parameters that carry a value back subscribe to the return notification, which
            // reloads the rows through DeSerializeFromMOMParameter.
            if (momParameter.Direction == MomParaDirection.Out || momParameter.Direction == MomParaDirection.InOut || momParameter.Direction == MomParaDirection.Return)
            {
                __momParameter.ReturnNotifyEvent += new MomReturnEventHandler(OnReturnNotifyEvent);
            }
            string cardNumber = momParameter.Properties["uapMetaID"] as string;
            // Both flags are read through ToString, so the isBoHead and isBoBody entries must be
            // present and non-null. The text true in any letter case counts as set.
            __isHeader = momParameter.Properties["isBoHead"].ToString().ToLower() == "true";
            bool isBoBody = momParameter.Properties["isBoBody"].ToString().ToLower() == "true";
            // When neither flag is true the entity is treated as the header. When both are true it
            // is also treated as the header.
            if (__isHeader == false && isBoBody == false)
            {
                __isHeader = true;
            }
            __metaId = cardNumber;
            __entityMeta = GetUAPMeta(cardNumber, MetaType.ENTITY) as EntityMeta;
            // Any existing rows are replaced by empty rows bound to the newly loaded metadata.
            BuildBOStructureWithUAPMeta();
        }

        [ComVisible(false)]
        public IUAPMeta GetUAPMeta(string metaId, MetaType metaType)
        {
            // The header flag chooses between header and body metadata. The cast turns any result
            // that is not an EntityMeta into null.
            return U8MetaStore.GetUAPMeta(metaId, metaType, __isHeader) as EntityMeta;
        }

        private void BuildBOStructureWithUAPMeta()
        {
            // Keeps the row count but discards every value, since each slot gets a fresh
            // BusinessItem.
            for (int i = 0; i < _BusinessItems.Count; i++)
            {
                _BusinessItems[i] = new BusinessItem(this.__entityMeta);
            }
        }

        /// <summary>
        /// 将BO序列化到MOMParameter中
        /// </summary>
        [ComVisible(false)]
        public void SerializeToMOMParameter()
        {
            if (__momParameter != null)
            {
                // An Out parameter carries nothing in, so it gets an empty DOM for the callee to
                // fill. Every other direction gets the current rows converted; this can throw when
                // NeedCheck finds an empty required field, and can store null when the DOM fails
                // to load.
                if (this.Direction == MomParaDirection.Out)
                {
                    U8APILogger.WriteLog("BO参数名：" + Name + "，由于是OUT型直接赋予Dom对象");
                    __momParameter.Value = new MSXML2.DOMDocumentClass();
                }
                else
                {
                    U8APILogger.WriteLog("BO参数名：" + Name + "，方向：" + Direction + "，需要将BO参数转换成Dom对象");
                    __momParameter.Value = BOToRsConverter.ConvertToRSDOM(this);
                }
            }
        }

        /// <summary>
        /// 设置返回通知
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [ComVisible(false)]
        public void OnReturnNotifyEvent(object sender, EventArgs e)
        {
            DeSerializeFromMOMParameter();
        }

        /// <summary>
        /// 从MomBOParameter中反序列化
        /// </summary>
        [ComVisible(false)]
        public void DeSerializeFromMOMParameter()
        {
            // With no parameter attached this does nothing. A value that is not an MSXML DOM, or
            // one whose xml text is empty, throws MomBizException.
            if (__momParameter == null)
                return;
            MSXML2.DOMDocument domObj = __momParameter.Value as MSXML2.DOMDocument;
            if (domObj == null)
            {
                throw new MomBizException(typeof(MomBizException).FullName, "BO对象返回值为空，请检查输入参数！", "BusinessObject", "BusinessObject.DeSerializeFromMOMParameter");
            }
            string xmlStr = domObj.xml;
            if (string.IsNullOrEmpty(xmlStr))
            {
                throw new MomBizException(typeof(MomBizException).FullName, "BO对象返回值为空，请检查输入参数！", "BusinessObject", "BusinessObject.DeSerializeFromMOMParameter");
            }
            XmlDocument recordsetDom = new XmlDocument();
            recordsetDom.LoadXml(xmlStr);
            XmlNamespaceManager xnm = GetNamespaceManager(recordsetDom);
            XPathNavigator xpn = recordsetDom.CreateNavigator();
            // The path needs a root element named xml with rs:data directly under it.
            // GetNamespaceManager also needs all four prefixes declared on that root.
            XPathExpression e = xpn.Compile("//xml/rs:data/z:row");
            e.SetContext(xnm);
            if (e.ReturnType == XPathResultType.Error)
            {
                throw new MomSysException(e.Expression + " 非法，返回错误");
            }
            if (e.ReturnType == XPathResultType.NodeSet)
            {
                //此处是为了防止其他调用drainDOM等方法时，因元数据中有不为空的值时再次调用NeedCheck检查。因为BO的元数据时和NC中的trees中一致
                bool needCheck = this.__entityMeta.NeedCheck;
                this.__entityMeta.NeedCheck = false;
                XPathNodeIterator iter = xpn.Select(e);
                //首先清空所有数据
                this._BusinessItems.Clear();
                Dictionary<string, string> dt = GetDataType(recordsetDom);
                while (iter.MoveNext())
                {
                    BusinessItem row = NewRow();
                    //xpath获取前一定是当前节点的严格按照列的定义顺序排列的生存的RecordSet节点数据结构
                    //所以使用下面循环方式获取，可以避免使用递归或者使用XSLT模板导致        
                    foreach (FieldMeta field in this.__entityMeta.Fields.Values)
                    {
                        // Fields that the returned schema declares are converted by their dt:type;
                        // for example, a number column holding 12.5 becomes the decimal 12.5.
                        // Fields absent from the schema are set to an empty string. A missing
                        // attribute reads as an empty string, which becomes null for every type
                        // except string and unknown types.
                        if (dt.ContainsKey(field.Name))
                        {
                            row[field.Name] = ConvertToBOObject(iter.Current.GetAttribute(field.Name, ""), dt[field.Name]);
                        }
                        else
                        {
                            row[field.Name] = string.Empty;
                        }
                    }
                }
                //还原
                this.__entityMeta.NeedCheck = needCheck;
            }
        }

        /// <summary>
        /// Parse failures return null rather than throwing. float and number parse with the
        /// invariant culture, and float also accepts thousands separators, so 1,234.5 becomes
        /// 1234.5. int, boolean and dateTime use the default TryParse overloads.
        /// </summary>
        private object ConvertToBOObject(string valueStr, string type)
        {
            object value = null;
            switch (type)
            {
                case "string":
                    value = valueStr;
                    break;
                case "int":
                    int iTmp = 0;
                    if (int.TryParse(valueStr, out iTmp))
                    {
                        value = iTmp;
                    }
                    break;
                case "boolean":
                    bool bTmp = false;
                    // bool.TryParse accepts only true or false, in any letter case, so a value of
                    // 1 becomes null.
                    if (bool.TryParse(valueStr, out bTmp))
                    {
                        value = bTmp;
                    }
                    break;
                case "float":
                    double fTmp = 0;
                    if (double.TryParse(valueStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fTmp))
                    {
                        value = fTmp;
                    }
                    break;
                case "dateTime":
                    DateTime dTmp = DateTime.Now;
                    // Dates are parsed with the current culture, unlike the invariant culture used
                    // for float and number.
                    if (DateTime.TryParse(valueStr, out dTmp))
                    {
                        value = dTmp;
                    }
                    break;
                case "number":
                    decimal nTmp = 0;
                    if (decimal.TryParse(valueStr, NumberStyles.Number, CultureInfo.InvariantCulture, out nTmp))
                    {
                        value = nTmp;
                    }
                    break;
                default:
                    value = valueStr;
                    break;
            }
            return value;
        }

        /// <summary>
        /// Maps each schema column name to its dt:type by walking the name list and the type list
        /// in step, so the pairing relies on every AttributeType having one datatype with a
        /// dt:type. The walk stops at the shorter list, and a repeated name keeps its last type.
        /// The method also empties the row list.
        /// </summary>
        private Dictionary<string, string> GetDataType(XmlDocument recordsetDom)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            XmlNamespaceManager xnm = GetNamespaceManager(recordsetDom);
            XPathNavigator xpn = recordsetDom.CreateNavigator();
            XPathExpression col = xpn.Compile("//xml/s:Schema/s:ElementType/s:AttributeType/@name");
            col.SetContext(xnm);

            XPathNavigator xpnT = recordsetDom.CreateNavigator();
            XPathExpression colT = xpnT.Compile("//xml/s:Schema/s:ElementType/s:AttributeType/s:datatype/@dt:type");
            colT.SetContext(xnm);

            if (col.ReturnType == XPathResultType.Error)
            {
                throw new MomSysException(col.Expression + " 非法，返回错误");
            }
            if (col.ReturnType == XPathResultType.NodeSet)
            {
                if (colT.ReturnType == XPathResultType.Error)
                {
                    throw new MomSysException(colT.Expression + " 非法，返回错误");
                }
                if (colT.ReturnType == XPathResultType.NodeSet)
                {
                    XPathNodeIterator cols = xpn.Select(col);
                    XPathNodeIterator colsT = xpnT.Select(colT);
                    //首先清空所有数据
                    this._BusinessItems.Clear();
                    while (cols.MoveNext() && colsT.MoveNext())
                    {
                        result[cols.Current.Value] = colsT.Current.Value;
                    }
                }
            }
            return result;
        }

        private XmlNamespaceManager GetNamespaceManager(XmlDocument recordsetDom)
        {
            // Prefixes are taken from the declarations on the first element named xml. If that
            // element or any of the four xmlns attributes is absent, reading it throws a
            // NullReferenceException.
            XmlNode root = recordsetDom.SelectSingleNode("//xml");
            XmlNamespaceManager xmlNM = new XmlNamespaceManager(recordsetDom.NameTable);
            xmlNM.AddNamespace("dt", root.Attributes["xmlns:dt"].Value);
            xmlNM.AddNamespace("rs", root.Attributes["xmlns:rs"].Value);
            xmlNM.AddNamespace("z", root.Attributes["xmlns:z"].Value);
            xmlNM.AddNamespace("s", root.Attributes["xmlns:s"].Value);
            return xmlNM;
        }

        #endregion 方法

        #region 属性

        /// <summary>
        /// 标识是否为单据头
        /// </summary>
        [ComVisible(true)]
        public bool IsUAPMajorEntity
        {
            get
            {
                // True for header metadata, including when the parameter set neither isBoHead nor
                // isBoBody.
                return this.__isHeader;
            }
        }


        #endregion 属性
        #endregion ComVisible(false)
        #endregion

        #region ------------- 接口开 ---------------
        [ComVisible(false)]
        public UFIDA.U8.U8APIFramework.Meta.IUAPMeta UAPMetaInfo
        {
            get { return __entityMeta; }
        }

        [ComVisible(false)]
        public bool Verify(object data)
        {
            // Accepts any data without inspecting it.
            return true;
        }

        [ComVisible(false)]
        public void Release()
        {
            // The DOM is read once: while there is no parameter value each read converts the rows
            // afresh, so reading it again would build new DOMs. After release, the cached field
            // still refers to the COM object.
            DOMDocument dom = DOMDocument;
            if(dom!=null && Marshal.IsComObject(dom))
                 Marshal.FinalReleaseComObject(dom);
        }
        #endregion ------------- 接口 ---------------
        #region IParameter 成员
        [ComVisible(true)]
        public string Name
        {
            get {
                if (__momParameter == null) return null;
                // The parameter name is returned lower-cased.
                return __momParameter.Name.ToLower();
            }
        }
        [ComVisible(true)]
        public string Type
        {
            get
            {
                if (__momParameter == null) return null;
                return __momParameter.Type;
            }
        }
        [ComVisible(true)]
        public object Value
        {
            get
            {
                if (__momParameter == null) return null;
                return __momParameter.Value;
            }
            set
            {
                if(__momParameter == null) return;
                __momParameter.Value = value; 
            }
        }
        [ComVisible(true)]
        public MomParaDirection Direction
        {
            get
            {
                // The detached defaults are In here, -1 for Index and false for ByRef and
                // IsOptional.
                if (__momParameter == null) return MomParaDirection.In;
                return __momParameter.Direction;
            }
        }
        [ComVisible(true)]
        public int Index
        {
            get {
                if (__momParameter == null) return -1;
                return __momParameter.Index; 
            }
        }
        [ComVisible(true)]
        public bool ByRef
        {
            get {
                if (__momParameter == null) return false;
                return __momParameter.ByRef; 
            }
        }

        [ComVisible(false)]
        public void RaiseRetrunNotice()
        {
        }

        [ComVisible(false)]
        public Dictionary<string, object> Properties
        {
            get {
                if (__momParameter == null) return null;
                return __momParameter.Properties;
            }
        }
        [ComVisible(true)]
        public bool IsOptional
        {
            get
            {
                if (__momParameter == null) return false;
                return __momParameter.IsOptional;
            }
        }

        #endregion
        #region ------------- 内部开 ---------------

        #region IU8ApiParameter 成员
        public BusinessObject Clone(IMomParameter momParameter)
        {
            // Returns this same instance with the parameter attached, not a copy. Unlike
            // InitWithMomParameter, it neither reloads metadata nor subscribes to the return
            // notification.
            __momParameter = momParameter;
            return this;
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        /// <param name="xmlDom"></param>
        public void Deserialize(string xmlDom)
        {
            // An empty string throws before parsing. Every later failure, including the checks
            // below, is logged and rethrown as a MomSysException that carries the original message
            // and stack trace.
            if (string.IsNullOrEmpty(xmlDom))
            {
                throw new U8APIParameterNotNormal("xmlDom");
            }

            XmlDocument doc;
            try
            {
                doc = new XmlDocument();
                doc.LoadXml(xmlDom);

                if (this.__entityMeta == null)
                {
                    throw new MomSysException("元数据描述未初始化，EntityMeta为Null.");
                }

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("rs", "urn:schemas-microsoft-com:rowset");
                // rs:data must be a direct child of the root element. The prefix is resolved
                // through this manager, so the document may use any prefix for the rowset
                // namespace.
                XmlNode dataChunk = doc.DocumentElement.SelectSingleNode("rs:data", nsmgr);
                if (dataChunk == null)
                {
                    throw new MomSysException("传入Xml字符串结构不合法，根结点下不存在“rs:data”节点.");
                }
                // Rows are appended after the existing ones. Every attribute of each child,
                // whatever its name, is stored as a string with no type conversion.
                foreach (XmlNode oneRow in dataChunk.ChildNodes)
                {
                    BusinessItem item = this.NewRow();
                    foreach (XmlAttribute fieldAttri in oneRow.Attributes)
                    {
                        item[fieldAttri.Name] = fieldAttri.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = "BusinessObject：Deserialize失败." + ex.Message + ex.StackTrace;
                U8APILogger.WriteLog(msg);
                throw new MomSysException(msg);
            }
        }
        #endregion

        #region 公共方法
        [ComVisible(true)]
        public MSXML2.DOMDocument ToRSDOM()
        {
            // When the parameter has no value, this converts the current rows on each call.
            return DOMDocument;
        }

        [ComVisible(false)]
        public XmlDocument ToXmlDoc()
        {
            XmlDocument xmlDom = null;
            // The property is read twice, so when the parameter has no value the rows are
            // converted twice and the text comes from the second result.
            if (DOMDocument != null)
            {
                xmlDom = new XmlDocument();
                xmlDom.LoadXml(DOMDocument.xml);
            }
            return xmlDom;
        }

        [ComVisible(true)]
        public override string ToString()
        {
            if (DOMDocument != null)
            {
                return DOMDocument.xml;
            }
            return string.Empty;
        }

        #endregion

        #region 成员变量
        /// <summary>
        /// Created by the field initializer, so the row list exists before any constructor or
        /// ConstructBO runs.
        /// </summary>
        private BusinessItemList _BusinessItems = new BusinessItemList();
        #endregion
        //定义 BO 事件
        public event MomReturnEventHandler ReturnNotifyEvent;
        #endregion
    }
}
