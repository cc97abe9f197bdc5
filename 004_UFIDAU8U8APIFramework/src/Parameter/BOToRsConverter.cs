/*
 * Turns a BusinessObject's rows into the XML form of a persisted ADO recordset and loads that XML
 * into an MSXML DOM. When the entity metadata supplies a schema document, ConvertToRSDOM uses it
 * and places the rows in its rs:data element; ConvertToRSXml writes those rows without a schema.
 * Otherwise ConvertToRSDOM asks ConvertToRSXml for a full document with an inline schema built
 * from the metadata fields. InnerConvert drives one XmlTextWriter through the namespace root, the
 * s:Schema block and the rs:data block, in that order, because each writer call adds to the
 * elements still open. Schema columns and row attributes both follow the order of
 * EntityMeta.Fields. An empty required field can abort the conversion with a MomSysException.
 */
using System;
using UFIDA.U8.U8APIFramework.Meta;
using System.Xml;
using System.Data.OleDb;
using System.IO;
using System.Globalization;
using UFIDA.U8.MomServiceCommon;

namespace UFIDA.U8.U8APIFramework.Parameter
{
    public class BOToRsConverter
    {
        #region 公共方法

        /// <summary>
        /// Returns null when the XML cannot be built or when MSXML's loadXML rejects it. In both
        /// paths the result is a separate MSXML document parsed from XML text.
        /// </summary>
        public static MSXML2.DOMDocument ConvertToRSDOM(BusinessObject bo)
        {
            //获取定义结构
            XmlDocument doc = GetBOSchemaDom(bo);
            if (doc == null)
            {
                // With no metadata schema, the whole document is written from the field list
                // instead: the root, the inline schema and the rows.
                string resultString = ConvertToRSXml(bo, true);
                if (!String.IsNullOrEmpty(resultString))
                {
                    MSXML2.DOMDocument noneSchemaDoc = new MSXML2.DOMDocumentClass();
                    if (noneSchemaDoc.loadXML(resultString))
                    {
                        return noneSchemaDoc;
                    }
                }
                return null;
            }
            
            // The prefixes are bound to the same URIs the writer uses. XPath matches by URI, so
            // the query below finds rs:data whatever prefix the schema document itself declares.
            NameTable nt = new NameTable();
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);
            nsmgr.AddNamespace("s", "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882");
            nsmgr.AddNamespace("dt", "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882");
            nsmgr.AddNamespace("rs", "urn:schemas-microsoft-com:rowset");
            nsmgr.AddNamespace("z", "#RowsetSchema");
            // The // search takes the first rs:data anywhere in the document. When there is none,
            // a new one is appended as the last child of the root element.
            XmlElement recordsetData = doc.SelectSingleNode("//rs:data",nsmgr) as XmlElement;
            if (recordsetData == null)
            {
                
                U8APILogger.WriteLog("添加data节点");
                // 添加data节点
                recordsetData = doc.CreateElement("rs", "data", "urn:schemas-microsoft-com:rowset");
                doc.DocumentElement.AppendChild(recordsetData);
            }
            U8APILogger.WriteLog("构造BO数据");
            //构造BO数据
            string innerXml = ConvertToRSXml(bo,false);
            XmlDocument innerDoc = new XmlDocument();
            innerDoc.LoadXml(innerXml);
            U8APILogger.WriteLog("组成BO对象");
            //组成整个数据
            recordsetData.InnerXml = innerDoc.DocumentElement.InnerXml;
            MSXML2.DOMDocument result = new MSXML2.DOMDocumentClass();
            if (result.loadXML(doc.OuterXml))
            {
                U8APILogger.WriteLog("BO对象：" + bo.Name + "成功转换成DOM对象(Recordset能够识别的字符串)！");
                return result;
            }
            return null;
        }

       /// <summary>
        /// 从元数据中获取schema( xml schema)
        /// </summary>
        /// <param name="bo"></param>
        /// <returns></returns>
        private static XmlDocument GetBOSchemaDom(BusinessObject bo)
        {
            U8APILogger.WriteLog("获取" + bo.Name + "的Schema(XmlDocument)");
            return bo.EntityMeta.MetaSchema;
        }

        /// <summary>
        /// Writes the conversion into a StringWriter and returns its text. With mustSchema false
        /// the root of that text is rs:data; with true it is an element named xml that holds
        /// s:Schema and rs:data.
        /// </summary>
        public static string ConvertToRSXml(BusinessObject bo, bool mustSchema)
        {

            StringWriter sw = new StringWriter();
            XmlTextWriter w = new XmlTextWriter(sw);
            InnerConvert(bo, w, mustSchema);
            return sw.ToString();
        }

