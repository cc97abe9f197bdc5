/*
 * A SOAP client proxy whose SQLSearchObj posts the SQL text as one document-literal wrapped call
 * and returns the single string in the reply.
 */
using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace CommonUF.UFWeb
{
    /// <summary>
    /// Client proxy of 001's Service.asmx (namespace http://tempuri.org/), with the methods EAI calls.
    /// </summary>
    [WebServiceBinding(Name = "ServiceSoap", Namespace = "http://tempuri.org/")]
    public class Service : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/SQLSearchObj", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string SQLSearchObj(string sql)
        {
            // Invoke builds the request from the method's attribute above and throws a
            // SoapException when the service answers with a fault.
            object[] results = this.Invoke("SQLSearchObj", new object[] { sql });
            return (string)results[0];
        }
    }
}
