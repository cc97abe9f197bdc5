/*
 * Extends the MOM service broker with typed U8 API parameters. Each constructor first hands the
 * metadata and account data sources from the given context to the metadata accessor, then builds a
 * U8ApiParameterSet from the base broker's MOM parameter set. Callers fill parameters by name
 * through the Assign and Set methods; these lowercase the name and throw MOMParameterNotExist for
 * an unknown one. Invoke runs an external check, serializes unset parameters into the MOM set and
 * calls the base invocation, and results are read back by name through GetResult. Release frees
 * the parameter set before the base resources.
 */
using UFIDA.U8.U8APIFramework.DBAccess;
using UFIDA.U8.U8APIFramework.Parameter;
using UFIDA.U8.U8MOMAPIFramework;
using UFIDA.U8.MomServiceCommon;
using System;
using SelsaRo.AIF.MOM.Common;
using System.Reflection;

namespace UFIDA.U8.U8APIFramework
{
    public class U8ApiBroker : MomServiceBroker
    {
        /// <summary>
        /// Created in each constructor; every name lookup below goes through it.
        /// </summary>
        private U8ApiParameterSet __u8ApiParamSet = null;//mom参数集

        /// <summary>
        /// These three values are set by Ini and read only in Invoke, for the external check.
        /// </summary>
        private String _fromAccount;
        private String _appKey;
        private String _toAccount;
        #region 构造函数

        /// <summary>
        /// 构造函数
        /// 使用对象类硬编码创建MOMServiceAddress
        /// 使用默认调用上下文，使用U8EnvContext通过字典方式传入调用上下文。
        /// 相关属性被放在基类Dictionary类型的属性中"mooAdapterEnvContext"
        /// C#中构造函数支持重载
        /// </summary>
        /// <param name="apiAddress">mom服务地址，一般通过硬编码</param>
        /// <param name="envContext">对象类型的mom上下文</param>
        public U8ApiBroker(U8ApiAddress apiAddress, U8EnvContext envContext)
            : base(apiAddress, envContext)
        {
            // The data sources are set first; the parameters are then built from the base broker's
            // MOM parameter set.
            this._InitU8ApiEnvironment(envContext);
            InitApiParameterSet();
        }

       
        /// <summary>
        /// Same steps as the address-object overload, with the address given as a string to the
        /// base constructor.
        /// </summary>
        public U8ApiBroker(string apiAddress, U8EnvContext envContext) : base(apiAddress, envContext) 
        {
            this._InitU8ApiEnvironment(envContext);
            InitApiParameterSet();
        }

        
        /// <summary>
        /// 构造函数
        /// 使用对象类硬编码创建MOMServiceAddress
        /// 使用MomCallContext传入调用上下文。
        /// 相关属性被放在基类Dictionary类型的属性中"mooAdapterEnvContext"
        /// </summary>
        /// <param name="apiAddress">mom服务地址，一般通过硬编码</param>
        /// <param name="callContext">mom调用上下文，一般为动态创建</param>
        public U8ApiBroker(U8ApiAddress apiAddress, MomCallContext callContext)
            : base(apiAddress, callContext.EnvContext)
        {
            // Takes the data source names from the call context itself, while the base constructor
            // receives its EnvContext.
            this._InitUAPMetaStore(callContext);
            InitApiParameterSet();
        }

        public U8ApiBroker(string apiAddress, MomCallContext callContext) : base(apiAddress, callContext.EnvContext) 
        {
            this._InitUAPMetaStore(callContext);
            InitApiParameterSet();
        }

        #endregion

        /// <summary>
        /// 初始化MetaStore
        /// 实质是初始化MetaDataProvider
        /// </summary>
       
        private void _InitU8ApiEnvironment(U8EnvContext envContext)
        {
            // Only delegates to _InitUAPMetaStore for the environment context.
            this._InitUAPMetaStore(envContext);
        }

        /// <summary>
        /// 初始化MetaStore
        /// 实质是初始化MetaDataProvider
        /// </summary>
       
