/*
 * Limits how many digits follow the decimal point in float, double and decimal values, using the
 * count in rules["numpoint"], which is read on each call. An empty rule, null, an empty string and
 * any other type pass. The result text is written both to the out parameter and to a field that
 * VerifyFaileMessage returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UFIDA.U8.U8APIFramework.Meta.Constraint
{
    /// <summary>
    /// 小数点位置约束 约束类型<br />
    /// </summary>
    public class NumPointConstraint : IMetaConstraint
    {
        bool __verified = false;
        string __originalRule = "";
        string errMessage;
        bool __bIsInvalidatedRule = false;

        /// <summary>
        /// 小数点位置约束
        /// </summary>
        public NumPointConstraint()
        {
        }

        #region IConstraint 成员

        public bool Verify(object verfyItem, Dictionary<string, string> rules, out string errMessage)
        {
            errMessage = this.errMessage = "";

            // A missing numpoint key throws KeyNotFoundException; an empty value means no limit.
            if (rules["numpoint"].Equals(""))
            {
                return true;
            }

            if (verfyItem == null || verfyItem.Equals(""))
            {
                return true;
            }

            // A non-integer rule throws FormatException here.
            int NumPoint = int.Parse(rules["numpoint"]);

            if (__bIsInvalidatedRule)
            {
                return true;
            }

            __verified = true;

            if (verfyItem == null)
            {
                errMessage = this.errMessage = "NumPointConstraint 无法验证 null 值!";
                return false;
            }

            System.Type aType = verfyItem.GetType();

            if (aType != typeof(float)
                && aType != typeof(double)
                && aType != typeof(decimal)
                )
            {
                return true;
            }

            int myNumPoint = 0;

            // Digits are counted from the invariant text, whatever the culture. For example,
            // 3.14159 has its point at index 1 and length 7, giving 7 - 1 - 1 = 5 digits. If the
            // text is in exponent form such as 1E-05, no "." is found and the count is 0.
            int myPosition = Convert.ToString(verfyItem, CultureInfo.InvariantCulture).IndexOf(".");
            if (myPosition != -1)
            {
                myNumPoint = Convert.ToString(verfyItem, CultureInfo.InvariantCulture).Length - myPosition - 1;
            }

            // Decimal text keeps trailing zeros, so 1.250m gives three digits and fails a limit of
            // 2, while 1.25 as a double gives two digits and passes.
            if (myNumPoint > NumPoint)
            {
                errMessage = this.errMessage = "NumPointConstraint 约束,小数位置必需为 : " + NumPoint;
                return false;
            }

            errMessage = this.errMessage = "满足 NumPointConstraint 约束";

            return true;
        }

        public string VerifyFaileMessage
        {
            get
            {
                // __verified is set only when a call gets past the early returns. After calls that
                // returned early for an empty rule or a null value, the getter still throws.
                if (__verified)
                {
                    return errMessage;
                }

                throw new Exception("在获取验证失败信息之前，必需先调用 verify 函数");
            }
        }
        #endregion
    }
}
