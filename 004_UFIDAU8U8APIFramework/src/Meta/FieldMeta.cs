/*
 * Turns one field item node into validation metadata. It keeps the field name, the attribute id
 * and every attribute as a lowercased property set, then queues a constraint handler for each
 * recognised limit attribute present. Verify first defers to a parent meta when one is set, then
 * runs the queued handlers in order, handing each the property set so limits are read at check
 * time.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UFIDA.U8.U8APIFramework.Meta.Constraint;

namespace UFIDA.U8.U8APIFramework.Meta
{
    public class FieldMeta : IUAPMeta
    {

        #region 私有字段
        //约束处理器的单件容器
        private FieldMetaConstraintHandlersContainer 
            _constraintHandlersContainer;
        //所属父级别的元数据
        private IUAPMeta _parentMeta;
        //元数据的名称
        private string __name;
        //元数据的属性集合
        private Dictionary<string, string> __propertySet =
            new Dictionary<string, string>();
        //元数据的约束集合
        private Queue<IMetaConstraint> _constraints = new Queue<IMetaConstraint>();
        /// <summary>
        /// Stays true unless an attribute named isnull, in any case, has exactly the value 0; 1,
        /// empty or absent all leave nulls allowed.
        /// </summary>
        private bool _allowNull = true;
        private string _uapMetaId = string.Empty;
        #endregion
        /// <summary>
        /// 以Xml节点作为构造函数
        /// </summary>
        /// <param name="xmlData">Xml节点数据</param>
        public FieldMeta(XmlNode xmlData)
        {
            //获取约束处理器容器
            _constraintHandlersContainer =
                MetaConstraintHandlersContainerFactory.FieldMetaConstraintHandlersContainer;
            //获取名称
            __name = xmlData.Attributes["fieldname"].Value;
            // Both fieldname and attributeid must exist, or .Value on a null attribute throws
            // NullReferenceException.
            _uapMetaId = xmlData.Attributes["attributeid"].Value;
            //构造属性字段集合
            foreach (XmlAttribute aAttr in xmlData.Attributes)
            {
                string attributeName = aAttr.Name.ToLower();
                string attributeValue = aAttr.Value;
                if (attributeName == "isnull" && attributeValue == "0")
                {
                    _allowNull = false;
                }
                __propertySet[attributeName] = attributeValue;
            }
            //初始化约束
            this.InitConstraints();
        }
        public bool AllowNull
        {
            get
            {
                return _allowNull;
            }
        }
        /// <summary>
        /// 初始化当前元数据的约束
        /// </summary>
        public void InitConstraints()
        {
            // This order is the order Verify runs handlers, so voucheritemtype's handler runs
            // first and numpoint's last when all six attributes are present. Calling this again
            // appends the same handlers a second time.
            _InitOneConstraint("voucheritemtype");
            _InitOneConstraint("bzeroallowable");
            _InitOneConstraint("maxvalue");
            _InitOneConstraint("minvalue");
            _InitOneConstraint("maxlength");
            _InitOneConstraint("numpoint");
        }
        /// <summary>
        /// 初始化某一个特定约束
        /// </summary>
        /// <param name="constraintName">约束名称</param>
        private void _InitOneConstraint(string constraintName)
        {
            // Attributes absent from the item, and names for which the container has no handler,
            // add nothing.
            if (__propertySet.ContainsKey(constraintName))
            {
                IMetaConstraint constraintHandler =
                    _constraintHandlersContainer.GetConstraintHandler(constraintName);

                if (constraintHandler != null)
                {
                    try
                    {
                        _constraints.Enqueue(constraintHandler);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        #region IUAPMeta 成员
        /// <summary>
        /// 父级别的元数据,预留接口
        /// </summary>
        public IUAPMeta ParentMeta
        {
            get 
            {
                return _parentMeta; 
            }
        }
        /// <summary>
        /// 校验值
        /// </summary>
        /// <param name="value">待校验的值</param>
        /// <returns>如果校验成功，返回true；否则，返回false</returns>
        public bool Verify(object value, out string error)
        {
            error = "";
            // A parent that fails stops verification before any of this field's own constraints
            // run, and the parent's error is returned.
            if (_parentMeta != null)
            {
                if (!_parentMeta.Verify(value, out error))
                {
                    return false;
                }
            }
            if (_constraints.Count > 0)
            {
                foreach (IMetaConstraint aConstraintHandler in _constraints)
                {
                    // Each handler receives the live property set, so a limit changed through the
                    // indexer affects the next Verify, while adding a new limit key does not queue
                    // its handler. The first failing handler ends the loop with its error.
                    if (!aConstraintHandler.Verify(value, __propertySet, out error))
                        return false;
                }
            }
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
        /// 元数据约束条件集合
        /// </summary>
        public Queue<IMetaConstraint> Constraints
        {
            get 
            {
                return _constraints; 
            }
        }
        public string UapMetaId
        {
            get
            {
                return this._uapMetaId;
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
                // Keys were lowercased at construction, so mixed-case keys throw
                // KeyNotFoundException.
                return __propertySet[propertyKey]; 
            }
            set
            {
                __propertySet[propertyKey] = value;
            }
        }
        #endregion
    }
}