        private void _InitUAPMetaStore(U8EnvContext envContext)
        {
            // Called on the UAPMetaDbAccessor type rather than on an instance held by this broker.
            UAPMetaDbAccessor.SetDbConnection(envContext.U8MetaDataSource, envContext.U8AccountDataSource);
        }

        /// <summary>
        /// 初始化MetaStore
        /// 实质是初始化MetaDataProvider
        /// </summary>
        private void _InitUAPMetaStore(MomCallContext callContext)
        {
            UAPMetaDbAccessor.SetDbConnection(callContext.U8MetaDataSource, callContext.U8AccountDataSource);
        }

        /// <summary>
        /// 初始化api参数集合;
        /// 使用MomParameterSet,初始化U8ApiParameterSet 
        /// </summary>
        public void  InitApiParameterSet()
        {
            // This is public, so a caller can rebuild the parameter set. Doing so discards every
            // value assigned so far, because a new U8ApiParameterSet replaces the old one.
            this.InitWithMomParameterSet();
        }

        /// <summary>
        /// 使用MomParameterSet,初始化U8ApiParameterSet
        /// </summary>
        private void InitWithMomParameterSet()
        {
            __u8ApiParamSet = new U8ApiParameterSet();
             // _momServiceParamSet comes from the base broker and must be non-null here, because
             // InitWithMomParameterSet reads its operation name and parameters.
             __u8ApiParamSet.InitWithMomParameterSet(this._momServiceParamSet);
        }

  
        public Parameter.U8ApiParameterSet ParameterSet
        {
            get { return __u8ApiParamSet; }
        }

        /// <summary>
        /// 赋值基础参数
        /// </summary>
        /// <param name="parameterName"> 基础参数名称 </param>
        /// <param name="value"> 基础参数值 </param>
        public void AssignNormalValue(string parameterName, object value)
        {          
            // Names are lowercased before the lookup, so "cCode" and "CCODE" find the same
            // parameter.
            string paraName = parameterName.ToLower();
            if (!__u8ApiParamSet.U8Parameters.ContainsKey(paraName))
            {
                // Checking ContainsKey first turns an unknown name into MOMParameterNotExist,
                // carrying the caller's original spelling, instead of the dictionary's
                // KeyNotFoundException.
                throw new MOMParameterNotExist(parameterName);
            }
            IU8ApiParameter parameter = this.__u8ApiParamSet[paraName];
            // The parameter's declared Type, trimmed and lowercased, chooses how value is stored.
            string paraType = parameter.Type.Trim().ToLower();

            switch (paraType)
            {
                case "entity":
                    {
                        // An entity parameter accepts only an MSXML2 DOMDocument; anything else,
                        // including an entity object, throws U8APIParameterNotNormal.
                        if (value is MSXML2.DOMDocument)
                        {
                            parameter.Value = value;
                            break;
                        }
                        else{
                            throw new U8APIParameterNotNormal(parameterName, value);
                        }
                    }
                // An extension entity can be filled from XML text, a .NET XmlDocument, an MSXML2
                // DOMDocument, or an entity object, which end up in the existing parameter object,
                // or from an extension object, which is set as the parameter as SetExtBoParam does.
                case "extensionentity":
                    {
                        if (value is String)
                        {
                            Parameter.ExtensionBusinessObject extBo = parameter as Parameter.ExtensionBusinessObject;
                            extBo.Deserialize(value as string);
                        }
                        else if (value is System.Xml.XmlDocument)
                        {
                            Parameter.ExtensionBusinessObject extBo = parameter as Parameter.ExtensionBusinessObject;
                            extBo.Deserialize((value as System.Xml.XmlDocument).OuterXml);
                        }
                        else if (value is MSXML2.DOMDocument)
                        {
                            Parameter.ExtensionBusinessObject extBo = parameter as Parameter.ExtensionBusinessObject;
                            extBo.Deserialize((value as MSXML2.DOMDocument).xml);
                        }
                        else if (value is Parameter.ExtensionBusinessEntity)
                        {
                            Parameter.ExtensionBusinessObject extBo = parameter as Parameter.ExtensionBusinessObject;
                            extBo.ExtBoEntity = value as Parameter.ExtensionBusinessEntity;
                        }
                        else if (value is Parameter.ExtensionBusinessObject)
                        {
                            this.SetExtBoParam(parameterName, value as Parameter.ExtensionBusinessObject);
                        }
                        else
                        {
                            throw new U8APIParameterNotNormal(parameterName, value);
                        }
                        break;
                    }
                default:
                    {
                        // Any other parameter type stores value unchanged, with no type check.
                        parameter.Value = value;
                        break;
                    }
            }
        }

