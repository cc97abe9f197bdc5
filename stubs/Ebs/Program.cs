// Stand-in for the EBS REST endpoint (.../CUX_INV_PKG/P_MIS_MAIN/) that 001's Service.ZZ and Service.CX post
// their rows to. It listens on 127.0.0.1 (port 8001, or the first argument), reads the posted JSON
// (P_MIS_MAIN_Input.InputParameters.P_DATA.listdata) and answers X_RETURN_STATUS "S" when listdata holds one or
// more rows, each an object of text fields, and "E" with the reason when not.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;

namespace Ebs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + (args.Length > 0 ? args[0] : "8001") + "/");
            listener.Start();
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string error = Check(body);
                string reply = "{\n\"OutputParameters\" : {\n\"X_RETURN_STATUS\" : \"" + (error == null ? "S" : "E") + "\",\n\"X_RETURN_MESG\" : "
                    + JsonSerializer.Serialize(error ?? "") + "\n}\n}\n";
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                ctx.Response.ContentType = "application/json";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        /// <summary>The reason the posted rows are not well formed, or null when they are.</summary>
        private static string Check(string body)
        {
            try
            {
                using JsonDocument doc = JsonDocument.Parse(body);
                JsonElement list = doc.RootElement.GetProperty("P_MIS_MAIN_Input").GetProperty("InputParameters")
                    .GetProperty("P_DATA").GetProperty("listdata");
                if (list.ValueKind != JsonValueKind.Array || list.GetArrayLength() == 0)
                {
                    return "listdata holds no rows";
                }
                foreach (JsonElement row in list.EnumerateArray())
                {
                    if (row.ValueKind != JsonValueKind.Object)
                    {
                        return "a row of listdata is not an object";
                    }
                    int n = 0;
                    foreach (JsonProperty p in row.EnumerateObject())
                    {
                        if (p.Value.ValueKind != JsonValueKind.String)
                        {
                            return "field " + p.Name + " is not text";
                        }
                        n++;
                    }
                    if (n == 0)
                    {
                        return "a row of listdata has no fields";
                    }
                }
                return null;
            }
            catch (Exception ex) when (ex is JsonException || ex is InvalidOperationException || ex is System.Collections.Generic.KeyNotFoundException)
            {
                return "not well formed: " + ex.Message;
            }
        }
    }
}
