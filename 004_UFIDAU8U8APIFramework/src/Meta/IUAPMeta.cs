/*
 * Declares the metadata contract: a named item with an optional parent, a queue of constraint
 * checks filled by InitConstraints, and a Verify that reports failure through an error string.
 */
using System;
using System.Collections.Generic;
using UFIDA.U8.U8APIFramework.DBAccess;
using UFIDA.U8.U8APIFramework.Meta.Constraint;

namespace UFIDA.U8.U8APIFramework.Meta
{
    /// <summary>
    /// The numeric values are fixed explicitly, so stored or passed codes keep their meaning even
    /// if members are reordered.
    /// </summary>
    public enum MetaType {
         ENTITY = 0,             //实体 
         ENTITY_FIELD = 1,       //实体字段 
         BASIC = 2,              //基础元素 
         ENTITY_EXTENSION = 3    //实体扩展 
    }
     
   public interface IUAPMeta
   {
        String Name
        {
            get;
        }

        /// <summary>
        /// 父Meta
        /// </summary>
        IUAPMeta ParentMeta
        {
            get;
        }

       /// <summary>
       /// 约束规则序列
       /// </summary>
       Queue<IMetaConstraint> Constraints
       {
           get;
       }

       /// <summary>
       /// 初始化约束条件
       /// </summary>
        void InitConstraints();

        /// <summary>
        /// A false result carries the failure reason in error.
        /// </summary>
        bool Verify(object value, out string error);

       String UapMetaId
       {
           get;
       }
   }
}