        /// <summary>
        /// 赋值单据BO的值
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <param name="rowIndex">行索引</param>
        /// <param name="fieldName">字段名称</param>
        /// <param name="fieldValue">字段值</param>
        public void AssignBOValue(string parameterName, int rowIndex, string fieldName, object fieldValue)
        {   
            string paraName = parameterName.ToLower();
            if (!__u8ApiParamSet.U8Parameters.ContainsKey(paraName))
            {
                throw new MOMParameterNotExist(parameterName);
            }
            IU8ApiParameter parameter = this.__u8ApiParamSet[paraName];
            if (parameter is BusinessObject)
            {
                BusinessObject parameterBO = parameter as BusinessObject;
                // The business object's row indexer and then its field indexer select the cell,
                // for example row 0, field "cCode".
                parameterBO[rowIndex][fieldName] = fieldValue;
            }
            else
            {
                // Calling this on a base or extension parameter throws U8APIParameterNotBO.
                throw new U8APIParameterNotBO(parameterName);
            }
        }

        /// <summary>
        /// 为扩展BO参数的扩展表体赋值
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <param name="itemIndex">行索引</param>
        /// <param name="fieldName">字段名称</param>
        /// <param name="fieldValue">字段值</param>
        public void AssignExtBOValue(string parameterName, int itemIndex, string fieldName, object fieldValue)
        {   
            string paraName = parameterName.ToLower();
            if (!__u8ApiParamSet.U8Parameters.ContainsKey(paraName))
            {
                throw new MOMParameterNotExist(parameterName);
            }
            IU8ApiParameter parameter = this.__u8ApiParamSet[paraName];
            if (parameter is ExtensionBusinessObject)
            {
                ExtensionBusinessObject parameterBO = parameter as ExtensionBusinessObject;
                // Same cell assignment as AssignBOValue, but on the rows of the extension entity.
                parameterBO[itemIndex][fieldName] = fieldValue;
            }
            else
            {
                throw new U8APIParameterNotExtBO(parameterName);
            }
        }

        /// <summary>
        /// 取得单据参数
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <returns></returns>
        public BusinessObject GetBoParam(string parameterName)
        {   
            string paraName = parameterName.ToLower();
            if (!__u8ApiParamSet.U8Parameters.ContainsKey(paraName))
            {
                throw new MOMParameterNotExist(parameterName);
            }
            IU8ApiParameter parameter = this.__u8ApiParamSet[paraName];
            if (parameter is BusinessObject)
            {
                return parameter as BusinessObject;
            }
            // An existing parameter of another kind yields null rather than an exception, unlike a
            // missing name.
            return null;
        }

        /// <summary>
        /// 取得扩展单据参数
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <returns></returns>
        public ExtensionBusinessObject GetExtBoParam(string parameterName)
        {       
            string paraName = parameterName.ToLower();
            if (!__u8ApiParamSet.U8Parameters.ContainsKey(paraName))
            {
                throw new MOMParameterNotExist(parameterName);
            }
            IU8ApiParameter parameter = this.__u8ApiParamSet[paraName];
            if (parameter is ExtensionBusinessObject)
            {
                return parameter as ExtensionBusinessObject;
            }
            return null;
        }

