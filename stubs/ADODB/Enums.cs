// Stands in for the ADODB COM library's enumerations: the members the callers use, with ADO's values.
namespace ADODB
{
    public enum DataTypeEnum
    {
        adSmallInt = 2,
        adInteger = 3,
        adSingle = 4,
        adDouble = 5,
        adCurrency = 6,
        adDate = 7,
        adBSTR = 8,
        adBoolean = 11,
        adDecimal = 14,
        adTinyInt = 16,
        adUnsignedTinyInt = 17,
        adBigInt = 20,
        adGUID = 72,
        adBinary = 128,
        adChar = 129,
        adWChar = 130,
        adNumeric = 131,
        adDBDate = 133,
        adDBTimeStamp = 135,
        adVarChar = 200,
        adLongVarChar = 201,
        adVarWChar = 202,
        adLongVarWChar = 203,
        adVarBinary = 204,
        adLongVarBinary = 205
    }

    public enum FieldAttributeEnum
    {
        adFldFixed = 0x10,
        adFldIsNullable = 0x20,
        adFldMayBeNull = 0x40
    }

    public enum PersistFormatEnum
    {
        adPersistXML = 1
    }

    public enum CursorTypeEnum
    {
        adOpenUnspecified = -1
    }

    public enum LockTypeEnum
    {
        adLockUnspecified = -1
    }
}
