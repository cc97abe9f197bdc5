/*
 * Implements IUAPMeta so that every member throws System.Exception when it is read or called. An
 * instance can be created, but reading Name, ParentMeta, Constraints or UapMetaId, or calling
 * InitConstraints or Verify, raises that exception.
 */
using System;
using System.Collections.Generic;
using UFIDA.U8.U8APIFramework.Meta.Constraint;

namespace UFIDA.U8.U8APIFramework.Meta
{
    /// <summary>
    /// Declared without an access modifier, so the class is internal to its assembly.
    /// </summary>
    class BasicMeta : IUAPMeta
    {
        #region IUAPMeta 成员

        public string Name
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public IUAPMeta ParentMeta
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public Queue<IMetaConstraint> Constraints
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public void InitConstraints()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool Verify(object value, out string error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string UapMetaId
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        #endregion
    }
}
