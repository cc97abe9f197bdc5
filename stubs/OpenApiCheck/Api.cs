// Stands in for the OpenAPI licence check (Welbetia.Open.Encrypt.Common.Api) that U8ApiBroker.Invoke
// loads: there is no licence service here, so Check always refuses. Nothing passes it.
namespace Welbetia.Open.Encrypt.Common
{
    public class Api
    {
        public void Init(string fromAccount, string appKey, string toAccount)
        {
        }

        /// <summary>Returns the refusal; a non-empty answer means the call is not licensed.</summary>
        public string Check(object login, string serviceAddress)
        {
            return "没有 OpenAPI 授权服务，调用 " + serviceAddress + " 未获授权.";
        }
    }
}
