// Stands in for the MSXML2 COM library's XMLHTTP request (XMLHTTPClass): a synchronous
// HttpWebRequest with the members the callers use.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace MSXML2
{
    public class XMLHTTPClass
    {
        private HttpWebRequest _request;
        private string _responseText = string.Empty;

        /// <summary>Prepares a request; user and password, when given, are sent as credentials.</summary>
        public void open(string bstrMethod, string bstrUrl, object varAsync, object bstrUser, object bstrPassword)
        {
            _request = (HttpWebRequest)WebRequest.Create(bstrUrl);
            _request.Method = bstrMethod;
            if (bstrUser != null)
            {
                _request.Credentials = new NetworkCredential(bstrUser.ToString(), bstrPassword == null ? string.Empty : bstrPassword.ToString());
            }
            _responseText = string.Empty;
        }

        /// <summary>Sends the body (UTF-8 text) and waits for the reply, read in the charset it names (UTF-8 when none);
        /// an HTTP error status still gives its body.</summary>
        public void send(object varBody)
        {
            if (varBody != null)
            {
                byte[] body = Encoding.UTF8.GetBytes(varBody.ToString());
                _request.ContentType = "text/xml; charset=utf-8";
                _request.ContentLength = body.Length;
                using (Stream stream = _request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)_request.GetResponse();
            }
            catch (WebException ex)
            {
                response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    throw;
                }
            }
            Encoding encoding = Encoding.UTF8;
            string contentType = response.ContentType ?? string.Empty;
            int charset = contentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
            if (charset >= 0)
            {
                try
                {
                    encoding = Encoding.GetEncoding(contentType.Substring(charset + 8).Split(';')[0].Trim(' ', '"'));
                }
                catch (ArgumentException)
                {
                }
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
            {
                _responseText = reader.ReadToEnd();
            }
        }

        public string responseText
        {
            get { return _responseText; }
        }
    }
}
