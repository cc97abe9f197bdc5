/*
 * Three MomSysException types for bad API parameters, each building its message from the parameter
 * name: one for an invalid value, which also reports the value's type when the value is passed;
 * one for a value that is not a BO; and one for a value that is not an extension BO.
 */
using UFIDA.U8.U8MOMAPIFramework;

namespace UFIDA.U8.U8APIFramework
{
    /// <summary>参数不正确</summary>
    public class U8APIParameterNotNormal : MomSysException
    {
        public U8APIParameterNotNormal(string paramName)
            :base(string.Format("参数:{0}不正确.", paramName))
        {
        }

        /// <summary>
        /// The value must be non-null, because its GetType is called while the message is built.
        /// </summary>
        public U8APIParameterNotNormal(string paramName, object value)
            : base(string.Format("参数:{0}的值类型:{1}不正确.", paramName, value.GetType()))
        {
        }
    }

    /// <summary>参数不是BO</summary>
    public class U8APIParameterNotBO : MomSysException
    {
        public U8APIParameterNotBO(string paramName)
            : base(string.Format("参数:{0}不是BO对象.", paramName))
        {
        }
    }

    /// <summary>参数不是扩展BO</summary>
    public class U8APIParameterNotExtBO : MomSysException
    {
        public U8APIParameterNotExtBO(string paramName)
            : base(string.Format("参数:{0}不是扩展BO.", paramName))
        {
        }
    }
}
