/*
 * Checks that a numeric value does not exceed the maximum given under "maxvalue" in a field's
 * rules. Verify returns true without checking when the rule is empty or the value is null or "".
 * Otherwise it parses the rule, rejects non-numeric types, unboxes the value to its exact type and
 * compares it as a double. Each message goes to both the out parameter and the errMessage field.
 * VerifyFaileMessage throws until some call has passed the early checks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UFIDA.U8.U8APIFramework.Meta.Constraint
{
    internal class MaxValueConstraint : IMetaConstraint
    {
        #region Property

        /// <summary>
        /// Set only once Verify gets past the empty-rule and empty-value returns, and it stays true
        /// for later calls.
        /// </summary>
        bool __verified;
        string errMessage;

        bool __bIsInvalidatedRule = false;

        //字段长度原始长度 
        string __originalRule = "";

        /// <summary>
        /// Verify overwrites this from rules["maxvalue"] before comparing, so the value set by a
        /// constructor is replaced there.
        /// </summary>
        double __maxValue = double.MaxValue;
        #endregion

        #region Constructor

        public MaxValueConstraint()
        {
        }

        public MaxValueConstraint(double maxValue)
        {
            this.__maxValue = maxValue;
        }

        public MaxValueConstraint(string maxValue)
        {
            // TryParse here uses the current culture, unlike the invariant parse in Verify; text
            // that fails to parse throws.
            if (!double.TryParse(maxValue , out this.__maxValue))
            {
                throw new Exception("在创建 MaxValueConstraints 时，无法转换 : " + maxValue);
            }
        }
        #endregion

        #region IMetaConstraint Members

        public bool Verify(object verfyItem,Dictionary<string, string> rules,out string errMessage )
        {
            errMessage = this.errMessage = "";
            // The Dictionary indexer throws KeyNotFoundException if the rules have no "maxvalue"
            // entry at all.
            if (rules["maxvalue"].Equals(""))
            {
                return true;
            }
            // An empty string counts as no value, so it passes without a type check.
            if (verfyItem==null||verfyItem.Equals(""))
            {
                return true;
            }

            // Parsed as a double in the metadata's invariant form, so a rule such as "99.5" is a
            // valid maximum.
            this.__maxValue = double.Parse(rules["maxvalue"], CultureInfo.InvariantCulture);

            if (__bIsInvalidatedRule)
            {
                return true;
            }
            __verified = true;

            // The exact runtime type decides the branch; a numeric string such as "5" or a byte is
            // rejected by the check below.
            Type type = verfyItem.GetType();

            if (type != typeof(Int16) && type != typeof(Int32) && type != typeof(Int64) &&
                type != typeof(UInt16) && type != typeof(UInt32) && type != typeof(UInt64) &&
                type != typeof(Int16) && type != typeof(Int64) && type != typeof(Single) && 
                type != typeof(double) && type != typeof(decimal)
                )
            {
                errMessage = this.errMessage = string.Format("MaxLengthConstraint 验证类型 必需是以下类型 \r\n{0}\r\n{1}\r\n{2}\r\n{3}\r\n{4}\r\n{5}\r\n{6}\r\n{7}\r\n{8}\r\n{9}\r\n{10}",
                    "Int16", "Int32", "Int64", "UInt16", "UInt32", "UInt64", "short", "long", "double", "decimal", "float");
                return false;
            }

            // Each branch unboxes to the boxed type itself, since unboxing to any other type
            // throws InvalidCastException; the result is then widened to double.
            if (type == typeof(Int16))
            {
                // The comparison is strict, so a value equal to the maximum passes: with maxvalue
                // "100", 100 passes and 101 fails.
                if (this.__maxValue < (Int16)verfyItem)
                {
                    errMessage = this.errMessage = "MaxValueConstraint 约束，值不能大于 " + this.__maxValue;
                    return false;
                }
            }
            else if (type == typeof(Int32))
            {
                if (this.__maxValue < (Int32)verfyItem)
                {
                    errMessage = this.errMessage = "MaxValueConstraint 约束，值不能大于 " + this.__maxValue;
                    return false;
                }
            }
            else if (type == typeof(Int64))
            {
                if (this.__maxValue < (Int64)verfyItem)
                {
                    errMessage = this.errMessage = "MaxValueConstraint 约束，值不能大于 " + this.__maxValue;
                    return false;
                }
            }
            else if (type == typeof(UInt16))
            {
                if (this.__maxValue < (UInt16)verfyItem)
                {
                    errMessage = this.errMessage = "MaxValueConstraint 约束，值不能大于 " + this.__maxValue;
                    return false;
                }
            }
            else if (type == typeof(UInt32))
            {
                if (this.__maxValue < (UInt32)verfyItem)
                {
                    errMessage = this.errMessage = "MaxValueConstraint 约束，值不能大于 " + this.__maxValue;
                    return false;
                }
            }
            else if (type == typeof(UInt64))
            {
                // Above 2^53 a UInt64 loses precision when widened to double, so values very near
                // the maximum can compare as equal.
                if (this.__maxValue < (UInt64)verfyItem)
                {
                    errMessage = this.errMessage = "MaxValueConstraint 约束，值不能大于 " + this.__maxValue;
                    return false;
                }
            }
            else if (type == typeof(Single))
            {
                if (this.__maxValue < (Single)verfyItem)
                {
                    errMessage = this.errMessage = "MaxValueConstraint 约束，值不能大于 " + this.__maxValue;
                    return false;
                }
            }
            else if (type == typeof(double))
            {
                if (this.__maxValue < (double)verfyItem)
                {
                    errMessage = this.errMessage = "MaxValueConstraint 约束，值不能大于 " + this.__maxValue;
                    return false;
                }
            }
            else if (type == typeof(decimal))
            {
                // The decimal is converted to double first: with maxvalue "100", 100.5m becomes
                // 100.5, which is greater than 100 and fails.
                if (this.__maxValue < (double)(decimal)verfyItem)
                {
                    errMessage = this.errMessage = "MaxValueConstraint 约束，值不能大于 " + this.__maxValue;
                    return false;
                }
            }
            // Each message goes to the out parameter and to the field that VerifyFaileMessage reads.
            errMessage = this.errMessage = "满足 MaxValueConstraint 约束";
            return true;
        }

        /// <summary>
        /// Reading this before a Verify call that reached the type check throws.
        /// </summary>
        public string VerifyFaileMessage
        {
            get
            {
                if (this.__verified)
                {
                    return this.errMessage;
                }
                throw new Exception("在获取验证失败信息之前，必需先调用 verify 函数");
            }
        }

        #endregion
    }
}
