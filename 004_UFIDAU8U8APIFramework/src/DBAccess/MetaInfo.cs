using UFIDA.U8.U8APIFramework.Meta;

namespace UFIDA.U8.U8APIFramework.DBAccess
{
    /// <summary>
    /// Identifies one metadata record by its numeric id, its name, its UAP id and its product id.
    /// </summary>
    public struct MetaInfo
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public int Id;

        /// <summary>
        /// meta名称
        /// </summary>
        public string Name;

        /// <summary>
        /// UAP的ID
        /// </summary>
        public string UapMetaId;
        
        /// <summary>
        /// 产品ID
        /// </summary>
        public string  ProId;
    }
}
