/*
 * Rejects zero, null and empty strings unless rules["bzeroallowable"] is exactly "1". That value
 * is read on each call and overrides the flag set by a constructor or by Rule. Accepted types are
 * the integer kinds, float, double, decimal and string; other types fail with a list of type
 * names. Each call first marks the instance as verified, then writes its result both to the out
 * parameter and to a field that VerifyFaileMessage returns.
 */
using System;
using System.Collections.Generic;

namespace UFIDA.U8.U8APIFramework.Meta.Constraint
{
    /// <summary>
    /// 是否允许取值为 0 的约束 约束类型<br />
    /// </summary>
    public class ZeroAlloableConstraint : IMetaConstraint
    {
        bool __verified = false;
        /// <summary>
        /// Set by the constructors and the Rule setter, but replaced at the start of every Verify.
        /// </summary>
        bool __zeroAllowable;
        string errMessage;
        string __originalRule = "";
        /// <summary>
        /// 是否允许取值为 0 的约束
        /// </summary>
        public ZeroAlloableConstraint()
        {

        }

        /// <summary>
        /// 是否允许取值为 0 的约束
        /// </summary>
        /// <param name="allowed">是否允许</param>
        public ZeroAlloableConstraint(Boolean allowed)
        {
            __zeroAllowable = allowed;
        }

        /// <summary>
        /// 是否允许取值为 0 的约束
        /// </summary>
        /// <param name="allowed">是否允许 1-允许 0-不允许</param>
        public ZeroAlloableConstraint(string allowed)
        {
            // Only the exact text "1" allows zero; "true", " 1" or null mean not allowed.
            __zeroAllowable = allowed == "1";
        }

        #region IConstraint 成员

        public bool Verify(object verfyItem, Dictionary<string, string> rules, out string errMessage)
        {
            __verified = true;
            errMessage = this.errMessage = "";

            // A missing key throws KeyNotFoundException after the instance was already marked as
            // verified.
            __zeroAllowable = rules["bzeroallowable"] == "1";

            if (__zeroAllowable)
            {
                return true;
            }


            // With zero not allowed, null fails here instead of passing as it does in the other
            // constraints.
            if (verfyItem == null || verfyItem == "")
            {
                errMessage = this.errMessage = "ZeroAlloableConstraint 不允许 null 值!";
                return false;
            }

            System.Type aType = verfyItem.GetType();

            // Types such as byte, bool, char or DateTime fail here; short and long are the same
            // types as Int16 and Int64.
            if (aType != typeof(Int16)
                && aType != typeof(Int32)
                && aType != typeof(Int64)
                && aType != typeof(UInt16)
                && aType != typeof(UInt32)
                && aType != typeof(UInt64)
                && aType != typeof(short)
                && aType != typeof(long)
                && aType != typeof(double)
                && aType != typeof(decimal)
                && aType != typeof(float)
                && aType != typeof(string)
                )
            {
                errMessage = this.errMessage = string.Format(
                    "ZeroAlloableConstraint 验证类型 必需是以下类型 \r\n{0}\r\n{1}\r\n{2}\r\n{3}\r\n{4}\r\n{5}\r\n{6}\r\n{7}\r\n{8}\r\n{9}\r\n{10}\r\n{11}",
                     "Int16",
                     "Int32",
                     "Int64",
                     "UInt16",
                     "UInt32",
                    "UInt64",
                    "short",
                    "long",
                    "double",
                    "decimal",
                    "float",
                    "string"
                );

                return false;
            }

            // A boxed value can only be unboxed to its exact type, which is why each branch tests
            // the type before casting. For example, a boxed Int32 cast to Int64 would throw
            // InvalidCastException.
            if (aType == typeof(Int16))
            {
                if ((Int16)verfyItem == 0)
                {
                    errMessage = this.errMessage = "ZeroAlloableConstraint 约束，值不能等于零";
                    return false;
                }
            }
            else if (aType == typeof(Int32))
            {
                if ((Int32)verfyItem == 0)
                {
                    errMessage = this.errMessage = "ZeroAlloableConstraint 约束，值不能等于零";
                    return false;
                }
            }
            else if (aType == typeof(Int64))
            {
                if (0 == (Int64)verfyItem)
                {
                    errMessage = this.errMessage = "ZeroAlloableConstraint 约束，值不能等于零";
                    return false;
                }
            }
            else if (aType == typeof(UInt16))
            {
                if ((UInt16)verfyItem == 0)
                {
                    errMessage = this.errMessage = "ZeroAlloableConstraint 约束，值不能等于零";
                    return false;
                }
            }
            else if (aType == typeof(UInt32))
            {
                if ((UInt32)verfyItem == 0)
                {
                    errMessage = this.errMessage = "ZeroAlloableConstraint 约束，值不能等于零";
                    return false;
                }
            }
            else if (aType == typeof(UInt64))
            {
                if (0 == (UInt64)verfyItem)
                {
                    errMessage = this.errMessage = "ZeroAlloableConstraint 约束，值不能等于零";
                    return false;
                }
            }
            else if (aType == typeof(float) || aType == typeof(double) || aType == typeof(decimal))
            {
                //判断浮点数为非零
                if (Math.Abs(Convert.ToDouble(verfyItem)) < double.Epsilon)
                {
                    errMessage = this.errMessage = "ZeroAlloableConstraint 约束，值不能等于零或作为浮点数及其接近于零";
                    return false;
                }
            }
            else if (aType == typeof(string))
            {
                // Only the empty string fails; "0", " " and other text pass, since text is not
                // parsed as a number.
                if (verfyItem.ToString().Equals(""))
                {
                    errMessage = this.errMessage = "ZeroAlloableConstraint 不允许空字符串!";
                    return false;
                }   
            }

            errMessage = this.errMessage = "满足 ZeroAlloableConstraint 约束";
            return true;
        }

        public string VerifyFaileMessage
        {
            get
            {
                // Every Verify call sets __verified first, so after any call this returns that
                // call's message, including a satisfied text.
                if (__verified)
                {
                    return errMessage;
                }

                throw new Exception("在获取验证失败信息之前，必需先调用 verify 函数");
            }
        }

        public string Rule
        {
            get
            {
                return __originalRule;
            }
            // The rule text also sets __zeroAllowable, but Verify replaces that flag from the
            // rules dictionary.
            set
            {
                __originalRule = value;

                __zeroAllowable = value == "1";
            }
        }
        #endregion
    }
}
