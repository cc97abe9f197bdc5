/*
 * Builds and holds the typed API parameters for one MOM operation, keyed by each parameter's Name.
 * InitWithMomParameterSet turns every MOM parameter into an entity, extension entity or base
 * parameter object according to its uapMetaType. Callers then assign values,
 * SerializeToMomParameterSet pushes the unset ones into MOM form before an invocation, and Release
 * frees and empties the set.
 */
using System;
using System.Collections.Generic;
using UFIDA.U8.U8MOMAPIFramework;
using UFIDA.U8.U8MOMAPIFramework.MomParameter;

namespace UFIDA.U8.U8APIFramework.Parameter
{
    public class U8ApiParameterSet
    {
        /// <summary>
        /// Keyed by IU8ApiParameter.Name. The broker lowercases names before looking them up, so
        /// its lookups find only entries whose Name is stored in lower case.
        /// </summary>
        Dictionary<string, IU8ApiParameter> __u8Parameters = new Dictionary<string, IU8ApiParameter>();

        /// <summary>
        /// 操作名称
        /// </summary>
        private String __operationName = "";

        private MomServiceParameterSet _momParamSet;		
        /// <summary>
        /// 初始U8APIParameter集合
        /// </summary>
        public U8ApiParameterSet()
        {            
        }

        /// <summary>
        /// 用MOM参数集初始化U8ApiParameterSet
        /// </summary>
        /// <param name="momParaSet">
        /// MomServiceParameterSet</param>
        public void InitWithMomParameterSet(MomServiceParameterSet momParaSet)
        {
            this._momParamSet = momParaSet;
             // Clearing first lets the same set be reinitialised without leftover parameters from
             // an earlier operation.
             __u8Parameters.Clear();
            __operationName = momParaSet.OperationName;
            foreach (IMomParameter parameter in momParaSet.MomParamters.Values)
            {
                // Matching is case-insensitive: "Entity" and "ENTITY" both select BusinessObject.
                string paraType = parameter.Properties["uapMetaType"].ToString().ToLower();
                IU8ApiParameter u8Parameter = null;
                switch (paraType)
                {
                    case "entity":
                        {
                            u8Parameter = new BusinessObject();
                            break;
                        }
                    case "extensionentity":
                        {
                            u8Parameter = new ExtensionBusinessObject();
                            break;
                        }
                    case "basic":
                        {
                            u8Parameter = new BaseParameter();
                            break;
                        }
                    // Any unrecognised type falls back to BaseParameter, the same as "basic".
                    default:
                        {
                            u8Parameter = new BaseParameter();
                            break;
                        }
                }
                if (u8Parameter != null)
                {
                    u8Parameter.InitWithMomParameter(parameter);
                    // Dictionary.Add throws if two MOM parameters yield the same Name, leaving the
                    // set partly filled.
                    __u8Parameters.Add(u8Parameter.Name, u8Parameter);
                }
                
            }
        }

        public void SerializeToMomParameterSet()
        {
            foreach (IU8ApiParameter parameter in __u8Parameters.Values)
            {
                // A non-null Value is taken as already supplied by the caller and is left as it
                // is. Only parameters whose Value is still null are serialized into MOM form.
                if (parameter.Value != null)
                {
                    U8APILogger.WriteLog("用户传递不用序列化参数：" + parameter.Name + "，类型为：" + parameter.Value.GetType().ToString());
                    continue;
                }
                U8APILogger.WriteLog("用户传递需要序列化参数：" + parameter.Name);
                parameter.SerializeToMOMParameter();
            }
        }

        /// <summary>
        /// 设置基础参数的值
        /// </summary>
        /// <param name="paraName">参数名</param>
        /// <param name="value">参数值</param>
        public void SetNormalParamValue(string paraName, object value)
        {
            // Lowercases the name, unlike the string indexer. A missing key throws
            // KeyNotFoundException from the dictionary, while an existing parameter that is not a
            // BaseParameter throws MOMParameterNotExist.
            string keyword = paraName.ToLower();
            IU8ApiParameter parameter = __u8Parameters[keyword];
            if (parameter is BaseParameter)
            {
                parameter.Value = value;
                return;
            }
            throw new MOMParameterNotExist(paraName);
        }

        /// <summary>
        /// 通过参数名获得参数
        /// </summary>
        /// <param name="item">参数名</param>
        /// <returns>参数</returns>
        public IU8ApiParameter this[string item]
        {
            get
            {
                return __u8Parameters[item];
            }
        }

        /// <summary>
        /// 通过序号取得参数
        /// </summary>
        /// <param name="index">序号</param>
        /// <returns>参数</returns>
        public IU8ApiParameter this[int index]
        {
            get
            {
                // Searches by each parameter's Index property, not by dictionary position. With
                // parameters whose Index values are 0, 1 and 2, asking for 1 returns the one whose
                // Index is 1; an index that no parameter has throws.
                foreach (IU8ApiParameter parameter in __u8Parameters.Values)
                {
                    if (parameter.Index == index)
                    {
                        return parameter;
                    }
                }
                throw new MOMParameterNotExist(index);
            }
        }

        /// <summary>
        /// 参数数量
        /// </summary>
        public int Count
        {
            get
            {
                return __u8Parameters.Count;
            }
        }


        /// <summary>
        /// 释放资源
        /// </summary>
        public void Release() 
        {
            // Each parameter is released before the dictionary is emptied, so Count is 0
            // afterwards.
            foreach (IU8ApiParameter parameter in __u8Parameters.Values)
            {
                parameter.Release();
            }
            __u8Parameters.Clear();
        }

        public MomServiceParameterSet MomParameterSet
        {
            get { return _momParamSet; }
        }

        /// <summary>
        /// Exposes the live dictionary; U8ApiBroker replaces entries through it in SetBoParam and
        /// SetExtBoParam.
        /// </summary>
        public Dictionary<string, IU8ApiParameter> U8Parameters
        {
            get { return __u8Parameters; }
        }

    }
    		
}
