/*
 * Checks that a value fits a voucher item kind. The kind is taken on each call from
 * rules["voucheritemtype"] as an integer cast to VoucherItemType, and it replaces any kind given
 * to a constructor. Null and empty strings pass at once. Otherwise ConvertToRealValue first
 * coerces the value toward the CLR type of that kind, and the switch then tests the resulting type
 * and, for some kinds, its sign. Kinds without a case in the switch accept any non-null value, and
 * on success the out message holds a satisfied text rather than an empty one.
 */
using System;
using System.Collections.Generic;

namespace UFIDA.U8.U8APIFramework.Meta.Constraint
{
    /// <summary>
    /// 指定的界面单据类型约束 约束类型<br />
    /// 适应 值 参照元数据 和 参照表元数据
    /// </summary>
    public class VoucherTypeConstraint : IMetaConstraint
    {
        string __originalRule = "";
        /// <summary>
        /// Set by the constructors but overwritten at the start of every Verify.
        /// </summary>
        VoucherItemType __type;
        /// <summary>
        /// 单据类型约束
        /// </summary>
        public VoucherTypeConstraint()
        {
        }
        /// <summary>
        /// 构造  类型约束
        /// </summary>
        /// <param name="type">类型参数</param>
        public VoucherTypeConstraint(int type)
        {
            // The cast does not check range, so any integer is kept even if no enum member has
            // that value.
            __type = (VoucherItemType)type;
        }
        /// <summary>
        /// 构造  类型约束
        /// </summary>
        /// <param name="type">类型参数</param>
        public VoucherTypeConstraint(VoucherItemType type)
        {
            __type = type;
        }

        /// <summary>
        /// Converts a value to the CLR type that matches the item type: Int32 for integer kinds,
        /// Double for the double kinds, Decimal for Number and Price, DateTime for date kinds. If
        /// the conversion throws, or an integer kind would drop a fraction, the original value is
        /// returned unchanged, so the type checks below see the unconverted value.
        /// </summary>
        object ConvertToRealValue(object value,VoucherItemType vtype)
        {
            object rltValue;
            try
            {
                switch (vtype)
                {
                    case VoucherItemType.Integer:
                    case VoucherItemType.UInteger:
                        rltValue = Convert.ToInt32(value);
                        // Convert.ToInt32 rounds a fraction to the nearest integer, with halves
                        // going to the even one. The comparison keeps the original value when
                        // rounding loses a fraction: 3.0 becomes Int32 3, but 2.5 rounds to 2,
                        // differs from it, and stays a Double.
                        if ((value is double || value is float || value is decimal) && Convert.ToDecimal(value) != (int)rltValue)
                            rltValue = value;
                        break;

                    case VoucherItemType.Double:
                    case VoucherItemType.UDouble:
                        // Strings are parsed with the current culture, so "1.5" becomes 1.5 only
                        // where the period is the decimal separator. An unparsable string stays a
                        // string.
                        rltValue = Convert.ToDouble(value);
                        break;

                    case VoucherItemType.Number:
                    case VoucherItemType.Price:
                        // Values outside the decimal range, such as 1e30, throw OverflowException
                        // and are returned as they were.
                        rltValue = Convert.ToDecimal(value);
                        break;

                    case VoucherItemType.Date:
                    case VoucherItemType.DateTime:
                        // Strings are read as dates in the current culture. A number such as 5
                        // throws InvalidCastException and stays as it was.
                        rltValue = Convert.ToDateTime(value);
                        break;
                        
                    default:
                        // Kinds such as Text, VoucherName, MoneySum and the review and make times
                        // are not converted, so their case below sees the caller's value.
                        rltValue = value;
                        break;
                }
            }catch (Exception)
            {
                // Format, cast and overflow errors all end here, which leaves the type checks
                // below to reject the value.
                rltValue = value;
            }

            return rltValue;
        }