        #region private methods

        /// <summary>
        /// 通过BO构造Recordset数据
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="bo"></param>
        private static void InnerConvert(BusinessObject bo, XmlTextWriter writer, bool mustSchema)
        {
            // The root opened by WriteRecordsetNamespace stays open through the schema and the
            // data, and the WriteEndElement below closes it. These calls must therefore keep this
            // order.
            if (mustSchema)
            {
                WriteRecordsetNamespace(writer);
                WriteRecordsetSchema(writer, bo.EntityMeta);
            }
            WriteRecordsetData(writer, bo);
            if (mustSchema)
            {
                writer.WriteEndElement();
            }
            writer.Flush();
        }

        /// <summary>
        /// 写入Recordset的三个命名空间
        /// </summary>
        /// <param name="writer"></param>
        private static void WriteRecordsetNamespace(XmlTextWriter writer)
        {
            // The root is a plain element named xml that carries the four prefix declarations.
            // Elements written later in those namespaces reuse these prefixes instead of declaring
            // them again.
            writer.WriteStartElement("", "xml", "");
            writer.WriteAttributeString("xmlns", "s", null, "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882");
            writer.WriteAttributeString("xmlns", "dt", null, "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882");
            writer.WriteAttributeString("xmlns", "rs", null, "urn:schemas-microsoft-com:rowset");
            writer.WriteAttributeString("xmlns", "z", null, "#RowsetSchema");
            writer.Flush();
        }

        /// <summary>
        /// 写入Recordset的元数结构
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="entityMeta"></param>
        private static void WriteRecordsetSchema(XmlTextWriter writer, EntityMeta entityMeta)
        {

            // Builds s:Schema, then s:ElementType named row, then one s:AttributeType per field,
            // then s:extends of type rs:rowbase. The three WriteEndElement calls at the end close
            // extends, ElementType and Schema in turn.
            writer.WriteStartElement("s", "Schema", "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882");
            writer.WriteAttributeString("id", "RowsetSchema");

            writer.WriteStartElement("s", "ElementType", "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882");
            writer.WriteAttributeString("name", "", "row");
            writer.WriteAttributeString("content", "", "eltOnly");
            writer.WriteAttributeString("rs", "CommandTimeout", "urn:schemas-microsoft-com:rowset", "30");

            WriteDataColumnSchema(writer, entityMeta);

            writer.WriteStartElement("s", "extends", "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882");
            writer.WriteAttributeString("type", "", "rs:rowbase");
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.Flush();
        }

        /// <summary>
        /// 写入数据结构定义
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="entityMeta"></param>
        private static void WriteDataColumnSchema(XmlTextWriter writer, EntityMeta entityMeta)
        {
            // Columns are numbered from 1 in the order of Fields.Values, so the third field gets
            // rs:number 3. WriteDataRowInfo walks the same order when it writes row attributes.
            int counting = 0;

            foreach (FieldMeta field in entityMeta.Fields.Values)
            {

                writer.WriteStartElement("s", "AttributeType", "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882");
                writer.WriteAttributeString("name", "", field.Name);
                writer.WriteAttributeString("rs", "number", "urn:schemas-microsoft-com:rowset", (++counting).ToString());
                writer.WriteAttributeString("rs", "writeunknown", "urn:schemas-microsoft-com:rowset", "true");
                writer.WriteAttributeString("rs", "baseCatalog", "urn:schemas-microsoft-com:rowset", entityMeta.Name);
                writer.WriteAttributeString("rs", "baseTable", "urn:schemas-microsoft-com:rowset", entityMeta.Name);
                // Boolean.ToString yields True or False, which is lowered to true or false. A
                // field is a key column only when its unique value is exactly 1.
                writer.WriteAttributeString("rs", "keycolumn", "urn:schemas-microsoft-com:rowset", (field["unique"] == "1").ToString().ToLower());
                writer.WriteAttributeString("rs", "autoincrement", "urn:schemas-microsoft-com:rowset", "false");

                writer.WriteStartElement("s", "datatype", "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882");
                // The metadata voucher item type is mapped to a recordset data type name, and that
                // name decides which size attributes follow.
                string type = VoucherItemTypeUtil.TypeToADODataType(field["voucheritemtype"]);
                writer.WriteAttributeString("dt", "type", "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882", type);
                if (type == "number")
                {
                    // Every number column gets a fixed maxlength of 19, scale 6 and precision 30,
                    // whatever the field's own metadata says.
                    writer.WriteAttributeString("dt", "maxlength", "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882", "19");
                    writer.WriteAttributeString("rs", "scale", "urn:schemas-microsoft-com:rowset", "6");
                    writer.WriteAttributeString("rs", "precision", "urn:schemas-microsoft-com:rowset", "30");
                }
                else if (type == "string")
                {
                    // Every string column gets a fixed maxlength of 16384.
                    writer.WriteAttributeString("dt", "maxlength", "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882", "16384");
                }
                else
                {
                    //datetime & float(allow 0)
                    int maxlength = -1;
                    // For other types, maxlength is taken from the metadata only when it parses as
                    // an integer of zero or more. A value of 0 is written, while -1, an empty
                    // value or non-numeric text leave the attribute out.
                    if (int.TryParse(field["maxlength"], out maxlength) && maxlength >= 0)
                    {
                        writer.WriteAttributeString("dt", "maxlength", "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882", field["maxlength"]);
                    }
                }
             
                // This is written while s:datatype is still open, so maybenull lands on that
                // element. It is true only when isnull is exactly 1.
                writer.WriteAttributeString("rs", "maybenull", "urn:schemas-microsoft-com:rowset", (field["isnull"] == "1").ToString().ToLower());

                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.Flush();
            }





        }