        /// <summary>
        /// 取得扩展单据参数的实体
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <returns></returns>
        public ExtensionBusinessEntity GetExtBoEntity(string parameterName)
        {        
            string paraName = parameterName.ToLower();
            if (!__u8ApiParamSet.U8Parameters.ContainsKey(paraName))
            {
                throw new MOMParameterNotExist(parameterName);
            }
            IU8ApiParameter parameter = this.__u8ApiParamSet[paraName];
            if (parameter is ExtensionBusinessObject)
            {
                // Returns the wrapped entity, not the extension object itself.
                return (parameter as ExtensionBusinessObject).ExtBoEntity;
            }
            return null;
        }

        /// <summary>
        /// 设置单据参数
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <param name="boParam">单据参数值</param>
        public void SetBoParam(string parameterName, BusinessObject boParam)
        {
            string paraName = parameterName.ToLower();
            if (!__u8ApiParamSet.U8Parameters.ContainsKey(paraName))
            {
                throw new MOMParameterNotExist(parameterName);
            }
            BusinessObject sourceParam = this.__u8ApiParamSet.U8Parameters[paraName] as BusinessObject;
            // The dictionary entry is replaced with what boParam.Clone returns when given the
            // current parameter's MomParameter, so the new object stays tied to the same MOM
            // parameter. boParam itself is not stored.
            this.__u8ApiParamSet.U8Parameters[paraName] = boParam.Clone(sourceParam.MomParameter);
        }

        /// <summary>
        /// 设置扩展单据参数
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <param name="extBoParam">单参数值</param>
        public void SetExtBoParam(string parameterName, ExtensionBusinessObject extBoParam)
        {
            string paraName = parameterName.ToLower();
            if (!__u8ApiParamSet.U8Parameters.ContainsKey(paraName))
            {
                throw new MOMParameterNotExist(parameterName);
            }
            ExtensionBusinessObject sourceParam = this.__u8ApiParamSet.U8Parameters[paraName] as ExtensionBusinessObject;
            // Same replacement as SetBoParam, for extension objects.
            this.__u8ApiParamSet.U8Parameters[paraName] = extBoParam.Clone(sourceParam.MomParameter);
        }

        /// <summary>
        /// 设置扩展单据参数的实体值
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <param name="extBoEntity">实体值</param>
        public void SetExtBoParam(string parameterName, ExtensionBusinessEntity extBoEntity)
        {
            // Wraps the entity in a new ExtensionBusinessObject and goes through the same
            // replacement.
            this.SetExtBoParam(parameterName, new ExtensionBusinessObject(extBoEntity));
        }

        /// <summary>
        /// 调用方式:本机、本地虚拟化、远程{跨网络}
        /// 使用方法可参考类MOMServiceCommon.InvokationType
        /// </summary>
        
        public InvokationType InvokationType
        {
            // Reads and writes the setting on the call context's EnvContext, so it is shared with
            // anything else holding that context.
            get { return this.MomCallContext.EnvContext.InvokationType; }
            set { this.MomCallContext.EnvContext.InvokationType = value; }
        }

        /// <summary>
        /// Stores the three values that Invoke hands to the external check's Init method; nothing
        /// else in this class reads them.
        /// </summary>
        public void Ini(String fromAccount, String appKey, String toAccount) 
        {
            _fromAccount = fromAccount;
            _appKey = appKey;
            _toAccount = toAccount;
        }

