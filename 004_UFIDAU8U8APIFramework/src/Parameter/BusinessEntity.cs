namespace UFIDA.U8.U8APIFramework.Parameter
{
}
