/*
 * Holds the rows of one extension business object for COM and .NET callers, and shapes them
 * according to an ExtensionBOMeta. The metadata comes from a constructor or from Init, and it must
 * be present before rows are added or any output is made. Rows are ExtensionItem objects, and each
 * row can carry nested ExtensionBusinessEntity children, one per sub-metadata name. The data
 * leaves as a DataTable, a DataSet that includes the nested tables, an ADO Recordset, or an XML
 * string from ToString. Deserialize reads that XML back, recursing into children. Failures are
 * logged through U8APILogger and rethrown as MomSysException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Xml;
using UFIDA.U8.U8APIFramework.Meta;
using ADODB;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;
using System.Reflection;
using SelsaRo.AIF.MOM.Common.MessageObjectModel.ParameterModel;
using SelsaRo.AIF.MOM.Common;
using UFIDA.U8.MomServiceCommon;
using UFIDA.U8.U8MOMAPIFramework;

namespace UFIDA.U8.U8APIFramework.Parameter
{
    /// <summary>
    /// 扩展BO封装类
    /// </summary>
    [Guid("A874DAF0-14EB-4b07-B92F-56F91E527499")]
    [ProgId("UFIDA.U8.U8APIFramework.Parameter.ExtensionBusinessEntity")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ExtensionBusinessEntity : IExtensionBusinessEntity
    {
        #region 构造函数
        /// <summary>
        /// 构造扩展BO实体
        /// </summary>
        public ExtensionBusinessEntity()
        {
        }

        /// <summary>
        /// 构造扩展BO实体
        /// </summary>
        /// <param name="extBoMeta">扩展BO元数据</param>
        public ExtensionBusinessEntity(ExtensionBOMeta extBoMeta)
        {
            _extBoMeta = extBoMeta;
        }

        /// <summary>
        /// Takes the source's metadata and its ExtensionItems value and creates no new items. A
        /// null source throws NullReferenceException.
        /// </summary>
        public ExtensionBusinessEntity(ExtensionBusinessEntity extEntity)
        {
            _extBoMeta = extEntity.ExtensionBOMeta;
            _extItems = extEntity.ExtensionItems;
        }
        #endregion
        /// <summary>
        /// 获取扩展BO名称
        /// </summary>
        public string Name
        {
            get
            {
                // Gives an empty string, not null, before any metadata is set.
                if (_extBoMeta == null)
                {
                    return "";
                }
                return _extBoMeta.Name;
            }
        }

        /// <summary>
        /// 获取扩展BO元数据
        /// </summary>
        [ComVisible(false)]
        public ExtensionBOMeta ExtensionBOMeta
        {
            get
            {
                return _extBoMeta;
            }
        }

        /// <summary>
        /// 获取子扩展BO名称
        /// </summary>
        public string[] SubBONames
        {
            get
            {
                // Null both before metadata is set and when the metadata has no children.
                if (_extBoMeta != null)
                {
                    return _extBoMeta.SubMetaNames;
                }
                return null;
            }
        }

        /// <summary>
        /// 扩展BO数据列表
        /// </summary>
        [ComVisible(false)]
        public ExtensionItemList ExtensionItems
        {
            get
            {
                return _extItems;
            }
            set
            {
                _extItems = value;
            }
        }

        /// <summary>
        /// 初始化公开字段状态
        /// </summary>
        public void Init(Int32 metaId)
        {
            // Replaces only the metadata. Rows already in the list keep the field and sub-entity
            // layout of the metadata they were built from.
            _extBoMeta = U8MetaStore.GetExtensionBOMeta(metaId);
        }

        /// <summary>
        /// 获取每行有效的Item数（行数）
        /// </summary>
        public int ItemCount
        {
            get
            {
                return _extItems.Count;
            }
            set
            {
                // Equal is allowed. Asking for fewer rows than exist throws, so use Remove or
                // Clear to drop rows.
                if (value < _extItems.Count)
                {
                    throw new MomSysException("扩展BO对象的Item数只能扩充，不能缩小");
                }
                // Builds a new list from value and copies the existing rows by index. For example,
                // with 2 rows and value 5, rows 0 and 1 are copied into the new list. What the
                // other positions hold is up to ExtensionItemList.
                ExtensionItemList extItems = new ExtensionItemList(value);
                for (int i = 0; i < _extItems.Count; i++)
                {
                    extItems[i] = _extItems[i];
                }
                _extItems = extItems;
                U8APILogger.WriteLog("ItemCount = " + extItems.Count);
            }
        }
        /// <summary>
        /// 增加Item
        /// </summary>
        /// <returns>返回新增的扩展BOItem</returns>
        public ExtensionItem NewItem()
        {
            // Each new row is built from the current metadata, so it already has an empty child
            // entity for every sub name.
            ExtensionItem item = new ExtensionItem(_extBoMeta);
            _extItems.Add(item);
            return item;
        }


        /// <summary>
        /// 单据行删除
        /// </summary>
        /// <param name="itemIndex">单据行索引</param>
        ///<return>是否成功</return>
        public bool Remove(int itemIndex)
        {
            // Valid indexes run from 0 to Count-1. The row is then removed by reference, not by
            // position.
            if (itemIndex < 0 || itemIndex >= _extItems.Count)
            {
                throw new MomSysException("Item号不能小于0，或超过最大索引号！");
            }

            U8APILogger.WriteLog("RemoveItem=" + itemIndex);
            return _extItems.Remove(_extItems[itemIndex]);
        }

        /// <summary>
        /// 根据指定的Item索引号获取扩展BOItem；如果索引号不存在则增加索引号对应的Item(与扩充Item数NewItem()-->中的区别是：扩充Item数不能少于已存在的Item数)：例如    int nCount =  ItemCount 数--> 对应的索引为    0 - (  nCount -1 )；则 获取索引为－1 或 > nCout 时抛出异常；!=  nCount 并且 <  nCount 则直接返回该Item；= nCount 则增加一个Item并返回
        /// </summary>
        /// <param name="itemIndex">Item索引</param>
        /// <returns>返回扩展BOItem</returns>
        public ExtensionItem this[int itemIndex]
        {
            get
            {
                // This getter has a side effect. With 3 rows, indexes 0 to 2 return existing rows,
                // 3 appends a new row through NewItem, and 4 or more throws. Rows must therefore
                // be filled in order.
                if (itemIndex < 0)
                {
                    throw new MomSysException("Item号不能小于0");
                }

                if (_extItems.Count > itemIndex)
                {
                    U8APILogger.WriteLog("CurItem=" + itemIndex);
                    return _extItems[itemIndex];
                }
                else if (_extItems.Count == itemIndex)
                {
                    U8APILogger.WriteLog("NewItem");
                    return NewItem();
                }
                else
                {
                    throw new MomSysException("当前最大Item号为" + _extItems.Count + ",不能隔行增加行,请使用NewItem方法增加Item数！");
                }
            }
        }

        #region 输出
        /// <summary>
        /// 转换成DataTable实例
        /// (该方法不做为产品开放使用)
        /// </summary>
        /// <returns></returns>
        [ComVisible(false)]
        public DataTable ToDataTable()
        {
            try
            {
                DataTable dt = new DataTable();
                // Needs metadata with a MainMeta. The table takes the main entity's name, which
                // ToDataSet relies on when merging.
                dt.TableName = _extBoMeta.MainMeta.Name;
                FieldMeta[] mainFields = _extBoMeta.MainFields;
                int nCount = mainFields.Length;
                for (int i = 0; i < nCount; i++)
                {
                    DataColumn column = new DataColumn();
                    column.ColumnName = mainFields[i].Name;
                    //此类型string必须为VoucherItemType注册表里能找到的
                    string type = mainFields[i]["voucheritemtype"];
                    // The column type is mapped from the field's voucheritemtype attribute. A type
                    // the utility cannot map ends in the catch below.
                    column.DataType = VoucherItemTypeUtil.ToDataType(type);
                    dt.Columns.Add(column);
                }

                foreach (ExtensionItem item in _extItems)
                {
                    DataRow row = dt.NewRow();
                    for (int i = 0; i < nCount; i++)
                    {
                        string name = mainFields[i].Name;
                        // DataRow takes DBNull.Value rather than null for missing values.
                        row[name] = item[name] ?? DBNull.Value;
                    }
                    dt.Rows.Add(row);
                }
                return dt;
            }
            catch (System.Exception ex)
            {
                // Any exception, of any type, is turned into a MomSysException whose message
                // carries the original message and stack trace.
                string errorStr = "ExtensionBusinessEntity: ToDataTable失败." + ex.Message + ex.StackTrace;
                U8APILogger.WriteLog(errorStr);
                throw new MomSysException(errorStr);
            }

        }

        /// <summary>
        /// 转换成数据集(包括子table)
        /// (该方法不做为产品开放使用)
        /// </summary>
        /// <param name="ds"></param>
        [ComVisible(false)]
        public void ToDataSet(ref DataSet ds)
        {
            try
            {
                // Because ds is passed by ref, a caller that passes null gets the new DataSet
                // back. Nested calls then keep filling it.
                if (ds == null)
                {
                    ds = new DataSet();
                }

                //使得useColumnDefiningData = false
                ds.AcceptChanges();

                // Merge adds this table, or appends its rows to an existing table with the same
                // name.
                DataTable dt = ToDataTable();
                ds.Merge(dt);

                // Depth-first: every row's children are merged after this level's table. Child
                // tables with the same name, coming from different rows, end up in one table. An
                // empty child still adds its columns.
                foreach (ExtensionItem item in _extItems)
                {
                    foreach (ExtensionBusinessEntity subEntity in item.SubEntity.Values)
                    {
                        subEntity.ToDataSet(ref ds);
                    }
                }
            }
            catch (System.Exception ex)
            {
                string errorStr = "ExtensionBusinessEntity: ToDataSet失败." + ex.Message + ex.StackTrace;
                U8APILogger.WriteLog(errorStr);
                throw new MomSysException(errorStr);
            }
        }

        /// <summary>
        /// 转换成ADO的记录集实例
        /// (该方法不做为产品开放使用)
        /// </summary>
        /// <returns></returns>
        public RecordsetClass ToRecordset()
        {
            try
            {
                // Fields are appended in MainFields order before Open. Each is variable-length
                // (-1) and nullable, and the order matters because values are later written by
                // position.
                RecordsetClass rc = new RecordsetClass();
                FieldMeta[] mainFields = _extBoMeta.MainFields;
                int nCount = mainFields.Length;
                for (int i = 0; i < nCount; i++)
                {
                    rc.Fields._Append(mainFields[i].Name, VoucherItemTypeUtil.ToDataTypeEnum(mainFields[i]["voucheritemtype"]), -1, FieldAttributeEnum.adFldIsNullable);
                }

                // Opening with no source and no connection gives an in-memory recordset that lives
                // only on the client.
                rc.Open(Missing.Value, Missing.Value, CursorTypeEnum.adOpenUnspecified, LockTypeEnum.adLockUnspecified, -1);

                foreach (ExtensionItem item in _extItems)
                {
                    // One ADO record is added per row. Field i matches mainFields[i] because of
                    // the order in which fields were appended.
                    rc.AddNew(Missing.Value, Missing.Value);
                    for (int i = 0; i < nCount; i++)
                    {
                        string name = mainFields[i].Name;
                        // Values are assigned as they come, with no conversion, including null for
                        // unset fields.
                        rc.Fields[i].Value = item[name];
                    }
                }
                return rc;
            }
            catch (System.Exception ex)
            {
                string errorStr = "ExtensionBusinessEntity: ToRecordset失败." + ex.Message + ex.StackTrace;
                U8APILogger.WriteLog(errorStr);
                throw new MomSysException(errorStr);
            }
        }
        #endregion 输出

        #region 序列化和反序列化

        public string Serialize()
        {
            // The serialized form is exactly the XML from ToString.
            return ToString();
        }

        public void Deserialize(string xmlDom)
        {
            // This check comes before the try, so it throws U8APIParameterNotNormal without
            // wrapping it.
            if (string.IsNullOrEmpty(xmlDom))
            {
                throw new U8APIParameterNotNormal("xmlDom");
            }

            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external resources named in the document are not fetched while
                // it loads.
                doc.XmlResolver = null;
                doc.LoadXml(xmlDom);
                // A missing _extBoMeta throws NullReferenceException here, which the generic catch
                // wraps. The MomSysException below is also rewrapped by that catch.
                EntityMeta mainMeta = _extBoMeta.MainMeta;
                if (mainMeta == null)
                {
                    throw new MomSysException("元数据描述未初始化，MainMeta为Null.");
                }

                string mainMetaName = mainMeta.Name;
                // The path is relative to the document, so the root element must be named after
                // the metadata. For example, metadata "B" with main entity "M" selects every <M>
                // directly under a root <B>.
                string mainXPath = _extBoMeta.Name + "/" + mainMetaName;
                XmlNodeList nodeList = doc.SelectNodes(mainXPath);

                // Each matching element appends a new row. Rows that already exist are kept, not
                // replaced.
                foreach (XmlNode itemNode in nodeList)
                {
                    ExtensionItem item = NewItem();
                    FieldMeta[] mainFields = _extBoMeta.MainFields;
                    for (int i = 0; i < mainFields.Length; i++)
                    {
                        // Field names are lowercased both for the attribute lookup and for the row
                        // key, so the XML attributes must be lowercase to be found.
                        string fieldName = mainFields[i].Name.ToLower();
                        XmlAttribute attr = itemNode.Attributes[fieldName];
                        //确保配置的主体实体字段与XML中的一致
                        if (attr != null)
                        {
                            string fieldValue = itemNode.Attributes[fieldName].Value;
                            //根据类型转换成对应的数据类型
                            string type = mainFields[i]["voucheritemtype"];
                            // The attribute text is converted to the type given by the field's
                            // voucheritemtype.
                            item[fieldName] = VoucherItemTypeUtil.ParseToObject(type, fieldValue);
                        }
                        else
                        {
                            // A field with no attribute is set to null explicitly, so every main
                            // field gets a value in each row.
                            item[fieldName] = null;
                        }
                    }

                    //获取子扩展BOXML的字符串列表
                    string[] subNames = _extBoMeta.SubMetaNames;
                    if (subNames != null)
                    {
                        for (int i = 0; i < subNames.Length; i++)
                        {
                            string subName = subNames[i];
                            // Only a direct child element named after the sub key is read. Its
                            // OuterXml keeps that element as the root, so the child's own XPath
                            // matches only when the sub metadata's Name equals the key.
                            XmlNode subNode = itemNode.SelectSingleNode(subName);
                            string subXml = subNode != null ? subNode.OuterXml : null;
                            if (!string.IsNullOrEmpty(subXml))
                            {
                                // Replaces the empty child that NewItem created for this sub name.
                                // If the element is missing, the empty one stays.
                                ExtensionBusinessEntity subEntity = new ExtensionBusinessEntity(_extBoMeta.SubMetas[subNames[i]]);
                                subEntity.Deserialize(subXml);
                                item.SubEntity[subNames[i]] = subEntity;
                            }
                        }
                    }
                }
            }
            catch (XmlException ex)
            {
                // Covers malformed XML and bad XPath. Errors in nested children were already
                // wrapped by the child call, so their messages arrive nested.
                string errorStr = "Deserialize:xmlDom不合法." + ex.Message + ex.StackTrace;
                U8APILogger.WriteLog(errorStr);
                throw new MomSysException(errorStr);
            }
            catch (System.Exception ex)
            {
                string errorStr = "ExtensionBusinessEntity：Deserialize失败." + ex.Message + ex.StackTrace;
                U8APILogger.WriteLog(errorStr);
                throw new MomSysException(errorStr);
            }
        }

        public override string ToString()
        {
            try
            {
                // The XML is built by string concatenation: a root named after the metadata, then
                // one element per row named after the main entity. Element names are not escaped.
                string XML = "<" + _extBoMeta.Name + ">";
                foreach (ExtensionItem item in _extItems)
                {
                    EntityMeta mainEntity = _extBoMeta.MainMeta;
                    XML += ("<" + mainEntity.Name);
                    foreach (String fieldName in mainEntity.Fields.Keys)
                    {
                        // Null fields are left out entirely. A value whose text is empty is
                        // written as an empty attribute.
                        if (item[fieldName] != null)
                        {
                            XML += " " + fieldName + "=" + '\"';
                            String fieldValue = item[fieldName].ToString();
                            if (fieldValue.Length != 0)
                            {
                                string itemtype = mainEntity.Fields[fieldName]["voucheritemtype"];
                                // For voucheritemtype "9", the strings "true" and "false" (in any
                                // case) become "1" and "0", and other values go through
                                // Convert.ToInt32. This is the form that ParseToObject reads back
                                // in Deserialize.
                                if (itemtype.Equals("9"))
                                {
                                    fieldValue = fieldValue.ToLower();
                                    if (fieldValue.Equals("true") || fieldValue.Equals("false"))
                                    {
                                        XML += (fieldValue.Equals("true")) ? "1" : "0";
                                    }
                                    else
                                    {
                                        XML += Convert.ToInt32(item[fieldName]);
                                    }
                                }
                                else
                                {
                                    // Values are XML-escaped, so a value containing ", < or &
                                    // reads back as it was written.
                                    XML += System.Security.SecurityElement.Escape(fieldValue);
                                }
                            }
                            XML += '\"';
                        }
                    }
                    XML += ">";
                    // Children are written inside the row element, after its attributes, which is
                    // where Deserialize looks for them with SelectSingleNode.
                    foreach (ExtensionBusinessEntity subEntity in item.SubEntity.Values)
                    {
                        XML += subEntity.ToString();
                    }
                    XML += "</" + mainEntity.Name + ">";
                }
                XML += "</" + _extBoMeta.Name + ">";
                return XML;
            }
            catch (System.Exception ex)
            {
                string errorStr = "转换为Xml字符串失败." + ex.Message + ex.StackTrace;
                U8APILogger.WriteLog(errorStr);
                throw new MomSysException(errorStr);
            }
        }
        #endregion 序列化和反序列化

        /// <summary>
        /// 复制一个扩展BO对象
        /// </summary>
        /// <returns>返回复制出来的扩展BO对象</returns>
        public void Clone(ExtensionBusinessEntity extBoEntity)
        {
            // Only the rows are taken from the source, and this entity keeps its own metadata. A
            // null source is logged and rejected.
            if (extBoEntity != null)
            {
                _extItems = extBoEntity.ExtensionItems;
            }
            else
            {
                string errorStr = "复制扩展BO实体失败,传入的扩展BO实体为空.";
                U8APILogger.WriteLog(errorStr);
                throw new MomSysException(errorStr);
            }
        }

        /// <summary>
        /// 元数据描述符
        /// </summary>
        private ExtensionBOMeta _extBoMeta;
        /// <summary>
        /// Starts empty, so NewItem and the indexer work without setting ItemCount first.
        /// </summary>
        private ExtensionItemList _extItems = new ExtensionItemList();
        /// <summary>
        /// Removes every row and keeps the metadata, so new rows can be added afterwards.
        /// </summary>
        public void Clear()
        {
            U8APILogger.WriteLog("Clear ALL Items");
            _extItems.Clear();
        }
    }
}
