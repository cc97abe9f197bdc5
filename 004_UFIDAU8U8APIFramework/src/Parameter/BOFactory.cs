/*
 * Factory exposed to COM that prepares database access and creates empty business objects. Init
 * accepts either an account connection string or a login, and for a login it uses UfDbName. From
 * that string it derives the metadata connection string with CommonUtility.GenerateMetaDataSource
 * and passes both strings to UAPMetaDbAccessor.SetDbConnection. The create methods validate their
 * argument before building a BusinessObject or an initialised ExtensionBusinessEntity, and bad
 * input is logged and raised as MomSysException.
 */
using System;
using UFIDA.U8.U8APIFramework.DBAccess;
using UFIDA.U8.U8MOMAPIFramework;
using UFIDA.U8.U8APIFramework.Parameter;
using System.Runtime.InteropServices;
using UFIDA.U8.MomServiceCommon;

namespace UFIDA.U8.U8APIFramework.Parameter
{
    /// <summary>
    /// BO对象工厂类.
    /// </summary>
    [ProgId("UFIDA.U8.U8APIFramework.Parameter.BOFactory")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("5BE42B08-0BD7-48a8-A777-BD655C9E65E0")]
    public class BOFactory : _BOFactory
    {
        /// <summary>
        /// Last validation message, kept on the instance after it has been logged and thrown.
        /// </summary>
        private string sError = string.Empty;

        #region 初始化BO工厂

        /// <summary>
        /// Declared as a property rather than a method; it returns the base ToString result.
        /// </summary>
        public string ToString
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

        public Type GetType()
        {
            return base.GetType();
        }

        /// <summary>初始化BO工厂.</summary>
        public void Init(string ufDataConStr)
        {
            // A null or empty connection string is rejected before any metadata connection string
            // is derived from it.
            if (string.IsNullOrEmpty(ufDataConStr))
            {
                sError = "BO工厂初始化传入U8帐套连接串为空.";
                U8APILogger.WriteLog(sError);
                throw new MomSysException(sError);
            }
            string u8MetaConnStr = CommonUtility.GenerateMetaDataSource(ufDataConStr);
            UAPMetaDbAccessor.SetDbConnection(u8MetaConnStr, ufDataConStr);//初始化构建各种DB连接对象；
        }

        /// <summary>初始化BO工厂.</summary>
        public void Init(U8Login.clsLogin login)
        {
            if (login == null)
            {
                sError = "BO工厂初始化传入U8Login为空.";
                U8APILogger.WriteLog(sError);
                throw new MomSysException(sError);
            }
            // Delegates to the string overload with the login's UfDbName, so the same empty-string
            // check applies to it.
            this.Init(login.UfDbName);
        }
        #endregion

        /// <summary>生成一个空的BO对象.</summary>
        /// <param name="cardNumber">卡片编号.</param>
        /// <param name="isHeader">是否是表头</param>
        public BusinessObject CreateBussinessObject(string cardNumber, bool isHeader)
        {
            if (string.IsNullOrEmpty(cardNumber))
            {
                sError = "通过BO工厂创建BO对象，传入CardNumber为空.";
                U8APILogger.WriteLog(sError);
                throw new MomSysException(sError);
            }
            return new BusinessObject(cardNumber, isHeader);
        }

        /// <summary>生成一个空的扩展BO对象</summary>
        public ExtensionBusinessEntity CreateExtensionBussinessEntity(int metaId)
        {
            // Only negative IDs are rejected here; 0 passes through to Init.
            if (metaId < 0)
            {
                sError = "通过BO工厂创建扩展BO实体，传入元数据ID不合法.";
                U8APILogger.WriteLog(sError);
                throw new MomSysException(sError);
            }
            ExtensionBusinessEntity oExBO = new ExtensionBusinessEntity();
            oExBO.Init(metaId);
            return oExBO;
        }
    }
}
