/*
 * Pins the constraint-handler container to the ENTITY metadata kind. It starts empty, or is filled
 * through the base class from a given XML configuration node.
 */
using System.Xml;
using System.Xml.Serialization;

namespace UFIDA.U8.U8APIFramework.Meta.Constraint
{
    /// <summary>
    /// 实体元数据约束可用的约束类型工厂
    /// </summary>
    internal class EntityMetaConstraintHandlersContainer : BaseMetaConstraintHandlersContainer
    {
        public EntityMetaConstraintHandlersContainer()
            : base(MetaType.ENTITY)
        {
        }

        public EntityMetaConstraintHandlersContainer(XmlNode consHandlerCfgNode)
            : base(MetaType.ENTITY,consHandlerCfgNode)
        {
        }
    }
}
