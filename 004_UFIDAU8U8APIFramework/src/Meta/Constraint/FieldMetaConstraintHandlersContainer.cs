/*
 * Holds the constraint handlers for entity fields, keyed by the rule names found in field
 * metadata. Both constructors pass MetaType.ENTITY_FIELD to the base container, and the second
 * also passes a configuration node. Each constructor then registers the same six default handlers
 * into the base class's _constraintHandlers.
 */
using System.Xml;

namespace UFIDA.U8.U8APIFramework.Meta.Constraint
{
    internal class FieldMetaConstraintHandlersContainer : BaseMetaConstraintHandlersContainer
    {
        public FieldMetaConstraintHandlersContainer()
            : base(MetaType.ENTITY_FIELD)
        {
            this._AddDefaultConstraintHandlers();
        }

        public FieldMetaConstraintHandlersContainer(XmlNode consHandlerCfgNode)
            : base(MetaType.ENTITY_FIELD, consHandlerCfgNode)
        {
            this._AddDefaultConstraintHandlers();
        }

        private void _AddDefaultConstraintHandlers()
        {
            // The keys match the rule names the handlers read; for example, MaxValueConstraint
            // looks up rules["maxvalue"].
            this._constraintHandlers.Add("voucheritemtype", new VoucherTypeConstraint());
            this._constraintHandlers.Add("bzeroallowable", new ZeroAlloableConstraint());
            this._constraintHandlers.Add("maxvalue", new MaxValueConstraint());
            this._constraintHandlers.Add("minvalue", new MinValueConstraint());
            this._constraintHandlers.Add("maxlength", new MaxLengthConstraint());
            this._constraintHandlers.Add("numpoint", new NumPointConstraint());
        }
    }
}
