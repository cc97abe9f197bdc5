/*
 * Checks that a value's text form is no longer than the limit in rules["maxlength"], which is read
 * afresh on each call. An empty limit or a null value passes. Strings are measured directly and
 * numeric types through ToString; any other type fails with a message listing the accepted type
 * names. The out message is empty, a failure text or a satisfied text, so callers should go by the
 * return value.
 */
using System;
using System.Collections.Generic;

namespace UFIDA.U8.U8APIFramework.Meta.Constraint
{
    /// <summary>
    /// 长度约束 约束类型<br />
    /// </summary>
    internal class MaxLengthConstraint : IMetaConstraint
    {
        bool __verified = false;
        string __originalRule = "";
        bool __bIsInvalidatedRule = false;

        /// <summary>
        /// 长度约束
        /// </summary>
        public MaxLengthConstraint()
        {
        }

        #region IConstraint 成员

        /// <summary>
        /// Checks the text length of a value against rules["maxlength"]. The rules dictionary must
        /// hold the key "maxlength", or the lookup throws KeyNotFoundException.
        /// </summary>
        public bool Verify(object verfyItem, Dictionary<string, string> rules, out string errMessage)
        {
            errMessage = "";

            // An empty maxlength means no limit, so every value passes.
            if (rules["maxlength"].Equals(""))
            {
                return true;
            }

            // Null passes here before the limit is parsed, so a non-numeric maxlength does not
            // throw for it.
            if (verfyItem == null || verfyItem == "")
            {
                return true;
            }

            // Throws FormatException if maxlength is not an integer.
            int MaxLength = int.Parse(rules["maxlength"]);

            if (__bIsInvalidatedRule)
            {
                return true;
            }

            __verified = true;

            if (verfyItem == null)
            {
                errMessage = "MaxLengthConstraint 无法验证 null 值!!";
                return false;
            }

            System.Type aType = verfyItem.GetType();

            // short and long are the same types as Int16 and Int64. Values such as byte, bool,
            // char or DateTime fall into this branch and fail.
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
                errMessage = string.Format(
                    "MaxLengthConstraint 验证类型 必需是以下类型 \r\n{0}\r\n{1}\r\n{2}\r\n{3}\r\n{4}\r\n{5}\r\n{6}\r\n{7}\r\n{8}\r\n{9}\r\n{10}\r\n{11}",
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

            // Length counts UTF-16 code units: with maxlength 4, "abcde" (5) fails and "abcd"
            // passes.
            if (aType == typeof(string))
            {
                string objStr = verfyItem as string;
                if (objStr.Length > MaxLength)
                {
                    errMessage = "MaxLengthConstraint 约束，值的长度不能大于 " + MaxLength;
                    return false;
                }
            }
            else if (aType == typeof(Int16)
                || aType == typeof(Int32)
                || aType == typeof(Int64)
                || aType == typeof(UInt16)
                || aType == typeof(UInt32)
                || aType == typeof(UInt64)
                || aType == typeof(short)
                || aType == typeof(long)
                || aType == typeof(double)
                || aType == typeof(decimal)
                || aType == typeof(float))
            {
                // ToString uses the current culture, and signs and decimal separators count. With
                // maxlength 5, -1234 gives "-1234" (5) and passes, while 1234.5 gives "1234.5" (6)
                // and fails.
                string objStr = verfyItem.ToString();

                if (objStr.Length > MaxLength)
                {
                    errMessage = "MaxLengthConstraint 约束，值的长度不能大于 " + MaxLength;
                    return false;
                }
            }

            errMessage = "满足 MaxLengthConstraint 约束";

            return true;
        }
        #endregion
    }
}