        #region IConstraint 成员
        bool __verified = false;
        string errMessage;
        public bool Verify(object verfyItem, Dictionary<string, string> rules, out string errMessage)
        {
            __verified = true;
            errMessage = "";
            // The rules dictionary must hold voucheritemtype. A missing key throws
            // KeyNotFoundException and a non-integer text throws FormatException, both before any
            // check.
            __type = (VoucherItemType)int.Parse(rules["voucheritemtype"]);
            

            // This test runs before conversion, so null and "" never reach the switch and pass for
            // every kind.
            if (verfyItem == null || verfyItem.Equals(""))
            {
                return true;
            }

            verfyItem = ConvertToRealValue(verfyItem, __type);

          
            if (verfyItem != null)
            {
                System.Type aType = verfyItem.GetType();

                switch (__type)
                {
                    // VoucherID places no rule on the value, so any non-null value passes.
                    case VoucherItemType.VoucherID:
                        {

                        }
                        break;

                    case VoucherItemType.VoucherName:
                    case VoucherItemType.Text:                    
                    case VoucherItemType.VoucherMaker:
                    case VoucherItemType.Reviewer:
                    {
                        // Text kinds are not converted, so a number such as 5 fails even though it
                        // has a text form.
                        if ( aType != typeof(string))
                        {
                            errMessage = "VoucherTypeConstraint 验证失败，参数值必须为 string 类型";
                            return false;
                        }
                    }
                        break;

                    case VoucherItemType.Date:
                    case VoucherItemType.DateTime:
                    case VoucherItemType.ReviewTime:
                    case VoucherItemType.VoucherMakeDateTime:
                    case VoucherItemType.ModifyDateTime:
                        // Date and DateTime were converted above, but ReviewTime,
                        // VoucherMakeDateTime and ModifyDateTime were not. For those, a string
                        // passes here if Convert.ToDateTime can read it and fails otherwise.
                        if (aType != typeof(DateTime))
                        {
                            try
                            {
                                verfyItem = Convert.ToDateTime(verfyItem);
                            }
                            catch
                            {
                                errMessage = "VoucherTypeConstraint 验证失败，参数值必须为 DateTime 类型";
                                return false;
                            }
                        }
                        break;

                    case VoucherItemType.Double:
                        // Convertible values are already Double at this point, so this branch
                        // mostly rejects what conversion left unchanged, for example the string
                        // "abc".
                        if (aType != typeof(Int16)
                                                && aType != typeof(Int32)
                                                && aType != typeof(Int64)
                                                && aType != typeof(UInt16)
                                                && aType != typeof(UInt32)
                                                && aType != typeof(UInt64)
                                                && aType != typeof(short)
                                                && aType != typeof(long)
                                                && aType != typeof(Double)
                                                && aType != typeof(decimal)
                                                && aType != typeof(float)
                                                )
                        {
                            errMessage = "VoucherTypeConstraint 验证失败，参数值必须为 Double 类型或与之兼容的类型";
                            return false;
                        }

                        break;

                    case VoucherItemType.Integer:
                        // A value with a fraction stays Double after conversion and fails here,
                        // while 3.0 or "12" became Int32 and pass.
                        if (aType != typeof(Int16)
                                                && aType != typeof(Int32)
                                                && aType != typeof(Int64)
                                                && aType != typeof(UInt16)
                                                && aType != typeof(UInt32)
                                                && aType != typeof(UInt64)
                                                && aType != typeof(short)
                                                && aType != typeof(long)
                                                )
                        {
                            errMessage = "VoucherTypeConstraint 验证失败，参数值必须为 Integer 类型或与之兼容的类型";
                            return false;
                        }
                        break;

                    case VoucherItemType.Price:
                    case VoucherItemType.MoneySum:
                        // Price values were converted to decimal above, but MoneySum values were
                        // not. For MoneySum the caller must therefore pass a decimal: 10.5 as a
                        // double fails.
                        if (aType != typeof(decimal))
                        {
                            errMessage = "VoucherTypeConstraint 验证失败，参数值必须为 decimal 类型";
                            return false;
                        }
                        break;

                    case VoucherItemType.Number:
                        {
                            // After conversion a Number value is normally decimal, which this list
                            // accepts.
                            if (aType != typeof(Int16)
                                                    && aType != typeof(Int32)
                                                    && aType != typeof(Int64)
                                                    && aType != typeof(UInt16)
                                                    && aType != typeof(UInt32)
                                                    && aType != typeof(UInt64)
                                                    && aType != typeof(short)
                                                    && aType != typeof(long)
                                                    && aType != typeof(decimal)
                                                    )
                            {
                                errMessage = "VoucherTypeConstraint 验证失败，参数值必须为 Number 类型或与之兼容的类型";
                                return false;
                            }

                            if ((aType == typeof(Int16) && (Int16)verfyItem < 0)
                                                     || (aType == typeof(Int32) && (Int32)verfyItem < 0)
                                                     || (aType == typeof(Int64) && (Int64)verfyItem < 0)
                                                     || (aType == typeof(short) && (short)verfyItem < 0)
                                                     || (aType == typeof(long) && (long)verfyItem < 0)
                                  )
                            {
                                errMessage = "VoucherTypeConstraint 验证失败，参数值必须大于零";
                            }
                        }
                        break;

                    case VoucherItemType.UDouble:

                        // decimal is not in this list, but convertible values were turned into
                        // Double above, so a decimal such as 2.5m arrives as 2.5 and passes.
                        if (aType != typeof(Int16)
                                                && aType != typeof(Int32)
                                                && aType != typeof(Int64)
                                                && aType != typeof(UInt16)
                                                && aType != typeof(UInt32)
                                                && aType != typeof(UInt64)
                                                && aType != typeof(short)
                                                && aType != typeof(long)
                                                && aType != typeof(float)
                                                && aType != typeof(double)
                                                )
                        {
                            errMessage = "VoucherTypeConstraint 验证失败，参数值必须为 数值 类型或与之兼容的类型";
                            return false;
                        }

                        // After conversion the value is normally Double, so 0.0 and -3.5 fail and
                        // 0.01 passes.
                        if ((aType == typeof(Int16) && (Int16)verfyItem <= 0)
                                                 || (aType == typeof(Int32) && (Int32)verfyItem <= 0)
                                                 || (aType == typeof(Int64) && (Int64)verfyItem <= 0)
                                                 || (aType == typeof(short) && (short)verfyItem <= 0)
                                                 || (aType == typeof(long) && (long)verfyItem <= 0)
                                                 || (aType == typeof(float) && (long)verfyItem <= 0)
                                                 || (aType == typeof(double) && (double)verfyItem <= 0)
                              )
                        {
                            errMessage = "VoucherTypeConstraint 验证失败，参数值必须大于零";
                            return false;
                        }

                        break;

                    case VoucherItemType.UInteger:
                        // Unsigned kinds appear in the list, but conversion above already made any
                        // convertible value Int32, so a UInt32 such as 7 reaches the sign test as
                        // Int32 7.
                        if (aType != typeof(Int16)
                                               && aType != typeof(Int32)
                                               && aType != typeof(Int64)
                                               && aType != typeof(UInt16)
                                               && aType != typeof(UInt32)
                                               && aType != typeof(UInt64)
                                               && aType != typeof(short)
                                               && aType != typeof(long)
                                               )
                        {
                            errMessage = "VoucherTypeConstraint 验证失败，参数值必须为 数值 类型或与之兼容的类型";
                            return false;
                        }

                        // Zero and negatives fail: "5" becomes Int32 5 and passes, while "-5"
                        // becomes -5 and "0" becomes 0, and both of those fail.
                        if ((aType == typeof(Int16) && (Int16)verfyItem <= 0)
                                                 || (aType == typeof(Int32) && (Int32)verfyItem <= 0)
                                                 || (aType == typeof(Int64) && (Int64)verfyItem <= 0)
                                                 || (aType == typeof(short) && (short)verfyItem <= 0)
                                                 || (aType == typeof(long) && (long)verfyItem <= 0)
                              )
                        {
                            errMessage = "VoucherTypeConstraint 验证失败，参数值必须大于零";
                            return false;
                        }

                        break;
                }
            }
            // Reached by every kind that did not return false, including kinds with no case in the
            // switch.
            errMessage = "满足 VoucherTypeConstraint 约束";
            return true;
        }
        #endregion
    }
}
