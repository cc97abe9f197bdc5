/*
 * Declares the dual COM interface for the API broker, covering parameter assignment and retrieval,
 * connection set-up, invocation and error reporting. Its DispIds are the identifiers that
 * late-bound clients call by, so changing one breaks those callers.
 */
using System;
using System.Runtime.InteropServices;
using UFIDA.U8.U8APIFramework.Parameter;
using UFIDA.U8.U8MOMAPIFramework;
using UFIDA.U8.MomServiceCommon;

namespace UFIDA.U8.U8APIFramework
{
    /// <summary>
    /// API调用的COM接口
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("5E44D62B-B1E4-30DA-A006-65B9FE497008")]
    public interface _U8ApiComBroker
    {
        /// <summary>
        /// DispId 0 makes ToString the default member for dispatch callers.
        /// </summary>
        [DispId(0)]
        string ToString
        {
            get;
        }

        [DispId(1610743809)]
        bool Equals(object obj);

        [DispId(1610743810)]
        int GetHashCode();

        [DispId(1610743811)]
        Type GetType();

        [DispId(1610743812)]
        void AssignBOValue(string parameterName, int rowIndex, string fieldName, object fieldValue);

        [DispId(1610743813)]
        void AssignExtBOValue(string parameterName, int itemIndex, string fieldName, object fieldValue);

        [DispId(1610743814)]
        void AssignNormalValue(string parameterName, object value);

        /// <summary>
        /// Connect takes an environment context and ConnectEx a call context, mirroring the two
        /// U8ApiBroker constructors that take a string address.
        /// </summary>
        [DispId(1610743815)]
        void Connect(string apiAddressUrl, U8EnvContext envContext);

        [DispId(1610743816)]
        void ConnectEx(string apiAddressUrl, MomCallContext callContext);

        [DispId(1610743817)]
        void Disconnect();

        [DispId(1610743818)]
        BusinessObject GetBoParam(string parameterName);

        [DispId(1610743819)]
        ExtensionBusinessEntity GetExtBoEntity(string parameterName);

        [DispId(1610743820)]
        string GetLastError();

        [DispId(1610743821)]
        object GetResult(string paramName);

        [DispId(1610743822)]
        object GetReturnValue();

        [DispId(1610743823)]
        bool InvokeApi();

        [DispId(1610743824)]
        void SetBoParam(string paramName, BusinessObject boParam);

        /// <summary>
        /// COM has no overloads, so setting an extension entity gets its own name here instead of a
        /// second SetExtBoParam.
        /// </summary>
        [DispId(1610743825)]
        void SetExtBoEntity(string paramName, ExtensionBusinessEntity extBOEntity);

        [DispId(1610743826)]
        void SetExtBoParam(string paramName, ExtensionBusinessObject extBOParam);

        [DispId(1610743827)]
        ExceptionType ErrorType
        {
            get;
        }

        [DispId(1610743828)]
        InvokationType InvokationType
        {
            get;
            set;
        }

        /// <summary>
        /// Takes the same three values as U8ApiBroker.Ini.
        /// </summary>
        [DispId(1610743829)]
        void Ini(string fromAccount, string appKey, string toAccount);
    }
}
