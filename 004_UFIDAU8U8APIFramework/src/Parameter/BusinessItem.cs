/*
 * COM-visible holder of one business object's field values. Values are kept in a dictionary keyed
 * by lowercase field name, and every name must exist in the EntityMeta's Fields. Setting a value
 * checks that the field exists. When NeedCheck is on, the value is also verified through
 * FieldMeta.Verify, and strings are converted to typed values according to the field's
 * voucheritemtype. The value is then stored and logged. Reading returns the stored value, null for
 * a known field that was never set, and throws for an unknown name. SetValue and GetValue both go
 * through the indexer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UFIDA.U8.U8MOMAPIFramework;
using System.Runtime.InteropServices;
using UFIDA.U8.MomServiceCommon;
using UFIDA.U8.U8APIFramework.Meta;

namespace UFIDA.U8.U8APIFramework.Parameter
{
    [Guid("7E560F48-FE09-43f8-8D9A-3406B305088D")]
    [ProgId("UFIDA.U8.U8APIFramework.Parameter.BusinessItem")]
    [ClassInterface(ClassInterfaceType.None)]
    public class BusinessItem : _BusinessItem
    {
        /// <summary>
        /// Keys are always lowercase, so "cCode" and "ccode" refer to the same entry.
        /// </summary>
        Dictionary<string, object> __fieldData = new Dictionary<string, object>();

        EntityMeta __entityMeta;

        new public string ToString
        {
            get
            {
                return base.ToString();
            }
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        new public Type GetType()
        {
            return base.GetType();
        }

        /// <summary>
        /// Instances can only be created inside this assembly; every field lookup later depends on
        /// this metadata being non-null.
        /// </summary>
        internal BusinessItem(EntityMeta entityMeta)
        {
            this.__entityMeta = entityMeta;
        }
        

        #region IDictionary Members

        public bool ContainsKey(string colName)
        {
            // A null colName throws NullReferenceException at ToLower.
            return __fieldData.ContainsKey(colName.ToLower());
        }

        public bool IsAllowNull(string colName)
        {
            string k = colName.ToLower();
            if (!this.__entityMeta.Fields.ContainsKey(k))
            {
                throw new MomSysException("BO对象不存在字段" + k);
            }

            FieldMeta fieldMeta = this.__entityMeta.Fields[k];
            return fieldMeta.AllowNull;
        }

        public object this[string colName]
        {
            get
            {
                colName = colName.ToLower();
                // A stored value, even a null one, is returned before the metadata is checked.
                if (ContainsKey(colName))
                {
                    return this.__fieldData[colName.ToLower()];
                }
                if (!this.__entityMeta.Fields.ContainsKey(colName))
                {
                    throw new MomSysException("BO对象不存在字段"+colName);
                }

                // A known field that was never set reads as null, the same as a field set to null.
                return null;
            }
            set
            {
                string k = colName.ToLower();
                if (!this.__entityMeta.Fields.ContainsKey(k))
                {
                    throw new MomSysException("BO对象不存在字段" + k);
                }

                FieldMeta fieldMeta = this.__entityMeta.Fields[k];
                if (this.__entityMeta.NeedCheck)
                {
                    string rs = string.Empty;
                    if (!fieldMeta.Verify(value, out rs))
                    {
                        // A failed verification throws with the field, the value and the reason,
                        // and nothing is stored.
                        throw new MomSysException("验证字段:" + colName + "的值:" + (value != null ? value.ToString() : "NULL") + " 失败! " + rs);
                    }
                    // Only strings are converted, using the field's voucheritemtype rule; values
                    // of other types are stored as they are once verified.
                    if (value != null && value is string)
                    {
                        string itemtypeStr = fieldMeta["voucheritemtype"];
                        this.__fieldData[k] = VoucherItemTypeUtil.ParseToObject(itemtypeStr, value.ToString());
                    }
                    else
                    {
                        this.__fieldData[k] = value;
                    }
                }
                else
                {
                    // With NeedCheck off, any value of any type is stored without verification or
                    // conversion.
                    this.__fieldData[k] = value;
                }
                // The log line uses the name as the caller gave it, not the lowercase key.
                U8APILogger.WriteLog("设置字段" + colName + "值:" + (value != null ? value.ToString() : "NULL") + "成功");
            }
        }

        public void SetValue(string colName, object val)
        {
            this[colName] = val;
        }

        public object GetValue(string colName)
        {
            return this[colName];
        }

        #endregion
    }
}
