using System;
using ADODB;
using UFIDA.U8.U8APIFramework.Meta.Constraint;

namespace UFIDA.U8.U8APIFramework.Meta
{
    /// <summary>
    /// Maps a field's voucheritemtype code (VoucherItemType) to the .NET type of its values, to the
    /// recordset type name (dt:type) that BusinessObject reads back, and to the ADO field type.
    /// Integer kinds and Enum are int, Double kinds double, Number, Price and MoneySum decimal, the
    /// date kinds DateTime; every other code, and an empty or unknown one, is text.
    /// </summary>
    public static class VoucherItemTypeUtil
    {
        public static Type ToDataType(string voucherItemType)
        {
            int code;
            int.TryParse(voucherItemType, out code);
            switch ((VoucherItemType)code)
            {
                case VoucherItemType.Integer:
                case VoucherItemType.UInteger:
                case VoucherItemType.Enum:
                    return typeof(int);
                case VoucherItemType.Double:
                case VoucherItemType.UDouble:
                    return typeof(double);
                case VoucherItemType.Number:
                case VoucherItemType.Price:
                case VoucherItemType.MoneySum:
                    return typeof(decimal);
                case VoucherItemType.Date:
                case VoucherItemType.DateTime:
                case VoucherItemType.ReviewTime:
                case VoucherItemType.VoucherMakeDateTime:
                case VoucherItemType.ModifyDateTime:
                    return typeof(DateTime);
                default:
                    return typeof(string);
            }
        }

        public static string TypeToADODataType(string voucherItemType)
        {
            Type type = ToDataType(voucherItemType);
            if (type == typeof(int))
                return "int";
            if (type == typeof(double))
                return "float";
            if (type == typeof(decimal))
                return "number";
            if (type == typeof(DateTime))
                return "dateTime";
            return "string";
        }

        public static DataTypeEnum ToDataTypeEnum(string voucherItemType)
        {
            Type type = ToDataType(voucherItemType);
            if (type == typeof(int))
                return DataTypeEnum.adInteger;
            if (type == typeof(double))
                return DataTypeEnum.adDouble;
            if (type == typeof(decimal))
                return DataTypeEnum.adDecimal;
            if (type == typeof(DateTime))
                return DataTypeEnum.adDBTimeStamp;
            return DataTypeEnum.adVarWChar;
        }

        /// <summary>
        /// Text as a value of the field's type; empty text of a non-text field is null, and text that
        /// does not parse stays text.
        /// </summary>
        public static object ParseToObject(string voucherItemType, string value)
        {
            Type type = ToDataType(voucherItemType);
            if (type == typeof(string) || value == null)
                return value;
            if (value.Length == 0)
                return null;
            try
            {
                return Convert.ChangeType(value, type);
            }
            catch (FormatException)
            {
                return value;
            }
        }
    }
}
