/*
 * Builds the in-memory metadata tree for one card's table layout from an XML description. Each
 * entity node yields a table name, a lowercase-keyed property set, a dictionary of FieldMeta
 * objects and a dictionary of child EntityMeta objects for nested table nodes. Construction first
 * stores the card number and head flag and loads the card's schema XML from the database. It then
 * parses the node, recursing into each nested table with the head flag cleared. When the node
 * names a primary key, a synthetic key field is built and added ahead of the declared items.
 * Lookups walk the child dictionaries depth first by UapMetaId.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using UFIDA.U8.U8APIFramework.Meta.Constraint;
using UFIDA.U8.U8APIFramework.DBAccess;

namespace UFIDA.U8.U8APIFramework.Meta
{
    /// <summary>
    /// Implements IUAPMeta for a table entity; its Verify accepts any value, and its Constraints
    /// queue stays empty because InitConstraints adds nothing.
    /// </summary>
    public class EntityMeta : IUAPMeta 
    {
        private EntityMetaConstraintHandlersContainer
            _constraintHandlersContainer;

        /// <summary>
        /// Card number given at construction; it prefixes UapMetaId and is passed unchanged to
        /// every nested child.
        /// </summary>
        string __cardNumber = string.Empty;
        bool __isHead = true;

        private string __name = string.Empty;
        /// <summary>
        /// Fields keyed by lowercased field name.
        /// </summary>
        private Dictionary<string, FieldMeta> __fields = new Dictionary<string, FieldMeta>();
        /// <summary>
        /// Children keyed by their own UapMetaId, which is the card number, a backslash and the
        /// child's id attribute.
        /// </summary>
        private Dictionary<string, EntityMeta> __subEntityMetas = new Dictionary<string, EntityMeta>();
        /// <summary>
        /// Every attribute of the entity node, keyed by lowercased name; the indexer does not
        /// lowercase, so lookups must pass lowercase keys.
        /// </summary>
        private Dictionary<string, string> __propertySet =
            new Dictionary<string, string>();
        private Queue<IMetaConstraint> _constraints = new Queue<IMetaConstraint>(); 
  
        private string __uapMetaId = string.Empty;
        private bool __needCheck;
        private XmlDocument __metaSchema;

        #region 构造函数
        public EntityMeta(System.Xml.XmlNode entityXmlDesc, string cardNum, bool isHead)
        {
            __Init(entityXmlDesc, cardNum, isHead);
        }
        /// <summary>
        /// LoadXml throws XmlException on malformed text; the document element is treated as the
        /// entity node.
        /// </summary>
        public EntityMeta(string entityXmlDesc, string cardNum, bool isHead)
        {
            XmlDocument tmpDoc = new XmlDocument();
            tmpDoc.LoadXml(entityXmlDesc);
            __Init(tmpDoc.DocumentElement, cardNum, isHead);
        }
        private void __Init(XmlNode entityXmlDesc, string cardNum, bool isHead)
        {
            // Both values must be set before __LoadMetaSchema runs, because it reads them to
            // choose the schema.
            __cardNumber = cardNum;
            __isHead = isHead;
            __LoadMetaSchema();
            __initWithXmlNode(entityXmlDesc);
        }
        #endregion

        public XmlDocument MetaSchema
        {
            get
            {
                return __metaSchema;
            }
        }

        /// <summary>
        /// Returns the first child enumerated from the sub-entity dictionary, or null when there is
        /// none; U8MetaStore returns this for non-header requests.
        /// </summary>
        public EntityMeta SubEntityMeta
        {
            get
            {
                EntityMeta aSubEntityMeta = null;
                if (__subEntityMetas.Count >= 1)
                {
                    foreach (string aKey in __subEntityMetas.Keys)
                    {
                        aSubEntityMeta = __subEntityMetas[aKey];
                        break;
                    }
                }
                return aSubEntityMeta;
            }
        }

        public bool NeedCheck
        {
            get { return __needCheck; }
            set { __needCheck = value; }
        }
        #region 从数据库获取Meta数据

        private void __LoadMetaSchema()
        {
            // Uses this entity's card number and head flag; nested children pass false, so they
            // request the non-head schema.
            __metaSchema = UAPMetaDbAccessor.GetMetaSchemaXml(__cardNumber, __isHead);
        }
        #endregion

        #region XmlNode构造函数
        /// <summary>
        /// 根据xmldata初始化
        /// </summary>
        /// <param name="xmlData"></param>
        private void __initWithXmlNode(XmlNode xmlData)
        {
            //获取约束处理器容器
            _constraintHandlersContainer =
                MetaConstraintHandlersContainerFactory.EntityMetaConstraintHandlersContainer;
            // A missing tablename, primarykey or id attribute makes the indexer return null, and
            // .Value then throws NullReferenceException; primarykeytype is also required, but only
            // when a primary key is named.
            __name = xmlData.Attributes["tablename"].Value;
            //构造属性字段集合
            foreach (XmlAttribute aAttr in xmlData.Attributes)
            {
                __propertySet[aAttr.Name.ToLower()] = aAttr.Value;
            }
            //初始化约束
            this.InitConstraints();

            string primaryKey = xmlData.Attributes["primarykey"].Value;
            string id = xmlData.Attributes["id"].Value;
            // An empty tablename falls back to the id attribute.
            if(String.IsNullOrEmpty(__name))
                __name = id;
            // A blank or whitespace-only primarykey skips the synthetic key field entirely.
            if (primaryKey.Trim().Length > 0)
            {
                System.Xml.XmlDocument tmp = new System.Xml.XmlDocument();
                XmlNode itemNode = tmp.CreateNode(XmlNodeType.Element, "item", null);

                System.Xml.XmlAttribute attributeIdAttr = tmp.CreateAttribute("attributeid");
                // The key field's attributeid is the entity id plus a fixed suffix, e.g. id T1
                // gives T1_A0000.
                attributeIdAttr.Value = id + "_A0000";
                itemNode.Attributes.Prepend(attributeIdAttr); 

                System.Xml.XmlAttribute fieldNameAttr = tmp.CreateAttribute("fieldname");
                fieldNameAttr.Value = primaryKey;
                itemNode.Attributes.Append(fieldNameAttr);

                System.Xml.XmlAttribute cardItemNameAttr = tmp.CreateAttribute("carditemname");
                cardItemNameAttr.Value = "主键";
                itemNode.Attributes.Append(cardItemNameAttr);

                System.Xml.XmlAttribute itemTypeAttr = tmp.CreateAttribute("voucheritemtype");
                string pkType = xmlData.Attributes["primarykeytype"].Value;
                // Empty or int becomes 2, string becomes 6, and any other value is copied through
                // as given.
                if (pkType.Length == 0 || pkType.Equals("int"))
                {
                    pkType = "2";
                }
                else if (pkType.Equals("string"))
                {
                    pkType = "6";
                }
                itemTypeAttr.Value = pkType;
                itemNode.Attributes.Append(itemTypeAttr);

                System.Xml.XmlAttribute zeroAllowableAttr = tmp.CreateAttribute("bzeroallowable");
                zeroAllowableAttr.Value = "1";
                itemNode.Attributes.Append(zeroAllowableAttr);

                System.Xml.XmlAttribute isNullAttr = tmp.CreateAttribute("isnull");
                isNullAttr.Value = "0";
                itemNode.Attributes.Append(isNullAttr);

                System.Xml.XmlAttribute uniqueAttr = tmp.CreateAttribute("unique");
                uniqueAttr.Value = "1";
                itemNode.Attributes.Append(uniqueAttr);

                System.Xml.XmlAttribute maxValueAttr = tmp.CreateAttribute("maxvalue");
                maxValueAttr.Value = "";
                itemNode.Attributes.Append(maxValueAttr);
                 
                System.Xml.XmlAttribute minValueAttr = tmp.CreateAttribute("minvalue");
                minValueAttr.Value = "";
                itemNode.Attributes.Append(minValueAttr);
             
                System.Xml.XmlAttribute maxLengthAttr = tmp.CreateAttribute("maxlength");
                maxLengthAttr.Value = "40";
                itemNode.Attributes.Append(maxLengthAttr);
                 
                System.Xml.XmlAttribute numPointAttr = tmp.CreateAttribute("numpoint");
                numPointAttr.Value = "0";
                itemNode.Attributes.Append(numPointAttr);
         
                System.Xml.XmlAttribute enumTypeStringAttr = tmp.CreateAttribute("enumtypestring");
                enumTypeStringAttr.Value = "";
                itemNode.Attributes.Append(enumTypeStringAttr);

                System.Xml.XmlAttribute enumTypeAttr = tmp.CreateAttribute("enumtype");
                enumTypeAttr.Value = "";
                itemNode.Attributes.Append(enumTypeAttr);

                FieldMeta keyFieldMeta =
                    new FieldMeta(itemNode);
                // The key field is added first, so an item node that repeats the primary key's
                // fieldname, ignoring case, makes the Add in the item loop throw
                // ArgumentException.
                __fields.Add(keyFieldMeta.Name.ToLower(), keyFieldMeta);
            }
            //初始化字段
            foreach (XmlNode subXmlNode in xmlData.SelectNodes("item"))
            {
                // Only direct item children are read; items inside nested table nodes belong to
                // those child entities.
                FieldMeta aFieldmeta = new FieldMeta(subXmlNode);
                __fields.Add(aFieldmeta.Name.ToLower(), aFieldmeta);
            }
            //初始化所属的Meta项
            __uapMetaId = __cardNumber + @"\" + id;
            //初始化子表
            XmlNodeList subTableXmlNodeList = xmlData.SelectNodes("table");
            foreach (XmlNode aSubTableXmlNode in subTableXmlNodeList)
            {
                // Each nested table becomes a child built with isHead false, which recurses for
                // deeper tables and loads the schema again for that child.
                EntityMeta aEntityMeta = new EntityMeta(aSubTableXmlNode, __cardNumber, false);
                // The parent link is set only after the child's constructor returns, so it is null
                // throughout the child's own initialization.
                aEntityMeta.ParentEntityMeta = this;
                // Two nested tables with the same id produce the same UapMetaId, and this Add then
                // throws.
                __subEntityMetas.Add(aEntityMeta.UapMetaId, aEntityMeta);
            }
        }
        #endregion
        /// <summary>
        /// 初始化约束
        /// 
        /// 这里没有初始化Meta约束，主要考虑到业务单据的行不能为空
        /// </summary>
        public void InitConstraints()
        {

        }
        #region 当前是约束集合私有方法
        
        /// <summary>
        /// 初始化某一个特定约束
        /// </summary>
        /// <param name="constraintName">约束名称</param>
        private void _InitOneConstraint(string constraintName)
        {
            // Enqueues a handler only when the entity node carried the named attribute and the
            // container returns a handler for it.
            if (__propertySet.ContainsKey(constraintName))
            {
                IMetaConstraint constraintHandler =
                    _constraintHandlersContainer.GetConstraintHandler(constraintName);

                if (constraintHandler != null)
                {
                    _constraints.Enqueue(constraintHandler);
                }
            }
        }
        #endregion


        #region IUAPMeta 成员
        /// <summary>
        /// 校验实体值
        /// </summary>
        /// <param name="value">实体对象</param>
        /// <returns>校验返回值</returns>
        public bool Verify(object value, out string error)
        {
            // Sets an empty error and reports success for any value, including null.
            error = "";
            return true;
        }

        /// <summary>
        /// 元数据名称
        /// </summary>
        public string Name
        {
            get
            {
                return __name;
            }
        }
        /// <summary>
        /// 元数据约束集合
        /// </summary>
        public Queue<IMetaConstraint> Constraints
        {
            get
            {
                return _constraints;
            }
        }
        /// <summary>
        /// 索引器
        /// </summary>
        /// <param name="propertyKey">元数据属性名</param>
        /// <returns>元数据属性</returns>
        public string this[string propertyKey]
        {
            get
            {
                // Throws KeyNotFoundException for a key that was not an attribute; the setter adds
                // or overwrites.
                return __propertySet[propertyKey];
            }
            set
            {
                __propertySet[propertyKey] = value;
            }
        }
        public Dictionary<string, FieldMeta> Fields
        {
            get
            {
                return __fields;
            }
        }
        #endregion

        /// <summary>
        /// 是否有子实体
        /// </summary>
        public bool HasSubEntity
        {
            get
            {
                if (__subEntityMetas.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Always null for entities; the tree's parent link is ParentEntityMeta instead.
        /// </summary>
        public IUAPMeta ParentMeta
        {
            get { return null; }
        }

        /// <summary>
        /// Set near the end of parsing, e.g. card 0411 with id T1 gives 0411\T1; U8MetaStore splits
        /// this at the backslash to find the card.
        /// </summary>
        public string UapMetaId
        {
            get
            {
                return this.__uapMetaId;
            }
        }
        private EntityMeta __parentEntityMeta;
        public EntityMeta ParentEntityMeta
        {
            get
            {
                return __parentEntityMeta;
            }
            set
            {
                __parentEntityMeta = value;
            }
        }
        public Dictionary<string, EntityMeta> SubEntityMetas
        {
            get
            {
                return __subEntityMetas;
            }
        }

        /// <summary>
        /// Checks direct children by key first, then searches each child's subtree depth first and
        /// returns the first match or null. The entity itself is not compared, so callers check it
        /// separately, as U8MetaStore does.
        /// </summary>
        public EntityMeta GetSubEntityMeta(string uapMetaId)
        {
            if (__subEntityMetas.ContainsKey(uapMetaId))
            {
                return __subEntityMetas[uapMetaId];
            }
            else
            {
                if (__subEntityMetas.Count > 0)
                {
                    foreach (EntityMeta aEntityMeta in __subEntityMetas.Values)
                    {
                        if (aEntityMeta.UapMetaId == uapMetaId)
                        {
                            return aEntityMeta;
                        }
                        else
                        {
                            EntityMeta foundMeta = aEntityMeta.GetSubEntityMeta(uapMetaId);
                            if (foundMeta != null)
                            {
                                return foundMeta;
                            }
                        }
                    }
                }
            }
            return null;

        }
    }
}
