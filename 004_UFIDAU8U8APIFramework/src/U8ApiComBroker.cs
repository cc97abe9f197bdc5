/*
 * Exposes a U8ApiBroker to COM clients and forwards each call to the one instance held in
 * _u8ApiBroker. Connect or ConnectEx creates that broker, first releasing any existing one, and
 * Disconnect releases it. Calls are made in order: connect, assign parameters, InvokeApi, read
 * GetResult or GetReturnValue, then disconnect. Every forwarding member except Ini checks for a
 * broker first. Without one, it does nothing or returns a fixed fallback: false, null, an empty
 * string, InvokationType.MSMQ or ExceptionType.MET_Unknown.
 */
using System;
using System.Runtime.InteropServices;
using UFIDA.U8.U8APIFramework.Parameter;
using UFIDA.U8.MomServiceCommon;
using UFIDA.U8.U8MOMAPIFramework;

namespace UFIDA.U8.U8APIFramework
{
    /// <summary> U8API通用调用代理类COM包装类（转发） </summary>
    [Guid("DC33B4BD-2408-4f67-8759-E17FF333E689")]
    [ProgId("UFIDA.U8.U8APIFramework.U8ApiComBroker")]
    [ClassInterface(ClassInterfaceType.None)]
    public class U8ApiComBroker : _U8ApiComBroker
    {
        /// <summary>
        /// Null until Connect or ConnectEx, and null again after Disconnect.
        /// </summary>
        private U8ApiBroker _u8ApiBroker;

        /// <summary> 初始化对象 </summary> 
        public U8ApiComBroker()
        {
        }

        /// <summary>
        /// A property that returns the result of Object.ToString. Because its name matches, it
        /// hides the inherited method for callers that use this type.
        /// </summary>
        public string ToString
        {
            get
            {
                return base.ToString();
            }
        }

        /// <summary>
        /// Equals and GetHashCode keep the default reference semantics of object.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Hides the non-virtual Object.GetType and returns the same runtime type.
        /// </summary>
        public System.Type GetType()
        {
            return base.GetType();
        }

        /// <summary>
        /// 连接Server端U8API框架，使用apiBroker访问相应U8API
        /// </summary>
        /// <param name="apiAddressUrl">MOM访问地址</param>
        /// <param name="envContext">U8API环境上下文</param>
        public void Connect(string apiAddressUrl, U8EnvContext envContext)
        {
            // Connecting again releases the previous broker before the new one is built, so only
            // one is ever held.
            if (_u8ApiBroker != null)
                Disconnect();

            _u8ApiBroker = new U8ApiBroker(apiAddressUrl, envContext);
        }

        /// <summary>
        /// 连接Server端U8API框架，使用apiBroker访问相应U8API
        /// </summary>
        /// <param name="apiAddressUrl">MOM访问地址</param>
        /// <param name="callContext"></param>
        public void ConnectEx(string apiAddressUrl, MomCallContext callContext)
        {
            if (_u8ApiBroker != null)
                Disconnect();

            // Same as Connect, but builds the broker from a MomCallContext rather than a
            // U8EnvContext.
            _u8ApiBroker = new U8ApiBroker(apiAddressUrl, callContext);
        }

        /// <summary>
        /// 结束连接Server端U8API框架
        /// </summary>
        public void Disconnect()
        {
            // Does nothing when not connected. Otherwise the broker is released and the field is
            // cleared, so the forwarding members fall back to their defaults.
            if (_u8ApiBroker != null)
            {
                _u8ApiBroker.Release();
                _u8ApiBroker = null;
            }
        }

        /// <summary> 给指定的参数名赋值一个普通数据类型变量值。 </summary>
        /// <param name="parameterName">参数名称</param>
        /// <param name="value">参数对应的值</param>
        public void AssignNormalValue(string parameterName, object value)
        {
            // Assignments made before Connect are dropped without an error.
            if (_u8ApiBroker != null)
                _u8ApiBroker.AssignNormalValue(parameterName, value);
        }

        /// <summary> 给指定的参数名赋值一个业务对象行集合变量值. </summary>
        /// <param name="parameterName">参数名称</param>                
        /// <param name="rowIndex">业务对象行索引</param>
        /// <param name="fieldName">参数字段名</param>
        /// <param name="fieldValue">参数对应的值</param>
        public void AssignBOValue(string parameterName, int rowIndex, string fieldName, object fieldValue)
        {
            if (_u8ApiBroker != null)
                _u8ApiBroker.AssignBOValue(parameterName, rowIndex, fieldName, fieldValue);
        }

        /// <summary> 给指定的参数名赋值一个业务对象行集合变量值. </summary>
        /// <param name="parameterName">参数名称</param>                
        /// <param name="itemIndex">业务对象行索引</param>
        /// <param name="fieldName">参数字段名</param>
        /// <param name="fieldValue">参数对应的值</param>
        public void AssignExtBOValue(string parameterName, int itemIndex, string fieldName, object fieldValue)
        {
            if (_u8ApiBroker != null)
                _u8ApiBroker.AssignExtBOValue(parameterName, itemIndex, fieldName, fieldValue);
        }

