// Stands in for the ERP host's MOM API framework (UFIDA.U8.U8MOMAPIFramework): the service broker
// that 004's U8ApiBroker extends, and the MOM exceptions. Sending a call to the ERP server is the
// host's part: there is no ERP server here, so Invoke reports that the call was not sent.
using System;
using SelsaRo.AIF.MOM.Common.MessageObjectModel.ParameterModel;
using UFIDA.U8.MomServiceCommon;
using UFIDA.U8.U8MOMAPIFramework.MomParameter;

namespace UFIDA.U8.U8MOMAPIFramework
{
    public enum ExceptionType
    {
        MET_Unknown,
        MET_System,
        MET_Business
    }

    public class MomSysException : Exception
    {
        public MomSysException(string message)
            : base(message)
        {
        }
    }

    public class MomBizException : Exception
    {
        public MomBizException(string exceptionType, string message, string className, string methodName)
            : base(message)
        {
            Source = className + "." + methodName;
        }
    }

    public class MOMParameterNotExist : MomSysException
    {
        public MOMParameterNotExist(string paramName)
            : base("参数:" + paramName + "不存在.")
        {
        }

        public MOMParameterNotExist(int index)
            : base("序号为" + index + "的参数不存在.")
        {
        }
    }

    /// <summary>Calls one service address: its parameters come from the address's service description.</summary>
    public abstract class MomServiceBroker
    {
        protected MOMServiceAddress _momServiceAddress;
        protected MomCallContext _momCallContext;
        protected MomServiceParameterSet _momServiceParamSet;
        private readonly MomServiceDescription _description;
        private Exception _exception;

        protected MomServiceBroker(MOMServiceAddress apiAddress, MOMEnvContext envContext)
        {
            _momServiceAddress = apiAddress;
            _momCallContext = new MomCallContext(envContext);
            _description = MomServiceDescription.Load(apiAddress.ToString());
            _momServiceParamSet = new MomServiceParameterSet(_description);
        }

        protected MomServiceBroker(string apiAddress, MOMEnvContext envContext)
            : this(new MOMServiceAddress(apiAddress), envContext)
        {
        }

        public MomCallContext MomCallContext
        {
            get { return _momCallContext; }
        }

        public MomServiceDescription MOMServiceDescription
        {
            get { return _description; }
        }

        public ExceptionType ErrorType
        {
            get
            {
                if (_exception is MomBizException)
                {
                    return ExceptionType.MET_Business;
                }
                return _exception is MomSysException ? ExceptionType.MET_System : ExceptionType.MET_Unknown;
            }
        }

        /// <summary>There is no ERP server to send the call to: the call is not sent and false is returned.</summary>
        public virtual bool Invoke()
        {
            _exception = new MomSysException("没有可调用的ERP服务器,服务" + _momServiceAddress + "的调用未发送.");
            return false;
        }

        public abstract string SerializeCallContext(string serviceDesc);

        public abstract void DeserializeCallContext(string callCtxXml);

        public abstract object GetResult(string parameterName);

        public abstract object GetReturnValue();

        public Exception GetException()
        {
            return _exception;
        }

        public string GetExceptionString()
        {
            return _exception == null ? string.Empty : _exception.ToString();
        }

        public virtual void Release()
        {
            _momCallContext.ByRefParameters.Clear();
            _exception = null;
        }

        public static void ReleaseGlobalResource()
        {
            MomServiceDescription.Clear();
        }
    }
}
