/*
 * Describes an extension business object as a tree: a main EntityMeta whose fields make up each
 * row, plus named child ExtensionBOMeta nodes for nested extension objects, each able to point
 * back through ParentMeta. MainFields and SubMetaNames turn the field dictionary and the child
 * keys into arrays on first use and cache them. The constraint members accept everything:
 * Constraints is null and Verify always succeeds. Update walks the tree depth-first and refreshes
 * each node's UAP metadata in the database through VoucherMetaUpgrade.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UFIDA.U8.U8APIFramework.Meta.Constraint;
using UFIDA.U8.U8APIFramework.DBAccess;
using UFIDA.U8.UAP.VoucherMetaUpgrade;

namespace UFIDA.U8.U8APIFramework.Meta
{
    /// <summary>
    /// 扩展BO的元数据描述
    /// </summary>
    public class ExtensionBOMeta : IUAPMeta
    {
        #region 实现IUAPMeta成员

        /// <summary>
        /// 主实体元数据
        /// </summary>
        public EntityMeta MainMeta
        {
            get
            {
                return _mainMeta;
            }
            set
            {
                _mainMeta = value;
            }
        }

        /// <summary>
        /// 子扩展BO元数据集合
        /// </summary>
        public Dictionary<string, ExtensionBOMeta> SubMetas
        {
            get { return _subMetas; }
        }

        /// <summary>
        /// 主实体字段集合
        /// </summary>
        public FieldMeta[] MainFields
        {
            get
            {
                // The array is built once, on the first read that finds fields, and is then
                // reused. Fields added to MainMeta later do not appear. MainMeta must be set
                // before the first read.
                if (_mainFields == null)
                {
                    Dictionary<string, FieldMeta> fields = _mainMeta.Fields;
                    // With no fields, the cache stays null and the getter returns null, so the
                    // check is repeated on every later read.
                    if (fields != null && fields.Count > 0)
                    {
                        _mainFields = new FieldMeta[fields.Count];
                        // Values come out in the dictionary's enumeration order, which is the same
                        // order ToString in ExtensionBusinessEntity gets by walking Fields.Keys.
                        fields.Values.CopyTo(_mainFields, 0);
                    }
                }
                return _mainFields;
            }
        }

        /// <summary>
        /// 所有子扩展BO对象名称集合
        /// </summary>
        public string[] SubMetaNames
        {
            get
            {
                if (_subNames == null)
                {
                    // Like MainFields, this is a snapshot taken at the first read that finds
                    // children. Entries added to SubMetas afterwards are left out, and null is
                    // returned while there are none.
                    int nSubCount = _subMetas.Count;
                    if (nSubCount > 0)
                    {
                        _subNames = new string[nSubCount];
                        _subMetas.Keys.CopyTo(_subNames, 0);
                    }
                }
                return _subNames;
            }
        }

        /// <summary>
        /// 根据名称获取子元数据
        /// </summary>
        /// <param name="subName">子元数据名称</param>
        /// <returns>子扩展ItemUAP元数据</returns>
        public ExtensionBOMeta this[string subName]
        {
            get
            {
                // An unknown name returns null instead of throwing KeyNotFoundException. A null
                // name still throws ArgumentNullException from ContainsKey.
                if (!_subMetas.ContainsKey(subName))
                {
                    return null;
                }
                return _subMetas[subName];
            }
        }

        #endregion

        /// <summary>
        /// 产品ID
        /// </summary>
        public string ProductionId
        {
            get
            {
                return _proId;
            }
            set
            {
                _proId = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public string UapMetaId
        {
            get
            {
                return _uapMetaId;
            }
            set
            {
                _uapMetaId = value;
            }
        }

        public IUAPMeta ParentMeta
        {
            get
            {
                return _parentMeta;
            }
            set
            {
                _parentMeta = value;
            }
        }


        #region Fields

        private EntityMeta _mainMeta;

        /// <summary>
        /// Created with the object, so SubMetas and the indexer never see a null dictionary.
        /// </summary>
        private Dictionary<string, ExtensionBOMeta> _subMetas = new Dictionary<string, ExtensionBOMeta>();

        /// <summary>
        /// Caches behind MainFields and SubMetaNames. Both stay null until first built.
        /// </summary>
        private FieldMeta[] _mainFields;
        private string[] _subNames;

        private IUAPMeta _parentMeta;

        #endregion

        /// <summary>
        /// 约束队列
        /// </summary>
        public Queue<IMetaConstraint> Constraints
        {
            get
            {
                // Callers that read constraints from this type must handle null.
                return null;
            }
        }

        /// <summary>
        /// 初始化验证约束
        /// </summary>
        public void InitConstraints()
        {
            
        }

        /// <summary>
        /// 对单个field进行有效性验证
        /// </summary>
        /// <param name="value">需要校验的值</param>
        /// <param name="error">返回一个错误信息用来log</param>
        /// <returns>验证结果</returns>
        public bool Verify(Object value, out string error)
        {
            // Every value passes and no error text is produced.
            error = "";
            return true;
        }

        private string _name = string.Empty;
        private string _uapMetaId = string.Empty;

        public void Update()
        {
            // Without an id nothing is refreshed, and the children are skipped too, because this
            // return comes before the loop. The id must contain a backslash: the prefix before the
            // first one is used, so "X\Y" gives "X". With no backslash, IndexOf returns -1 and
            // Substring throws ArgumentOutOfRangeException.
            if (string.IsNullOrEmpty(_uapMetaId))
            {
                return;
            }
            //裁剪掉\EntityMeta部分
            string fullName = _uapMetaId.Substring(0, _uapMetaId.IndexOf('\\', 0));
            string metaConStr = UAPMetaDbAccessor.MetaConStr;
            // Without a metadata connection string the whole subtree is skipped.
            if (string.IsNullOrEmpty(metaConStr))
            {
                return;
            }
            
            // A node is upgraded only when it has no parent, or when its prefix is not a substring
            // of the parent's UapMetaId. Contains is case-sensitive, so a child whose prefix is
            // contained in its parent's id is not upgraded separately.
            if (ParentMeta == null || !ParentMeta.UapMetaId.Contains(fullName))
            {
                VoucherMetaUpgrade upgrade = new VoucherMetaUpgrade(metaConStr);
                //fulName:U8API/AA.VoucherMetaUpgrade/VoucherMeta
                upgrade.UpdateUapMeta(fullName);
            }

            //子Meta更新自己
            foreach (ExtensionBOMeta subMeta in _subMetas.Values)
            {
                // Recursion depth equals the nesting depth of the extension tree. Each child
                // applies the same id, connection-string and parent checks on its own.
                subMeta.Update();
            }
        }

        private string _proId = string.Empty;
    }// C# Class ExtensionBOMeta 
}//namespace UFIDA.U8.U8APIFramework.Meta
