using System;
using System.Collections.Generic;

namespace UFIDA.U8.U8APIFramework.Meta.Constraint
{
    /// <summary>
    /// 约束功能的枚举
    /// </summary>
    public enum VoucherItemType {
        /// <summary>
        /// 单据号
        /// </summary>
        VoucherID,
        /// <summary>
        /// 单据类型名称
        /// </summary>
        VoucherName,
        /// <summary>
        /// 有符号数
        /// </summary>
        Integer,
        /// <summary>
        /// 无符号数
        /// </summary>
        UInteger,
        /// <summary>
        /// 有符号浮点数
        /// </summary>
        Double,
        /// <summary>
        /// 无符号浮点数
        /// </summary>
        UDouble,
        /// <summary>
        /// 文本型值
        /// </summary>
        Text,
        /// <summary>
        /// 日期型
        /// </summary>
        Date,
        /// <summary>
        /// 日期+时分秒
        /// </summary>
        DateTime,
        /// <summary>
        /// 枚单选型
        /// </summary>
        Enum,
        /// <summary>
        /// 基础资源
        /// </summary>
        BasicResource,
        /// <summary>
        /// 基础档案属性
        /// </summary>
        BasicResourceProperty,
        /// <summary>
        /// 制单人
        /// </summary>
        VoucherMaker,
        /// <summary>
        /// 审核人
        /// </summary>
        Reviewer,
        /// <summary>
        /// 审核时间
        /// </summary>
        ReviewTime,
        /// <summary>
        /// 数值型
        /// </summary>
        Number,
        /// <summary>
        /// 价格型
        /// </summary>
        Price,
        /// <summary>
        /// 金额型
        /// </summary>
        MoneySum,
        /// <summary>
        /// 枚举多选型
        /// </summary>
        MultiCheckBox = 22,
        /// <summary>
        /// 制单时间
        /// </summary>
        VoucherMakeDateTime,
        /// <summary>
        /// 修改时间
        /// </summary>
        ModifyDateTime,
        /// <summary>
        /// 附件
        /// </summary>
        Accessories = 25
    }

    /// <summary>
    /// Meta约束接口,实现检查一个元数据是否满足需求.
    /// </summary>
    public interface IMetaConstraint
    {
        /// <summary>
        /// 检查一个值是否满足元数据要求，返回true表示检查通过，
        /// 否则表示不通过，此时errMessage属性返回检查不通过的原因
        /// </summary>
        /// <param name="verfyItem"></param>     
        /// <param name="rules"></param>
        /// <param name="errMessage"></param>
        /// <returns></returns>
        bool Verify(object verfyItem, 
             Dictionary<string, string> rules, 
             out string errMessage);
    }

    /// <summary>
    /// 检查处理容器，约束类型分类管理
    /// </summary>
    interface IMetaConstraintHandlersContainer
    {
        /// <summary>
        /// 元数据类型
        /// </summary>
        MetaType MetaType
        {
            get;
        }

        /// <summary>
        /// 约束检查处理容器
        /// 单据属性名：约束接口实现对象
        /// </summary>
        Dictionary<string, IMetaConstraint>
            MetaConstraints
        {
            get;
        }

        /// <summary>
        /// Looks up the handler for a named constraint within this container's meta type.
        /// </summary>
        IMetaConstraint GetConstraintHandler(string constraintName);
    }
}