        /// <summary> 给指定的参数名以业务对象（BO）的方式赋值。 </summary>
        /// <param name="parameterName">参数名称</param>
        public BusinessObject GetBoParam(string parameterName)
        {
            // Null here may mean either no connection or no such parameter from the broker.
            if (_u8ApiBroker != null)
                return _u8ApiBroker.GetBoParam(parameterName);
            return null;
        }

        /// <summary> 获取指定参数名的值，以扩展BOEntity的形式获取 </summary>
        /// <param name="parameterName">参数名称</param>
        public ExtensionBusinessEntity GetExtBoEntity(string parameterName)
        {
            if ( _u8ApiBroker != null)
                return _u8ApiBroker.GetExtBoEntity(parameterName);
            return null;
        }

        /// <summary> 给指定的参数名以业务对象（BO）的方式赋值；仅有输入输出参数支持。 </summary>
        /// <param name="paramName">参数名称</param>
        /// <param name="boParam">业务对象</param>
        public void SetBoParam(string paramName, BusinessObject boParam)
        {
            if (_u8ApiBroker != null)
            {
                _u8ApiBroker.SetBoParam(paramName, boParam);
            }
        }

        /// <summary> 给指定的参数名以业务对象（BO）的方式赋值；仅有输入输出参数支持。 </summary>
        /// <param name="paramName">参数名称</param>
        /// <param name="extBOParam">扩展业务对象</param>
        public void SetExtBoParam(string paramName, ExtensionBusinessObject extBOParam)
        {
            if (_u8ApiBroker != null)
            {
                _u8ApiBroker.SetExtBoParam(paramName, extBOParam);
            }
        }

        /// <summary>扩展BO业务以Entity 实体来提升处理性能</summary>
        /// <param name="paramName">参数名称</param>
        /// <param name="extBOEntity">扩展业务实体</param>
        public void SetExtBoEntity(string paramName, ExtensionBusinessEntity extBOEntity)
        {
            if (_u8ApiBroker != null)
            {
                // Passes the entity to the broker's SetExtBoParam, the same broker method
                // SetExtBoParam above calls.
                _u8ApiBroker.SetExtBoParam(paramName, extBOEntity);
            }
        }
        /// <summary>
        /// 获取或设置快速执行
        /// </summary>
        public InvokationType InvokationType
        {
            get
            {
                if (_u8ApiBroker != null)
                    return _u8ApiBroker.InvokationType;
                // Reports MSMQ when not connected. A value set before Connect is lost, and a new
                // connection starts with the broker's own setting.
                return InvokationType.MSMQ;
            }
            set
            {
                if (_u8ApiBroker != null)
                    _u8ApiBroker.InvokationType = value;
            }
        }
        /// <summary>
        /// 调用指定的U8API
        /// </summary>
        /// <returns>执行成功:True,失败:False。</returns>
        public bool InvokeApi()
        {
            if (_u8ApiBroker != null)
            {
                return _u8ApiBroker.Invoke();
            }
            // Returns false both when not connected and when the call fails. When not connected,
            // ErrorType is MET_Unknown and GetLastError returns an empty string.
            return false;
        }

        /// <summary> 返回前在U8中API调用通过此方法获取所有输出或返回值变量的值和类型，返回值类型为object可转换为实际的类型。 </summary>
        /// <param name="paramName">参数名称</param>
        /// <returns>返回前在U8中API调用通过此方法获取所有输出或返回值变量的值和类型，返回值类型为object可转换为实际的类型。 </returns>
        public object GetResult(string paramName)
        {
            if (_u8ApiBroker != null)
            {
                return _u8ApiBroker.GetResult(paramName);
            }
            return null;
        }

        /// <summary> 获取U8API的返回值  </summary>
        /// <returns>API的返回值，类型为object，获取后需要转换为实际类型</returns>
        public object GetReturnValue()
        {
            if (_u8ApiBroker != null)
            {
                return _u8ApiBroker.GetReturnValue();
            }
            return null;
        }


        /// <summary> 获取U8API框架执行过程中，最后一个错误的类型  </summary>
        public ExceptionType ErrorType
        {
            get
            {
                if (_u8ApiBroker != null)
                {
                    return _u8ApiBroker.ErrorType;
                }
                return ExceptionType.MET_Unknown;
            }
        }

        /// <summary>获取U8API框架执行过程中，最后一个错误的类信息  </summary>
        /// <returns>错误类信息字符串</returns>
        public string GetLastError()
        {
            if (_u8ApiBroker != null)
            {
                return _u8ApiBroker.GetExceptionString();
            }
            return "";
        }

        /// <summary>修改界面列表形式的界面中的单据或表头或子表的表模式数据</summary>
        /// <param name="fromAccount">登录帐套</param>
        /// <param name="appKey">前台应用key，该key用来标识前台获取的design和数据的唯一性，本方法中会用到该值进行存储</param>
        /// <param name="toAccount">目的帐套，为"default"固定值时，将覆盖掉业务注册时的表模式模版数据源；不能为null</param> 
        public void Ini(string fromAccount, string appKey, string toAccount)
        {
            // Must be called after Connect or ConnectEx, because the broker is used here without a
            // null check.
            _u8ApiBroker.Ini(fromAccount, appKey, toAccount);
        }
    }// C# Class U8ApiComBroker 
}
