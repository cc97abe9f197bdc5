/*
 * Gives MOMServiceAddress a framework-specific type, passing a full URL or three tags straight to
 * the base constructors.
 */
using UFIDA.U8.MomServiceCommon;

namespace UFIDA.U8.U8APIFramework
{
    public class U8ApiAddress : MOMServiceAddress 
    {
        public U8ApiAddress(string urlAddress)
            : base(urlAddress) {}
        public U8ApiAddress(string rootTag, string subTag, string serviceTag)
            : base(rootTag, subTag, serviceTag) { }
    }
}
