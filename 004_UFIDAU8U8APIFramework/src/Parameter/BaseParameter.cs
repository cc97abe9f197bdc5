using System;
using System.Collections.Generic;
using UFIDA.U8.U8MOMAPIFramework.MomParameter;

namespace UFIDA.U8.U8APIFramework.Parameter
{
    /// <summary>
    /// 参数基类实现
    /// </summary>
    internal class BaseParameter : IU8ApiParameter, IParameter
    {
        #region 附加接口


        /// <summary>
        /// Every IParameter member reads from this object. Reading any of them before
        /// InitWithMomParameter throws NullReferenceException.
        /// </summary>
        private IMomParameter __momParameter = null; // 由之生成该实例
        private Meta.IUAPMeta _uapMetaInfo = null;

        public event MomReturnEventHandler ReturnNotifyEvent;

        /// <summary>
        /// 使用   IS.NET 的参数初始化 支持相应的功能
        /// </summary>
        /// <param name="momParameter"></param>
        public void InitWithMomParameter(IMomParameter momParameter)
        {
            __momParameter = momParameter;

            // Only InOut, Out and Return parameters subscribe, because only they receive values
            // back from the call.
            if (momParameter.Direction == MomParaDirection.InOut
                || momParameter.Direction == MomParaDirection.Out
                || momParameter.Direction == MomParaDirection.Return)
            {
                // Each call adds another handler. Calling this twice with the same parameter makes
                // OnReturnNotifyEvent run twice.
                __momParameter.ReturnNotifyEvent += new MomReturnEventHandler(OnReturnNotifyEvent);
            }



            // Properties must contain "uapMetaType", or the lookup throws. A null value throws on
            // ToString.
            string metaType = momParameter.Properties["uapMetaType"].ToString();

            // The comparison ignores case. Meta types other than "basic" leave UAPMetaInfo as
            // null.
            if (metaType.ToLower() == "basic")
            {
                string UAPMetaID = momParameter.Properties["uapMetaID"] as string;

                // A missing or non-string uapMetaID gives null here, so the lookup is skipped.
                if (!string.IsNullOrEmpty(UAPMetaID))
                {
                    // GetUAPMeta as shown returns null, so UAPMetaInfo stays null after this call.
                    _uapMetaInfo = GetUAPMeta(UAPMetaID, Meta.MetaType.BASIC);
                }
                return;
            }
        }

        /// <summary>
        /// 通过元数据实例元数据ID 以及 调用者来获取 元数据 
        /// </summary>
        /// <param name="metaId">元数据ID</param>
        /// <param name="metaType">元数据类型</param>
        /// <returns></returns>
        public Meta.IUAPMeta GetUAPMeta(string metaId, Meta.MetaType metaType)
        {
            return null;
        }

        /// <summary>
        /// 序列化当前参数实例到 MOM的 参数实例
        /// </summary>
        public void SerializeToMOMParameter()
        {
        }

        /// <summary>
        /// 接收 回返事件
        /// </summary>
        /// <param name="sender">事件的触发者</param>
        /// <param name="e"></param>
        public void OnReturnNotifyEvent(object sender, EventArgs e)
        {
            // Called when the message-bus parameter raises its return notification; it copies the
            // returned value back into this parameter.
            DeSerializeFromMOMParameter();
        }

        /// <summary>
        /// 从 Mom的参数实例中反向生成 当前参数
        /// </summary>
        public void DeSerializeFromMOMParameter()
        {
        }

        /// <summary>
        /// 当前参数是否 UFIDA.U8.UAP.Archive 档案中的一个主体
        /// </summary>
        public bool IsUAPMajorEntity
        {
            get { return false; }
        }       

        /// <summary>
        /// 当前参数的元数据 信息没有的话 返回 NULL
        /// </summary>
        public Meta.IUAPMeta UAPMetaInfo
        {
            get { return _uapMetaInfo; }
        }

        /// <summary>
        /// 参数可以根据 内部的 参数元数据信息自检 参数值的约束
        /// </summary>
        /// <returns>约束没有发生冲突 则返回 true 否则返回 false</returns>
        public bool Verify(object data)
        {
            return true;
        }

        /// <summary>
        /// 参数可以释放可能存在的一些动态资源
        /// </summary>
        public void Release()
        {
        }

        #endregion
        #region IParameter

        /// <summary>
        /// 参数名
        /// </summary>
        public string Name
        {
            get { return __momParameter.Name.ToLower(); }
        }

        /// <summary>
        /// 参数类型
        /// </summary>
        public string Type
        {
            get { return __momParameter.Type; }
        }

        /// <summary>
        /// 参数值
        /// </summary>
        public object Value
        {
            get
            {
                return __momParameter.Value;
            }
            set
            {
                __momParameter.Value = value;
            }
        }

        /// <summary>
        /// 参数传递方向
        /// </summary>
        public MomParaDirection Direction
        {
            get { return __momParameter.Direction; }
        }

        /// <summary>
        /// 参数索引
        /// </summary>
        public int Index
        {
            get { return __momParameter.Index; }
        }

        /// <summary>
        /// 参数传递是否是 按引用传递
        /// </summary>
        public bool ByRef
        {
            get { return __momParameter.ByRef; }
        }

        /// <summary>
        /// 触发参数值已经改变的事件
        /// </summary>
        public void RaiseRetrunNotice()
        {

        }

        /// <summary>
        /// 参数扩展属性
        /// </summary>
        public Dictionary<string, object> Properties
        {
            get { return __momParameter.Properties; }
        }
        /// <summary>
        /// 参数是否可选三种情况：
        /// 1.Optional为true，可选参数(值由上下文自动获取，赋值后toolbar能单独生成API参数)
        /// 2.Optional为false，非可选参数(值由上下文自动获取，赋值后toolbar不能单独生成API参数)
        /// 3.Optional为true，可选参数(但值需要用户在toolbar中输入，赋值后toolbar能单独生成API参数)
        /// </summary>
        public bool IsOptional
        {
            get { return __momParameter.IsOptional; }
        }
        #endregion
    }
}
