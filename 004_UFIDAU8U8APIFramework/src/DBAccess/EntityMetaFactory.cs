/*
 * Builds an EntityMeta for a voucher card number. It fetches the stored meta XML through
 * UAPMetaDbAccessor.QueryMetaXmlByCardNumber, parses it, and passes the /data/voucher/table node
 * to the EntityMeta constructor. Two cases throw an exception: no XML is stored for the card
 * number, or the XML has no table node.
 */
using System;
using System.Xml;
using UFIDA.U8.U8APIFramework.Meta;

namespace UFIDA.U8.U8APIFramework.DBAccess
{
    /// <summary>
    /// EntityMeta 类型实体的创建
    /// </summary>
    internal class EntityMetaFactory
    {
        /// <summary>
        /// The class has only static members, so a private constructor stops anyone creating an
        /// instance.
        /// </summary>
        private EntityMetaFactory()
        {           
        }
        /// <summary>
        /// 根据单据号获取 EntityMeta 实例
        /// </summary>
        /// <param name="cardNumber">这张单据的编码</param>
        /// <returns></returns>
        public static EntityMeta GetEntityMeta(string cardNumber)
        {
            XmlDocument domHeaderMeta = GetEntityDomByCardNumber(cardNumber);
            // Only the first matching table node is used; the exception message carries the whole
            // document so the wrong structure can be seen.
            XmlNode headerMeta = domHeaderMeta.SelectSingleNode("/data/voucher/table");
            if (headerMeta == null)
            {
                throw new Exception("Can't find meta header with cardNumber: " + cardNumber + " in meta : " + domHeaderMeta.OuterXml);
            }
            return new EntityMeta(headerMeta, cardNumber, true);
        }

        private static XmlDocument GetEntityDomByCardNumber(string cardNumber)
        {
            string xmlstr = UAPMetaDbAccessor.QueryMetaXmlByCardNumber( cardNumber);
       
            if (!string.IsNullOrEmpty(xmlstr))
            {
                XmlDocument dom = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities that the
                // stored XML refers to.
                dom.XmlResolver = null;
                dom.LoadXml(xmlstr);
                return dom;
            }
            throw new Exception("Can't find uap meta with cardnumber: " + cardNumber);
        }


        public static FieldMeta GetFieldMeta(string cardNumber, string fieldName)
        {
            return null;
        }

    }
}