        public override bool Invoke() 
        {
            // CheckOldApiContext either returns true or throws when a required context key is
            // absent.
            if (CheckOldApiContext())
            {
                //调用OpenApi
                string fileName = RegistryHelper.MOMInstallDir.Substring(0, RegistryHelper.MOMInstallDir.Length - 5) + @"openapi-client\portal\Welbetia.Open.Encrypt.Common.dll";
                // The library path is formed by dropping the last five characters of the MOM
                // install directory and appending a fixed relative path. LoadFrom throws if no
                // file is found there.
                Assembly assemblyIo = Assembly.LoadFrom(fileName);
                // The checker type is looked up by name and then created through its parameterless
                // constructor by reflection.
                Type Type2 = assemblyIo.GetType("Welbetia.Open.Encrypt.Common.Api");
                //用反射创建类的实例
                object obj = Activator.CreateInstance(Type2);
                if (String.IsNullOrEmpty(_fromAccount) && String.IsNullOrEmpty(_appKey) && String.IsNullOrEmpty(_toAccount))
                {
                    //调用该类中的方法Init
                    MethodInfo initMethodInfo = Type2.GetMethod("Init");
                    initMethodInfo.Invoke(obj, new Object[] { _fromAccount, _appKey, _toAccount});
                } 
                
                //调用该类中的方法Check
                MethodInfo checkMethodInfo = Type2.GetMethod("Check");
                // Check receives the login object and the service address string. Its result is
                // converted to a string, and any non-empty text means the check failed.
                String responseCode = Convert.ToString(checkMethodInfo.Invoke(obj, new Object[] { MomCallContext.U8Login, this._momServiceAddress.ToString() }));
                if (!String.IsNullOrEmpty(responseCode)) 
                {
                    // This failure stops the call before any parameter is serialized or the base
                    // invocation runs.
                    throw new MomSysException(String.Format("OpenAPI检查错误：{0}", responseCode));
                }

                // Parameters still holding a null Value are serialized into the MOM parameter set
                // right before base.Invoke, so assignments made after construction reach the call.
                __u8ApiParamSet.SerializeToMomParameterSet();
                return base.Invoke();
            }
            return false;
        }
        public override string SerializeCallContext(string serviceDesc)
        {
            ContextSerializer serializer = new ContextSerializer();
            // Serializes this broker's own call context together with the service description.
            return serializer.SerializeCallContext(serviceDesc, _momCallContext);
        }

        public override void DeserializeCallContext(string callCtxXml)
        {
            ContextSerializer serializer = new ContextSerializer();
            // The returned XML is read into the existing call context object rather than into a
            // new one.
            serializer.DeserializeCallContextForReturn(callCtxXml, this._momCallContext);
        }

        private bool CheckOldApiContext()
        {
            // Every key listed in the service description's OldApiContext must exist in the
            // environment context. For keys {A, B} with only A set, the call throws naming B.
            if (MOMServiceDescription != null && MOMServiceDescription.OldApiContext != null && MOMServiceDescription.OldApiContext.Count > 0)
            {
                foreach (string key in MOMServiceDescription.OldApiContext.Keys)
                {
                    if (!MomCallContext.EnvContext.ContainsKey(key))
                    {
                        throw new MomSysException(string.Format("必须设置API上下文{0}", key));
                    }
                }
            }
            return true;
        }

        
        /// <summary>
        /// 获得输出参数的值，参数名称定义在mom中，不区分大小写
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <returns>参数值，C#object类型</returns>
        public override  object GetResult(string parameterName)
        {
            string paraName = parameterName.ToLower();
            if (!__u8ApiParamSet.U8Parameters.ContainsKey(paraName))
            {
                throw new MOMParameterNotExist(parameterName);
            }
            // Returns the parameter's Value; for example, GetResult("RetVal") reads the parameter
            // stored as "retval".
            return __u8ApiParamSet[paraName].Value;
        }

        /// <summary>
        /// 获得mom方法的返回值
        /// </summary>
        /// <returns>参数值，C#object类型</returns>
        public override  object GetReturnValue()
        {
            // The return value is the output parameter named "retval"; a service without one
            // throws MOMParameterNotExist.
            return  this.GetResult("retval");
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public override void Release()
        {
            // The parameter set is released before the base broker's resources.
            if (__u8ApiParamSet != null)
            {
                __u8ApiParamSet.Release();
            }            
            base.Release();
        }

         /// <summary>
        /// API全局资源释放
        /// 一般在U8ClearApiGlobalResource函数调用
        /// </summary>
        public static void ReleaseGlobalResource()
        {
            MomServiceBroker.ReleaseGlobalResource();
            // Frees the base broker's global resources first, then the metadata store.
            UFIDA.U8.U8APIFramework.Meta.U8MetaStore.Release();
        }
    }
}
