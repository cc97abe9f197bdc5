/*
 * Declares an internal class with no members, so it holds no state and does nothing.
 */
namespace UFIDA.U8.U8APIFramework
{
    internal class HttpXmlAccessor
    {
    }
}
