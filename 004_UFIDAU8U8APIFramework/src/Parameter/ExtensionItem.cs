/*
 * Represents one row of an extension business object. Field values live in a BusinessItem built
 * from the main EntityMeta, and field reads and writes are forwarded to it. Beside the fields, the
 * row keeps a dictionary of child ExtensionBusinessEntity objects keyed by sub name. The
 * constructor fills it with one empty child per sub name in the metadata, and Deserialize in
 * ExtensionBusinessEntity may later replace those children.
 */
using System;
using System.Collections.Generic;
using UFIDA.U8.U8APIFramework.Meta;
using System.Runtime.InteropServices;

namespace UFIDA.U8.U8APIFramework.Parameter
{
    /// <summary>
    /// 扩展BOItem
    /// </summary>
    [Guid("3C245811-13F7-403d-BCF5-5A887BD6A891")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ExtensionItem
    {
        #region 构造函数
        public ExtensionItem(ExtensionBOMeta boMeta)
        {
            // boMeta must not be null, and it is used only during construction.
            _mainItem = new BusinessItem(boMeta.MainMeta);
            string[] subNames = boMeta.SubMetaNames;
            if (subNames != null)
            {
                for (int i = 0; i < subNames.Length; i++)
                {
                    // SubMetaNames returns the cached key array, so names are unique and Add does
                    // not hit a duplicate key.
                    string subName = boMeta.SubMetaNames[i];
                    // Each child gets its sub metadata but no rows. Its rows are added later
                    // through that entity.
                    _subEntity.Add(subName, new ExtensionBusinessEntity(boMeta[subName]));
                }
            }
        }
        #endregion

        /// <summary>
        /// 子扩展BO实体集合
        /// </summary>
        [ComVisible(false)]
        public Dictionary<string, ExtensionBusinessEntity> SubEntity
        {
            get
            {
                return _subEntity;
            }
        }

        /// <summary>
        /// 根据子扩展BO实名称获取子扩展BO实体，如果子BO值不存在则返回null
        /// </summary>
        /// <param name="subName"></param>
        /// <returns></returns>
        [ComVisible(true)]
        public ExtensionBusinessEntity GetSubEntity(string subName)
        {
            // An unknown name gives null instead of throwing KeyNotFoundException.
            if (_subEntity.ContainsKey(subName))
            {
                return _subEntity[subName];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 根据参数字段字段名取得该参数字段的内容。
        /// </summary>
        /// <param name="fieldName">参数字段名称</param>
        /// <returns></returns>
        [ComVisible(true)]
        public object this[string fieldName]
        {
            get
            {
                if (_mainItem != null)
                {
                    return _mainItem[fieldName];
                }
                else
                {
                    return null;
                }
            }

            // Assignments are silently dropped when there is no main item.
            set
            {
                if (_mainItem != null)
                {
                    _mainItem[fieldName] = value;
                }
            }
        }

        /// <summary>
        /// 给当前Item的指定字段赋值
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        [ComVisible(true)]
        public void SetValue(string fieldName, object fieldValue)
        {
            if (_mainItem != null)
                _mainItem.SetValue(fieldName, fieldValue);
        }

        /// <summary>
        /// 得到当前Item的指定字段值
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        [ComVisible(true)]
        public object GetValue(string fieldName)
        {
            if (_mainItem != null)
            {
                return _mainItem.GetValue(fieldName);
            }
            else
            {
                return null;
            }
        }

        #region Fields

        BusinessItem _mainItem;
        /// <summary>
        /// Filled by the constructor and exposed as SubEntity. ToDataSet and ToString in
        /// ExtensionBusinessEntity iterate it.
        /// </summary>
        Dictionary<string, ExtensionBusinessEntity> _subEntity = new Dictionary<string, ExtensionBusinessEntity>();

        #endregion

    }
}
