/*
 * Wraps an ExtensionBusinessEntity as a U8 API parameter tied to an IMomParameter.
 * InitWithMomParameter must come first: it stores the MOM parameter, subscribes to its return
 * notification, and loads the entity's metadata from the parameter's uapMetaID property.
 * SerializeToMOMParameter then puts the entity itself into the parameter's Value. Index, Name,
 * Type, Value, Direction, IsOptional and Properties read straight from the stored MOM parameter,
 * so they throw NullReferenceException before initialization. Row access, serialization and
 * ItemCount are passed on to the entity.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UFIDA.U8.U8MOMAPIFramework;
using UFIDA.U8.U8MOMAPIFramework.MomParameter;
using UFIDA.U8.U8APIFramework.Meta;
using UFIDA.U8.MomServiceCommon;

namespace UFIDA.U8.U8APIFramework.Parameter
{
    /// <summary>
    /// 扩展BO对象 生成输出参数 输入参数 类。
    /// </summary>
    [Guid("D0180082-A941-4571-84D5-6AFF28CB50C1")]
    [ProgId("UFIDA.U8.U8APIFramework.Parameter.ExtensionBusinessObject")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ExtensionBusinessObject : IU8ApiParameter
    {
        #region 构造函数

        public ExtensionBusinessObject()
        {
        }

        /// <summary>
        /// A null entity is logged and rejected, so an object built this way always has an entity.
        /// </summary>
        public ExtensionBusinessObject(ExtensionBusinessEntity extEntity)
        {
            if (extEntity == null)
            {
                string errorStr = "构造扩展BO对象失败,传入扩展BO实体为空.";
                U8APILogger.WriteLog(errorStr);
                throw new MomSysException(errorStr);
            }
            _extEntity = extEntity;
        }

        #endregion

        #region 实现IParameter成员
        public event MomReturnEventHandler ReturnNotifyEvent;

        /// <summary>
        /// 获得MOM中的参数对象
        /// </summary>
        public IMomParameter MomParameter
        {
            get { return _momParameter; }
        }

        /// <summary>
        /// 对象的属性集合，存储UAP元数据（如果传入的UAP元数据已经初始化完成）
        /// </summary>
        [ComVisible(false)]
        public Dictionary<string, object> Properties
        {
            // Exposes the MOM parameter's own dictionary, not a copy made here.
            get { return _momParameter.Properties; }
        }

        /// <summary>
        /// 通过MOM中的参数（IMomParameter）对象初始化
        /// 因为扩展BO是以container的方式表现的，所以每个扩展BO的value肯定包含内容，但是可以为空的
        /// </summary>
        /// <param name="momParameter"></param>
        [ComVisible(false)]
        public void InitWithMomParameter(IMomParameter momParameter)
        {
            //添加输出参数返回时能够调用正确的方法
            _momParameter = momParameter;
            // The non-short-circuit | evaluates all three comparisons, and the result is the same
            // as ||. Input, input-output and output parameters subscribe, and any other direction
            // does not.
            if (momParameter.Direction == MomParaDirection.MomParaInput |
                momParameter.Direction == MomParaDirection.MomParaInputOutput |
                momParameter.Direction == MomParaDirection.MomParaOutput)
                _momParameter.ReturnNotifyEvent += OnReturnNotifyEvent;

            // Objects built with the parameterless constructor get an empty entity here, which
            // Init below then fills with metadata.
            if (_extEntity == null)
                _extEntity = new ExtensionBusinessEntity();

            // The "as" cast gives null for a non-string value, which is rejected below. A
            // non-numeric string makes Convert.ToInt32 throw FormatException, which is not
            // wrapped.
            string id = momParameter.Properties["uapMetaID"] as string;
            if (string.IsNullOrEmpty(id))
            {
                string errorStr = "元数据描述中扩展BO对象的uapMetaID为空.";
                U8APILogger.WriteLog(errorStr);
                throw new MomSysException(errorStr);
            }
            //通过uapMetaId初始化扩展BO的模版
            _extEntity.Init(Convert.ToInt32(id));
        }

        /// <summary>
        /// 将成员序列化到momParameter
        /// 序列化要将扩展BO实体设置到_momParameter.Value
        /// </summary>
        public void SerializeToMOMParameter()
        {
            // The entity object itself is stored, not its XML, so the MOM side sees later changes
            // made through this wrapper.
            _momParameter.Value = _extEntity;
        }

        /// <summary>
        /// 针对 C# C++调用只能是true的情况
        /// </summary>
        [ComVisible(true)]
        public bool IsUAPMajorEntity
        {
            get
            {
                // Constant, whatever the entity or the metadata.
                return true;
            }
        }

        /// <summary>
        /// 获得参数的UAP元数据
        /// </summary>
        [ComVisible(false)]
        public IUAPMeta UAPMetaInfo
        {
            get
            {
                return _extEntity.ExtensionBOMeta;
            }
        }

        /// <summary>
        /// 根据元数据ID和类型 获得元数据信息
        /// </summary>
        /// <param name="metaId"></param>
        /// <param name="metaType"></param>
        /// <returns></returns>
        [ComVisible(false)]
        public IUAPMeta GetUAPMeta(string metaId, MetaType metaType)
        {
            // The "as" cast yields null when the stored metadata for that id and type is not an
            // ExtensionBOMeta.
            return U8MetaStore.GetUAPMeta(metaId, metaType, true) as ExtensionBOMeta;
        }

        /// <summary>
        /// BO返回时候 需要做相应的处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [ComVisible(false)]
        public void OnReturnNotifyEvent(object sender, EventArgs e)
        {
            // DeSerializeFromMOMParameter has no body, so handling the return notification changes
            // nothing.
            DeSerializeFromMOMParameter();
        }

        /// <summary>
        /// 从MOM中参数反序列化
        /// </summary>
        [ComVisible(false)]
        public void DeSerializeFromMOMParameter()
        {
            //No need to deserialize, there is no output returns.
        }

        [ComVisible(false)]
        public void Release()
        {
        }

        #region 实现IMomParameter接口
        /// <summary>
        /// <para> 得到函数参数表中的每一个成员列表的当前索引。 </para>
        /// </summary>
        /// <param id="value">函数参数表中的每一个成员列表的当前索引。</param>
        [ComVisible(true)]
        public int Index
        {
            get
            {
                return _momParameter.Index;
            }
        }

        /// <summary>
        /// 得到参数名称，不区分大小写
        /// </summary>
        [ComVisible(true)]
        public string Name
        {
            get
            {
                // Lowercased so that name comparisons ignore case. A null name throws
                // NullReferenceException.
                return _momParameter.Name.ToLower();
            }
        }

        /// <summary>
        /// 获得参数类型名称
        /// </summary>
        [ComVisible(true)]
        public string Type
        {
            get
            {
                return _momParameter.Type;
            }
        }
        /// <summary>
        /// 获得参数传值
        /// </summary>
        [ComVisible(true)]
        public object Value
        {
            //C#中object对应VB的Variant
            //如果value等于类型的DBNull.Value，VB中Null获得Variant的传值
            //在VB中需要做相应判断，如果Variant为Null，则转换为DBNull.Value
            get
            {
                return _momParameter.Value;
            }
            //value请设置类型的DBNull.Value
            set
            {
                _momParameter.Value = value;
            }
        }

        /// <summary>
        /// 得到参数传值方向。
        /// </summary>
        [ComVisible(true)]
        public MomParaDirection Direction
        {
            get
            {
                return _momParameter.Direction;
            }
        }

        /// <summary>
        /// API参数是否可以为空，U8中没有此属性，默认为false,如果必输项没有收到Value值，反序列化时会报错
        /// </summary>
        [ComVisible(true)]
        public bool IsOptional
        {
            get
            {
                return _momParameter.IsOptional;
            }
        }

        /// <summary>
        /// 对信息进行有效性校验
        /// </summary>
        [ComVisible(false)]
        public bool Verify(object data)
        {
            // Every value is accepted.
            return true;
        }

        #endregion

        #endregion

        public ExtensionBusinessEntity ExtBoEntity
        {
            get
            {
                return _extEntity;
            }
            set
            {
                // The entity is not replaced: the existing entity takes value's rows through Clone
                // and keeps its own metadata. A null value throws MomSysException.
                _extEntity.Clone(value);
            }
        }

        /// <summary>
        /// Item条数，如果扩充的ItemCount小于已存在Item数时将说抛出异常
        /// </summary>
        public int ItemCount
        {
            get
            {
                return _extEntity.ItemCount;
            }
            set
            {
                _extEntity.ItemCount = value;
            }
        }
        /// <summary>
        /// 增加Item
        /// </summary>
        /// <returns>返回新增的扩展BOItem</returns>
        public ExtensionItem NewItem()
        {
            return _extEntity.NewItem();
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
                return _extEntity[itemIndex];
            }
        }

        /// <summary>
        /// 复制一个扩展BO对象
        /// </summary>
        /// <returns>返回复制出来的扩展BO对象</returns>
        public ExtensionBusinessObject Clone(IMomParameter momParameter)
        {
            // A shallow copy bound to the given parameter; this instance keeps its own parameter,
            // and both share the same extension entity.
            ExtensionBusinessObject clone = (ExtensionBusinessObject)this.MemberwiseClone();
            // MemberwiseClone also copies the ReturnNotifyEvent delegate field, so the clone
            // starts with the same subscribers.
            clone._momParameter = momParameter;
            return clone;
        }

        public string Serialize()
        {
            return _extEntity.Serialize();
        }

        public void Deserialize(string xml)
        {
            _extEntity.Deserialize(xml);
        }

        #region Fields

        /// <summary>
        /// Set by the entity constructor or by InitWithMomParameter. The ExtBoEntity setter and the
        /// row members need it to be present.
        /// </summary>
        private ExtensionBusinessEntity _extEntity;
        private IMomParameter _momParameter;

        #endregion

    }// C# Class ExtensionBusinessObject 
}//namespace UFIDA.U8.U8APIFramework
