/*
 * Builds the three shared handler containers for entity, field and basic metadata once, in the
 * static constructor, so they are set before any of the static fields is first read. Configuration
 * comes from UAPMetaConstraintHandlers.xml in the folder of this assembly. Each container is
 * filled from its matching child of the root element; a missing section or a missing file yields
 * an empty container. Any exception while loading the file or a handler escapes the static
 * constructor as a TypeInitializationException, after which the class cannot be used in that
 * application domain.
 */
using System.Reflection;
using System.Xml;
using System.IO;

namespace UFIDA.U8.U8APIFramework.Meta.Constraint
{
    internal class MetaConstraintHandlersContainerFactory
    {
        private static readonly string DefaultConstraintConfigFile = "UAPMetaConstraintHandlers.xml";
        public static FieldMetaConstraintHandlersContainer FieldMetaConstraintHandlersContainer = null;
        public static EntityMetaConstraintHandlersContainer EntityMetaConstraintHandlersContainer = null;
        public static BasicMetaConstraintHandlersContainer BasicMetaConstraintHandlersContainer = null;

        static MetaConstraintHandlersContainerFactory()
        {
            initFactoryByConfig(DefaultConstraintConfigFile);
        }

        private static void initFactoryByConfig(string constraintConfigFile)
        {
 
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + DefaultConstraintConfigFile;

            if (File.Exists(path))
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities that the file
                // refers to.
                doc.XmlResolver = null;
                doc.Load(path);

                // Only the first direct child of the root with this name is used; further elements
                // with the same name are ignored.
                XmlNode entityConsHandlerNode = doc.DocumentElement.SelectSingleNode("UAPEntity");
                if (entityConsHandlerNode != null)
                    EntityMetaConstraintHandlersContainer = new EntityMetaConstraintHandlersContainer(entityConsHandlerNode);
                else
                    EntityMetaConstraintHandlersContainer = new EntityMetaConstraintHandlersContainer();

                XmlNode fieldConsHandlerNode = doc.DocumentElement.SelectSingleNode("UAPField");
                if (fieldConsHandlerNode != null)
                    FieldMetaConstraintHandlersContainer = new FieldMetaConstraintHandlersContainer(fieldConsHandlerNode);
                else
                    FieldMetaConstraintHandlersContainer = new FieldMetaConstraintHandlersContainer();

                XmlNode basicConsHandlerNode = doc.DocumentElement.SelectSingleNode("UAPBasic");
                if (basicConsHandlerNode != null)
                    BasicMetaConstraintHandlersContainer = new BasicMetaConstraintHandlersContainer(basicConsHandlerNode);
                else
                    BasicMetaConstraintHandlersContainer = new BasicMetaConstraintHandlersContainer();
            }
            else
            {
                EntityMetaConstraintHandlersContainer = new EntityMetaConstraintHandlersContainer();
                FieldMetaConstraintHandlersContainer = new FieldMetaConstraintHandlersContainer();
                BasicMetaConstraintHandlersContainer = new BasicMetaConstraintHandlersContainer();
            }
             
        }
    }
}
