/*
 * Checks that a numeric value is not below the minimum given under "minvalue" in a field's rules.
 * Verify returns true without checking when the rule is empty or the value is null or "".
 * Otherwise it parses the rule, rejects non-numeric types, unboxes the value to its exact type and
 * compares it as a double. The Rule property can set a flag that makes Verify accept a value after
 * parsing. Messages go to both the out parameter and errMessage, which VerifyFaileMessage returns
 * once __verified is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UFIDA.U8.U8APIFramework.Meta.Constraint
{
    internal class MinValueConstraint : IMetaConstraint
    {
        #region Property

        /// <summary>
        /// Becomes true only when Verify passes the early returns and the invalid-rule flag check;
        /// it is never reset.
        /// </summary>
        bool __verified;
        string errMessage;

        /// <summary>
        /// Set by the Rule setter when its text does not parse; while it is true, Verify returns
        /// true after its early checks without setting __verified.
        /// </summary>
        bool __bIsInvalidatedRule = false;

        //字段长度原始长度 
        string __originalRule = "";

        /// <summary>
        /// Verify overwrites this from rules["minvalue"], so values from a constructor or the Rule
        /// setter are replaced before any comparison.
        /// </summary>
        double __minValue = double.MinValue;
        #endregion

        #region Constructor

        public MinValueConstraint()
        {
        }

        public MinValueConstraint(double minValue)
        {
            this.__minValue = minValue;
        }

        public MinValueConstraint(string minValue)
        {
            // Uses current-culture parsing and throws if the text is not a number.
            if (!double.TryParse(minValue , out this.__minValue))
            {
                throw new Exception("在创建 MinValueConstraint 时，无法转换 : " + minValue);
            }
        }
        #endregion

        #region IMetaConstraint Members

        public bool Verify(object verfyItem,Dictionary<string, string> rules,out string errMessage )
        {
            errMessage = this.errMessage = "";
            // A missing "minvalue" key throws KeyNotFoundException from the Dictionary indexer; an
            // empty rule means no minimum.
            if (rules["minvalue"].Equals(""))
            {
                return true;
            }
            // Null or "" passes without any type or range check.
            if (verfyItem==null||verfyItem.Equals(""))
            {
                return true;
            }

            // Parsed as a double in the metadata's invariant form, so a fractional rule such as
            // "0.5" is a valid minimum.
            this.__minValue = double.Parse(rules["minvalue"], CultureInfo.InvariantCulture);

            if (__bIsInvalidatedRule)
            {
                return true;
            }
            __verified = true;

            // Branching is by exact runtime type, so a string or byte value fails the type check
            // that follows.
            Type type = verfyItem.GetType();

            if (type != typeof(Int16) && type != typeof(Int32) && type != typeof(Int64) &&
                type != typeof(UInt16) && type != typeof(UInt32) && type != typeof(UInt64) &&
                type != typeof(Int16) && type != typeof(Int64) && type != typeof(Single) &&
                type != typeof(double) && type != typeof(decimal)
                )
            {
                errMessage = this.errMessage = string.Format("MinValueConstraint 验证类型 必需是以下类型 \r\n{0}\r\n{1}\r\n{2}\r\n{3}\r\n{4}\r\n{5}\r\n{6}\r\n{7}\r\n{8}\r\n{9}",
                    "Int16", "Int32", "Int64", "UInt16", "UInt32", "UInt64", "short", "long", "double", "decimal");
                return false;
            }

            // Each branch unboxes to the boxed type itself (another type would throw
            // InvalidCastException), then compares as a double.
            if (type == typeof(Int16))
            {
                // The comparison is strict: with minvalue "0", 0 passes and -3 fails with the
                // "值不能小于 0" message.
                if (this.__minValue > (Int16)verfyItem)
                {
                    errMessage = this.errMessage = "MinValueConstraint 约束，值不能小于 " + this.__minValue;
                    return false;
                }
            }
            else if (type == typeof(Int32))
            {
                if (this.__minValue > (Int32)verfyItem)
                {
                    errMessage = this.errMessage = "MinValueConstraint 约束，值不能小于 " + this.__minValue;
                    return false;
                }
            }
            else if (type == typeof(Int64))
            {
                if (this.__minValue > (Int64)verfyItem)
                {
                    errMessage = this.errMessage = "MinValueConstraint 约束，值不能小于 " + this.__minValue;
                    return false;
                }
            }
            else if (type == typeof(UInt16))
            {
                if (this.__minValue > (UInt16)verfyItem)
                {
                    errMessage = this.errMessage = "MinValueConstraint 约束，值不能小于 " + this.__minValue;
                    return false;
                }
            }
            else if (type == typeof(UInt32))
            {
                if (this.__minValue > (UInt32)verfyItem)
                {
                    errMessage = this.errMessage = "MinValueConstraint 约束，值不能小于 " + this.__minValue;
                    return false;
                }
            }
            else if (type == typeof(UInt64))
            {
                if (this.__minValue > (UInt64)verfyItem)
                {
                    errMessage = this.errMessage = "MinValueConstraint 约束，值不能小于 " + this.__minValue;
                    return false;
                }
            }
            else if (type == typeof(Single))
            {
                if (this.__minValue > (Single)verfyItem)
                {
                    errMessage = this.errMessage = "MinValueConstraint 约束，值不能小于 " + this.__minValue;
                    return false;
                }
            }
            else if (type == typeof(double))
            {
                if (this.__minValue > (double)verfyItem)
                {
                    errMessage = this.errMessage = "MinValueConstraint 约束，值不能小于 " + this.__minValue;
                    return false;
                }
            }
            else if (type == typeof(decimal))
            {
                // The decimal is converted to double first: with minvalue "0.5", 0.4m becomes 0.4,
                // which is below 0.5 and fails.
                if (this.__minValue > (double)(decimal)verfyItem)
                {
                    errMessage = this.errMessage = "MinValueConstraint 约束，值不能小于 " + this.__minValue;
                    return false;
                }
            }
            // Each message goes to the out parameter and to the field that VerifyFaileMessage reads.
            errMessage = this.errMessage = "满足 MinValueConstraint 约束";
            return true;
        }

        /// <summary>
        /// Throws until a Verify call has reached the type check, so a message is read only after a
        /// real check has run.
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


        /// <summary>
        /// Rule keeps the raw text and records whether it parses as a number.
        /// </summary>
        public string Rule
        {
            get
            {
                return this.__originalRule;
            }
            set
            {
                this.__originalRule = value;
                // A failed TryParse sets the flag and leaves __minValue at 0; the next successful
                // assignment clears the flag again.
                if (!double.TryParse(value, out this.__minValue))
                {
                    this.__bIsInvalidatedRule = true;
                    return;
                }
                this.__bIsInvalidatedRule = false;
            }
        }
        #endregion
    }
}