        private static void WriteRecordsetData(XmlTextWriter writer, BusinessObject bo)
        {
            // WriteFullEndElement gives an explicit open and close tag, so a BO with no rows still
            // yields a separate closing tag rather than a self-closing rs:data.
            writer.WriteStartElement("rs", "data", "urn:schemas-microsoft-com:rowset");
            U8APILogger.WriteLog("输入数据信息：");
            WriteDataRowInfo(writer, bo);
            writer.WriteFullEndElement();
            writer.Flush();
        }

        /// <summary>
        /// Writes one z:row per BusinessItem. Each metadata field holding a non-null value becomes
        /// an attribute named after the field. A field the item lacks, or holds as null or DBNull,
        /// is left out.
        /// </summary>
        private static void WriteDataRowInfo(XmlTextWriter writer, BusinessObject bo)
        {
            // rowindex counts rows from 1 and appears only in the log messages.
            int rowindex = 1;
            U8APILogger.WriteLog("表体行数：" + bo.RowCount);
            foreach (BusinessItem item in bo.BusinessItems)
            { 
                
                writer.WriteStartElement("z", "row", "#RowsetSchema");
                U8APILogger.WriteLog("开始写当前行：" + rowindex);
                // Item keys that are not named in the metadata are never written, because this
                // loop walks the metadata fields rather than the item's keys.
                foreach (FieldMeta field in bo.EntityMeta.Fields.Values)
                { 
                    // A field counts as required whenever isnull is anything other than 1,
                    // including when the isnull entry is empty or absent.
                    bool mustInput = field["isnull"] != "1";
                    if (item.ContainsKey(field.Name)) //属性存在
                    {
	                    //属性值为空
	                    object value = item[field.Name];
	                    if (value == null || value == DBNull.Value )
	                    {
	                        //是否需要检测字段
	                        if (bo.EntityMeta.NeedCheck)
                            {
                                if (mustInput)
                                {
                                    throw new U8MOMAPIFramework.MomSysException("字段'" + field.Name + "'，是必输字段，请填充具体值！");
                                }
                            }
	                        
	                    }
	                    else
	                    {
	                        // Dates are written in the recordset's ISO form and other values in the
	                        // invariant culture's format, whatever the current culture.
	                        writer.WriteAttributeString(field.Name, value is DateTime ? ((DateTime)value).ToString("s", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture));
	                    }
                    }
                    else
                    {
                        if (bo.EntityMeta.NeedCheck)
                        {
                            if (mustInput)
                            {
                                throw new U8MOMAPIFramework.MomSysException("字段'" + field.Name + "'，是必输字段，请填充具体值！");
                            }
                        }
                    }
                }
                writer.WriteEndElement();
                U8APILogger.WriteLog("结束写当前行：" + rowindex);
                rowindex++;
            }
        }


        private static string ToXmlStringByVoucherItemType(object value, string typeName)
        {
            return value.ToString();
        }

        #endregion


        #endregion
    }
}
