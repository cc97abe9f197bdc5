/*
 * Pins the constraint-handler container to the BASIC metadata kind. It starts empty, or is filled
 * through the base class from a given XML configuration node.
 */
using System.Xml;
using System.Xml.Serialization;

namespace UFIDA.U8.U8APIFramework.Meta.Constraint
{
    /// <summary>
    /// 基础约束元数据约束可用的约束类型工厂
    /// </summary>
    internal class BasicMetaConstraintHandlersContainer : BaseMetaConstraintHandlersContainer
    {
        public BasicMetaConstraintHandlersContainer()
            : base(MetaType.BASIC)
        {
        }

        public BasicMetaConstraintHandlersContainer(XmlNode consHandlerCfgNode)
            : base(MetaType.BASIC,consHandlerCfgNode)
        {
        }
    }
}
