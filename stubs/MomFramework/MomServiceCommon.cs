// Stands in for the ERP host's MOM service library (UFIDA.U8.MomServiceCommon): service addresses, the
// environment context (kept, serialised and parsed), the call context, data sources and login info.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Xml;

namespace UFIDA.U8.MomServiceCommon
{
    public enum InvokationType
    {
        Local,
        LocalVirtual,
        Remote,
        MSMQ
    }

    public class MOMServiceAddress
    {
        private readonly string _url;

        public MOMServiceAddress(string urlAddress)
        {
            _url = urlAddress;
        }

        public MOMServiceAddress(string rootTag, string subTag, string serviceTag)
            : this(rootTag + "/" + subTag + "/" + serviceTag)
        {
        }

        public override string ToString()
        {
            return _url;
        }
    }

    /// <summary>The environment of a call: named values, written to and read from the EnvContext element of a call context.</summary>
    public class MOMEnvContext
    {
        private readonly Dictionary<string, object> _context = new Dictionary<string, object>();

        public object GetContext(string key)
        {
            object value;
            return _context.TryGetValue(key, out value) ? value : null;
        }

        public void SetContext(string key, object value)
        {
            _context[key] = value;
        }

        public bool ContainsKey(string key)
        {
            return _context.ContainsKey(key);
        }

        public InvokationType InvokationType
        {
            get
            {
                object type = GetContext("invokationType");
                return type == null ? InvokationType.Local : (InvokationType)type;
            }
            set { SetContext("invokationType", value); }
        }

        /// <summary>
        /// Writes each value that can leave this process (text, numbers, dates, flags, the login info) as
        /// &lt;Context name type&gt;value&lt;/Context&gt; into the document's EnvContext element; objects that live
        /// only here (the login component, a connection, a transaction) stay behind.
        /// </summary>
        public void SerializeToXML(ref XmlDocument doc)
        {
            XmlNode envNode = doc.SelectSingleNode("//EnvContext");
            foreach (KeyValuePair<string, object> entry in _context)
            {
                if (!(entry.Value is IConvertible) && !(entry.Value is LoginInfo))
                {
                    continue;
                }
                XmlElement element = doc.CreateElement("Context", envNode.NamespaceURI);
                element.SetAttribute("name", entry.Key);
                element.SetAttribute("type", entry.Value.GetType().FullName);
                element.InnerText = ParseDataValue(entry.Key, entry.Value.GetType().Name.ToLower(), entry.Value);
                envNode.AppendChild(element);
            }
        }

        /// <summary>Reads the Context elements of an EnvContext element back into this context.</summary>
        public void DeserializeFromXML(XmlNode envCtxNode)
        {
            foreach (XmlNode node in envCtxNode.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                string[] type = node.Attributes["type"].Value.Split('.');
                string name = node.Attributes["name"].Value;
                SetContext(name, ParseToData(name, type[type.Length - 1].ToLower(), node.InnerText));
            }
        }

        /// <summary>A value as text: dates round-trip, numbers and flags invariant, other objects by ToString.</summary>
        public static string ParseDataValue(string paramName, string typeName, object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return string.Empty;
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Text back into a value of the type named by its last, lower-cased segment (text when unknown; empty gives null).</summary>
        public static object ParseToData(string paramName, string typeName, string valueXml)
        {
            if (typeName == "string" || typeName == "object")
            {
                return valueXml;
            }
            if (string.IsNullOrEmpty(valueXml))
            {
                return null;
            }
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (typeName)
            {
                case "boolean":
                    return bool.Parse(valueXml);
                case "int16":
                    return short.Parse(valueXml, inv);
                case "int32":
                    return int.Parse(valueXml, inv);
                case "int64":
                    return long.Parse(valueXml, inv);
                case "single":
                    return float.Parse(valueXml, inv);
                case "double":
                    return double.Parse(valueXml, inv);
                case "decimal":
                    return decimal.Parse(valueXml, inv);
                case "datetime":
                    return DateTime.Parse(valueXml, inv, DateTimeStyles.RoundtripKind);
                case "invokationtype":
                    return Enum.Parse(typeof(InvokationType), valueXml);
                case "logininfo":
                    return LoginInfo.Parse(valueXml);
                default:
                    return valueXml;
            }
        }
    }

    /// <summary>The context of one call: its environment and its by-reference parameters by name.</summary>
    public class MomCallContext
    {
        public MomCallContext(MOMEnvContext envContext)
        {
            EnvContext = envContext;
        }

        public MOMEnvContext EnvContext { get; private set; }

        public Dictionary<string, object> ByRefParameters { get; } = new Dictionary<string, object>();

        public string U8MetaDataSource
        {
            get { return EnvContext.GetContext("u8metadb") as string; }
        }

        public string U8AccountDataSource
        {
            get { return EnvContext.GetContext("u8datadb") as string; }
        }

        public U8Login.clsLogin U8Login
        {
            get { return EnvContext.GetContext("u8login") as U8Login.clsLogin; }
        }
    }

    /// <summary>Who is logged in to which account, as the environment context carries it.</summary>
    public class LoginInfo
    {
        public string UserId { get; set; }

        public string AccId { get; set; }

        public string LoginDate { get; set; }

        public override string ToString()
        {
            return UserId + "\t" + AccId + "\t" + LoginDate;
        }

        public static LoginInfo Parse(string text)
        {
            string[] parts = text.Split('\t');
            return new LoginInfo { UserId = parts[0], AccId = parts[1], LoginDate = parts[2] };
        }
    }

    public static class CommonUtility
    {
        /// <summary>The MOM database's data source (a SqlClient connection string) from an account connection string.</summary>
        public static string GenerateMomDataSource(string ufDbName)
        {
            return WithoutProvider(ufDbName);
        }

        /// <summary>The metadata database's data source (a SqlClient connection string) from its OLE DB connection string.</summary>
        public static string GenerateMetaDataSource(string ufMetaName)
        {
            return WithoutProvider(ufMetaName);
        }

        public static LoginInfo GenerateLoginInfo(U8Login.clsLogin login)
        {
            return new LoginInfo { UserId = login.UserId, AccId = login.AccId, LoginDate = login.LoginDate };
        }

        private static string WithoutProvider(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            builder.Remove("Provider");
            return builder.ConnectionString;
        }
    }
}
