/*
 * Defines the contracts for API parameter objects. These cover an extension entity made of indexed
 * rows, which converts to a DataTable, a DataSet, an ADO Recordset or an XML string; an XML view
 * of such an entity; and the parameter interface that U8ApiParameterSet drives. That set calls
 * InitWithMomParameter when it builds each parameter from the MOM parameter set. It calls
 * SerializeToMOMParameter before an invocation for parameters whose Value is still null, and
 * Release when it is torn down. Two internal dual COM interfaces expose a factory for business
 * objects and per-column access to a business object row.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Data;
using System.Xml;
using ADODB;
using UFIDA.U8.U8APIFramework.Meta;
using UFIDA.U8.U8MOMAPIFramework.MomParameter;

namespace UFIDA.U8.U8APIFramework.Parameter
{
    /// <summary>
    /// 业务对象接口，表示一个业务对象,用去浅克隆业务对象的属性
    /// </summary>
    public interface IExtensionBusinessEntity
    {
        /// <summary>
        /// 初始化扩展业务对象
        /// </summary>
        /// <param name="metaId"></param>
        void Init(int metaId);

        /// <summary>
        /// 行数目
        /// </summary>
        int ItemCount
        {
            get;
            set;
        }

        /// <summary>
        /// 新建一行
        /// </summary>
        /// <returns></returns>
        ExtensionItem NewItem();

        /// <summary>
        /// 取得一行
        /// </summary>
        /// <param name="itemIndex"></param>
        /// <returns></returns>
        ExtensionItem this[int itemIndex] { get;}

        /// <summary>
        /// 扩展表转换为DataTable
        /// </summary>
        /// <returns></returns>
        DataTable ToDataTable();

        /// <summary>
        /// 扩展表转换为DataSet
        /// </summary>
        /// <param name="ds"></param>
        void ToDataSet(ref DataSet ds);

        /// <summary>
        /// 扩展表转换为Recordset
        /// </summary>
        /// <returns></returns>
        RecordsetClass ToRecordset();

        /// <summary>
        /// 序列化
        /// </summary>
        string Serialize();

        /// <summary>
        /// 反序列化
        /// </summary>
        /// <param name="xmlDom"></param>
        void Deserialize(string xmlDom);

    }

    /// <summary>
    ///获得扩展实体关联的xml控件信息   
    /// </summary>
    public interface IExtensionEntityXML
    {
        /// <summary>
        /// 原生XML表示形式
        /// </summary>
        XmlDocument ToXmlDocument();
        
        /// <summary>
        /// 获得扩展推送关联的实体对象
        /// </summary>
        ExtensionBusinessEntity ToExtensionBusinessEntity();

        /// <summary>
        /// 转换为XML字符串
        /// </summary>
        /// <returns></returns>
        string ToString();
    }

    /// <summary>
    /// U8API使用的参数对象接口
    /// 提供了初始化参数对象的方法和序列化参数值的方法
    /// </summary>
    public interface IU8ApiParameter: IParameter
    {
        Dictionary<string, object> Properties { get; }
        
        /// <summary>
        /// 使用MomParameter初始化U8ApiParameter对象
        /// </summary>
        /// <param name="momParameter">MomParameter</param>
        void InitWithMomParameter(IMomParameter momParameter);

        /// <summary>
        /// 序列化API参数为MOM可接收的格式，如XML。
        /// </summary>
        void SerializeToMOMParameter();
     
        bool IsUAPMajorEntity
        {
            get;
        }

        /// <summary>
        /// 获得参数的元信息对象
        /// </summary>        
        IUAPMeta UAPMetaInfo
        {
            get;
        }

        /// <summary>
        /// 取得UAP元对象
        /// </summary>
        /// <param name="metaId"></param>
        /// <returns></returns>
        IUAPMeta GetUAPMeta(string metaId, UFIDA.U8.U8APIFramework.Meta.MetaType metaType);

        /// <summary>
        /// 从API返回，转换为业务数据
        /// </summary>
        void OnReturnNotifyEvent(object sender, EventArgs e);

        void DeSerializeFromMOMParameter();
        /// <summary>
        /// U8ApiParameterSet.Release calls this on every parameter it holds and then clears its
        /// dictionary.
        /// </summary>
        void Release();
    }

    /// <summary>
    /// 业务对象工厂的COM接口
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("C81CAC24-5141-37B9-9C86-87AE6CBB6F57")]
    internal interface _BOFactory
    {
        /// <summary>
        /// The System.Object members are declared on the dual interface so dispatch callers reach
        /// them through the same table. DispId 0 makes ToString the default member.
        /// </summary>
        [DispId(0)]
        string ToString
        {
            get;
        }

        [DispId(1610743809)]
        bool Equals(object obj);

        [DispId(1610743810)]
        int GetHashCode();

        [DispId(1610743811)]
        Type GetType();

        /// <summary>
        /// Builds a business object for a card number, with isHeader choosing the header form. The
        /// member name, spelling included, is what late-bound callers use.
        /// </summary>
        [DispId(1610743812)]
        BusinessObject CreateBussinessObject(string cardNumber, bool isHeader);

        [DispId(1610743813)]
        ExtensionBusinessEntity CreateExtensionBussinessEntity(int metaId);

        /// <summary>
        /// The factory can be initialised either from a connection string or from a login object.
        /// </summary>
        [DispId(1610743814)]
        void Init(string ufDataConStr);

        [DispId(1610743815)]
        void Init(U8Login.clsLogin login);
    }

    /// <summary>
    /// 业务对象行的COM接口
    /// </summary>
    [Guid("ABE729FD-003D-3ED8-9807-073F359159E7")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    internal interface _BusinessItem
    {
        [DispId(1610743808)]
        string ToString
        {
            get;
        }

        [DispId(1610743809)]
        bool Equals(object obj);

        [DispId(1610743810)]
        int GetHashCode();

        [DispId(1610743811)]
        Type GetType();

        /// <summary>
        /// Row access is by column name: ContainsKey and IsAllowNull let a caller test a column
        /// before SetValue or GetValue.
        /// </summary>
        [DispId(1610743812)]
        bool ContainsKey(string colName);

        [DispId(1610743813)]
        bool IsAllowNull(string colName);

        [DispId(1610743816)]
        void SetValue(string colName, object val);

        [DispId(1610743817)]
        object GetValue(string colName);
    }
}
