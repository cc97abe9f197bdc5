// Stands in for the ERP host's common MOM library (SelsaRo.AIF.MOM.Common): the MOM install folder,
// the MOM XML namespace, the message object model and the service descriptions the broker reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using UFIDA.U8.U8MOMAPIFramework;

namespace SelsaRo.AIF.MOM.Common
{
    public static class RegistryHelper
    {
        /// <summary>The MOM install folder: the setting MOMInstallDir (environment), else the one written in at build.</summary>
        public static string MOMInstallDir
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("MOMInstallDir");
                if (!string.IsNullOrEmpty(dir))
                {
                    return dir;
                }
                foreach (AssemblyMetadataAttribute attr in typeof(RegistryHelper).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
                {
                    if (attr.Key == "MOMInstallDir")
                    {
                        return attr.Value;
                    }
                }
                return string.Empty;
            }
        }
    }

    public static class XMLNameSpace
    {
        public const string MOM_XMLNS = "urn:mom:message";
    }
}

namespace SelsaRo.AIF.MOM.Common.MessageObjectModel
{
    /// <summary>A MOM message: the head carries the call context, the body the service description.</summary>
    public class MOMMessage
    {
        public MessageHead MsgHead { get; set; } = new MessageHead();

        public MessageBody MsgBody { get; set; } = new MessageBody();
    }

    public class MessageHead
    {
        public UserContext UserContext { get; set; } = new UserContext();
    }

    public class UserContext
    {
        public string UserContextData { get; set; }
    }

    public class MessageBody
    {
        public string MessageBodyData { get; set; }
    }
}

namespace SelsaRo.AIF.MOM.Common.MessageObjectModel.ParameterModel
{
    /// <summary>
    /// The service description of an API address, read from MOMInstallDir/ServiceDescriptions/&lt;address&gt;.xml:
    /// &lt;service&gt;&lt;oldApiContext&gt;&lt;context name="…"/&gt;&lt;/oldApiContext&gt;&lt;operation name="…"&gt;&lt;parameters&gt;
    /// &lt;parameter name="…" type="…" direction="in|out|inout|retval" uapMetaType="…" …/&gt;&lt;/parameters&gt;&lt;/operation&gt;&lt;/service&gt;.
    /// Descriptions are read once per process.
    /// </summary>
    public class MomServiceDescription
    {
        private static readonly Dictionary<string, MomServiceDescription> _loaded = new Dictionary<string, MomServiceDescription>();

        private MomServiceDescription(string xml)
        {
            Xml = xml;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            Operation = (XmlElement)doc.DocumentElement.SelectSingleNode("operation");
            foreach (XmlElement context in doc.DocumentElement.SelectNodes("oldApiContext/context"))
            {
                OldApiContext[context.GetAttribute("name")] = context.InnerText;
            }
        }

        public string Xml { get; private set; }

        public XmlElement Operation { get; private set; }

        /// <summary>The context keys the API needs in the environment context.</summary>
        public Dictionary<string, string> OldApiContext { get; } = new Dictionary<string, string>();

        public static MomServiceDescription Load(string address)
        {
            lock (_loaded)
            {
                MomServiceDescription description;
                if (!_loaded.TryGetValue(address, out description))
                {
                    string file = Path.Combine(RegistryHelper.MOMInstallDir, "ServiceDescriptions", address + ".xml");
                    if (!File.Exists(file))
                    {
                        throw new MomSysException("找不到服务" + address + "的描述文件:" + file);
                    }
                    description = new MomServiceDescription(File.ReadAllText(file));
                    _loaded[address] = description;
                }
                return description;
            }
        }

        public static void Clear()
        {
            lock (_loaded)
            {
                _loaded.Clear();
            }
        }
    }
}
