/*
 * Stores the U8 login, the data source names derived from it and the transaction settings as
 * entries of the base context dictionary under fixed keys, exposed to COM through an auto-dual
 * class interface. Setting U8Login fills every derived key at once. U8ApiBroker later reads
 * U8MetaDataSource and U8AccountDataSource to set up metadata access. SetApiContext lets callers
 * add their own keys while refusing the reserved ones.
 */
using System;
using System.Runtime.InteropServices;
using log4net;
using UFIDA.U8.U8MOMAPIFramework;
using UFIDA.U8.MomServiceCommon;

namespace UFIDA.U8.U8APIFramework
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("231CA019-2D13-4666-B234-D2019E667FE9")]
    
    /// <summary>
    /// U8执行环境
    /// </summary>
    public class U8EnvContext :MOMEnvContext
    {
        
         /// <summary>
        /// 登录对象
        /// 要得到U8的登录ufdbname，依靠实际的组合session{ufdbname:年：会计月}
        /// </summary>
        [ComVisible(true)]
        public U8Login.clsLogin U8Login
        {
            get {
                // Returns null both when no login is stored and when the stored object is not a
                // clsLogin.
                object login = GetContext("u8login");
                if (login != null)
                {
                    return login as U8Login.clsLogin;
                }
                else {
                    return null;
                }
            }
            // value must not be null, since its UfDbName is read on the first line.
            set 
            {                
                //mom数据源
                String momDataSource = CommonUtility.GenerateMomDataSource(value.UfDbName);
                this.SetContext("momdb", momDataSource);
                this.SetContext("u8login", value);
                this.SetContext("u8datadb", value.UfDbName);        //u8账套库（session）
                // Reads the login back through the getter, so this must stay after the u8login
                // entry is written; placed earlier, it would see the previous login or null.
                String u8MetaDbName = CommonUtility.GenerateMetaDataSource(this.U8Login.UfMetaName);
                this.SetContext("u8metadb", u8MetaDbName);    //u8元数据库
                //依赖名称空间“UFIDA.U8.MomServiceCommon”
                LoginInfo loginInfo = CommonUtility.GenerateLoginInfo(this.U8Login);
                this.SetContext("loginInfo", loginInfo);

            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public U8EnvContext() : base()
        {
            //默认使用自动事务
            if (!this.ContainsKey("isIndependenceTransaction"))
            {
                // Applied only when the key is not already present, so a value set by the base
                // constructor is kept. Otherwise contexts default to independent transactions.
                this.SetContext("isIndependenceTransaction", true);
            }
        }
        
        /// <summary>
        /// U8账户数据源，要得到U8数据库的Connection对象 只依赖account的datasource,但必须先要打开connection
        /// IApiSession和数据访问没有任何关系，数据访问就是使用当前连接(account或者meta)
        /// </summary>
         [ComVisible(true)]
        public string U8AccountDataSource
        {
            get
            {
                // Filled by the U8Login setter; null when the key is absent.
                return GetContext("u8datadb") as string;
            }
        }

         /// <summary>
         /// U8元数据数据源--> 要得到U8数据库的Connection对象
         /// </summary>
         [ComVisible(true)]
        public string U8MetaDataSource
         {
             get
             {
                 return GetContext("u8metadb") as string;
             }
         }

        /// <summary>
        /// 业务数据库连接对象，一般在后台获取
        /// </summary>
         [ComVisible(true)]
        public object BizDbConnection 
        {
            get
            {
                // Stored untyped; the caller decides what connection object it holds.
                return GetContext("dbconnectionObject");
            }
            set
            {
                 SetContext("dbconnectionObject", value);

            }
        }

        /// <summary>
        /// 业务事务对象，一般在后台操作
        /// use MsDtc.Transaction
        /// defined in S.Net
        /// </summary>
         [ComVisible(true)]
        public object BizTransaction
        {
            get
            {
                return GetContext("transactionObject");                   
               }
            set
            {
                SetContext("transactionObject", value);
              }
        }

       
        /// <summary>
        /// 是否自动事务（一定是指本地事务）
        /// 自动事务：API操作中，传入IApiSession对象
        /// 手工事务：API操作中，传入事务对象，回滚、提交操作由外部操作决定
        /// 一般在后台判断操作
        /// </summary>
         [ComVisible(true)]
        public bool IsIndependenceTransaction 
        {
            get
            {
                // A missing entry reads as false; a stored value that is not a bool makes the cast
                // throw.
                object isIndependenceTransaction = GetContext("isIndependenceTransaction");
                if (isIndependenceTransaction != null)
                {
                    return (bool)isIndependenceTransaction;

                }
                return false;
            }
            set
            {
                SetContext("isIndependenceTransaction", value);
            }
        }

         /// <summary>
         /// 设置上下文公共key
         /// </summary>
         /// <param name="ctxKey"></param>
         /// <param name="ctxObj"></param>
         [ComVisible(true)]
         public void SetApiContext(String ctxKey,object ctxObj)
         {
             // Keys are matched exactly as written. Every key that the typed properties and the
             // U8Login setter manage is reserved, so those keys change only through them.
             if (ctxKey == "BizAPIAdapter" ||
                 ctxKey == "momdb" ||
                 ctxKey == "u8datadb" ||
                 ctxKey == "u8metadb" ||
                 ctxKey == "momServer" ||
                 ctxKey == "isIndependenceTransaction" 
                 || ctxKey == "dbconnectionObject"
                 || ctxKey == "transactionObject" || ctxKey == "u8login"
                 || ctxKey == "loginInfo"
                ) {
                 throw new MomSysException(string.Format("不能设置上下文{0},此上下文是系统上下文.", ctxKey));
             }
             this.SetContext(ctxKey, ctxObj);
         }
    }
}
