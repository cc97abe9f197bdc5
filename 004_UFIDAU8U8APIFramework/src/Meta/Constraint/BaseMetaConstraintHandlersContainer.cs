/*
 * Keeps one metadata kind's constraint handlers in a dictionary keyed by lowercased constraint
 * name. The dictionary starts empty, or is filled from an XML configuration node. The XML
 * constructor reads each ConstraintHandler child, loads the assembly at the given path, creates
 * the named class by reflection and stores the instance. GetConstraintHandler then looks handlers
 * up by exact key.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace UFIDA.U8.U8APIFramework.Meta.Constraint
{
    internal class BaseMetaConstraintHandlersContainer :IMetaConstraintHandlersContainer
    {
        protected MetaType _metaType = MetaType.BASIC;
        /// <summary>
        /// Keys are lowercased when filled from XML, so lookups must use lowercase names. A class
        /// that cannot be found, or is not an IMetaConstraint, is stored as null.
        /// </summary>
        protected Dictionary<string, IMetaConstraint> _constraintHandlers = new Dictionary<string, IMetaConstraint>();

        public BaseMetaConstraintHandlersContainer(MetaType metaType)
        {
            _metaType = metaType;
        }

        public BaseMetaConstraintHandlersContainer(MetaType metaType, XmlNode consHandlerCfgNode)
        {
            _metaType = metaType;
            _InitFactoryByConfig(consHandlerCfgNode);
        }

        #region IMetaConstraintHandlersContainer 成员

        public MetaType MetaType
        {
            get { return _metaType; }
        }

        public Dictionary<string, IMetaConstraint> MetaConstraints
        {
            get { return _constraintHandlers; }
        }

        public IMetaConstraint GetConstraintHandler(string constraintName)
        {
            // Throws KeyNotFoundException when no handler was registered under that exact name; no
            // case folding is done here.
            return _constraintHandlers[constraintName];
        }

        private void _InitFactoryByConfig(XmlNode consHandlerCfgNode)
        {
            XmlNodeList consHandlerNodeList = consHandlerCfgNode.SelectNodes("ConstraintHandler");

            if (consHandlerNodeList != null)
            {
                foreach (XmlNode consHandlerNode in consHandlerNodeList)
                {

                    // Entries with a missing or blank constraintName or className, or with no
                    // assemblyName, are skipped without any error.
                    if (consHandlerNode.Attributes["constraintName"] != null && !consHandlerNode.Attributes["constraintName"].Value.Trim().Equals("")
                        && consHandlerNode.Attributes["className"] != null && !consHandlerNode.Attributes["className"].Value.Trim().Equals("")
                        && consHandlerNode.Attributes["assemblyName"] != null)
                    {
                        // Blank names were rejected above using Trim, but the stored key is not
                        // trimmed, so surrounding spaces stay in it.
                        string constraintName = consHandlerNode.Attributes["constraintName"].Value.ToLower();
                        string className = consHandlerNode.Attributes["className"].Value;
                        // A relative path is resolved against the process's current directory, not
                        // against the config file.
                        Assembly clsAssembly = Assembly.LoadFrom(consHandlerNode.Attributes["assemblyName"].Value);
                        if (clsAssembly == null)
                        {
                            throw new Exception("无法找到程序集 : " + consHandlerNode.OuterXml);
                        }
                        IMetaConstraint consHandlerObj = clsAssembly.CreateInstance(className) as IMetaConstraint;

                        // A repeated constraint name throws ArgumentException, which escapes the
                        // constructor and leaves later entries unread.
                        _constraintHandlers.Add(constraintName, consHandlerObj);
                    }
                }
            }
        }
        #endregion
    }
}
