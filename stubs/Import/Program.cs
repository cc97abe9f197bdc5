// Stand-in for the ERP host's EAI import endpoint (import.asp): takes a posted ufinterface XML document, gives
// each document under its root (voucher, ...) the next id of this run, and replies with one ufinterface/item per
// document, carrying dsc and the key attribute u8<document>_id (u8voucher_id for a voucher). A body it can't
// read gets an item whose dsc tells why. Listens on 127.0.0.1, port from the first argument (default 8002).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace ImportStandIn
{
    public static class Program
    {
        private static int lastId = 0;

        public static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "8002";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("import stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerResponse response = context.Response;
                if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != "/import.asp")
                {
                    response.StatusCode = 404;
                    response.Close();
                    continue;
                }
                byte[] reply = Encoding.UTF8.GetBytes(Import(context.Request.InputStream).ToString(SaveOptions.DisableFormatting));
                response.ContentType = "text/xml; charset=utf-8";
                response.OutputStream.Write(reply, 0, reply.Length);
                response.Close();
            }
        }

        private static XElement Import(Stream body)
        {
            XDocument document;
            try
            {
                document = XDocument.Load(body);
            }
            catch (XmlException e)
            {
                return Failed("导入失败：无法读取的数据，" + e.Message);
            }
            if (document.Root.Name.LocalName != "ufinterface" || !document.Root.HasElements)
            {
                return Failed("导入失败：没有 ufinterface 数据");
            }
            XElement reply = new XElement("ufinterface", document.Root.Attribute("roottag"), document.Root.Attribute("proc"));
            foreach (XElement item in document.Root.Elements())
            {
                lastId++;
                reply.Add(new XElement("item",
                    new XAttribute("u8" + item.Name.LocalName + "_id", lastId),
                    new XAttribute("dsc", "导入成功")));
            }
            return reply;
        }

        private static XElement Failed(string dsc)
        {
            return new XElement("ufinterface", new XElement("item", new XAttribute("dsc", dsc)));
        }
    }
}
