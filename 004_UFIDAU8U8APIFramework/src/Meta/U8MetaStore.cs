/*
 * Caches metadata in two static dictionaries, one of EntityMeta trees keyed by card number and one
 * of extension BO metas keyed by integer id. Each entry is loaded on first request from the
 * database or EntityMetaFactory. GetUAPMeta dispatches on the meta type; entity lookups by UAP id
 * split the card number off the id and then search that card's tree. Release empties both caches
 * so later requests reload.
 */
using System;
using System.Collections.Generic;
using UFIDA.U8.U8APIFramework.DBAccess;

namespace UFIDA.U8.U8APIFramework.Meta
{
    public class U8MetaStore
    {
        public static IUAPMeta GetUAPMeta(string metaId, MetaType metaType, bool isHeader)
        {
            IUAPMeta uapMeta = null;
            // BASIC yields null and unknown types fall through to null; ENTITY_EXTENSION needs a
            // numeric id, since Convert.ToInt32 throws FormatException otherwise.
            switch (metaType)
            {
                case MetaType.ENTITY:
                    uapMeta = GetEntityMeta(metaId, isHeader);
                    break;
                case MetaType.BASIC:
                    uapMeta = GetBasicMeta(metaId);
                    break;
                case MetaType.ENTITY_EXTENSION:
                    uapMeta = GetExtensionBOMeta(Convert.ToInt32(metaId));
                    break;
                default:
                    break;
            }
            return uapMeta;
        }
        private static Dictionary<string, EntityMeta> __uapEntityMetas =
            new Dictionary<string, EntityMeta>();
        /// <summary>
        /// The cache holds the card's head entity; non-header callers get its SubEntityMeta, which
        /// is null for a card without child tables.
        /// </summary>
        private static EntityMeta GetEntityMeta(string cardNumber, bool isHeader)
        {
            // The cache is read under the lock that the adders take, so only one thread builds and
            // adds a given card.
            lock (__uapEntityMetas)
            {
                if (__uapEntityMetas.ContainsKey(cardNumber))
                {
                    if (isHeader)
                    {
                        return __uapEntityMetas[cardNumber];
                    }
                    else
                    {
                        return __uapEntityMetas[cardNumber].SubEntityMeta;
                    }
                }
                EntityMeta meta = EntityMetaFactory.GetEntityMeta(cardNumber);
                __uapEntityMetas.Add(cardNumber, meta);
                if (isHeader)
                {
                    return meta;
                }
                else
                {
                    return meta.SubEntityMeta;
                }
            }
        }
        private static BasicMeta GetBasicMeta(string metaId)
        {
            return null;
        }
        private static EntityMeta GetEntityMeta(string uapMetaId)
        {
            string cardNumber = string.Empty;
            EntityMeta aUapMeta = null;
            // The card number is the text before the first backslash, e.g. 0411\T1 gives 0411; an
            // id with no backslash makes Substring throw ArgumentOutOfRangeException, and a
            // leading backslash returns null.
            cardNumber = uapMetaId.Substring(0, uapMetaId.IndexOf('\\', 0));
            if (cardNumber.Length == 0)
            {
                return null;
            }
            lock (__uapEntityMetas)
            {
                if (__uapEntityMetas.ContainsKey(cardNumber))
                {
                    aUapMeta = __uapEntityMetas[cardNumber];
                    // The head is returned when the id names it; otherwise its subtree is
                    // searched, and null comes back for an unknown table.
                    if (aUapMeta.UapMetaId == uapMetaId)
                    {
                        return aUapMeta;
                    }
                    else
                    {
                        return aUapMeta.GetSubEntityMeta(uapMetaId);
                    }
                }
                aUapMeta = EntityMetaFactory.GetEntityMeta(cardNumber);
                __uapEntityMetas.Add(cardNumber, aUapMeta);
                if (aUapMeta.UapMetaId == uapMetaId)
                {
                    return aUapMeta;
                }
                else
                {
                    return aUapMeta.GetSubEntityMeta(uapMetaId);
                }
            }
        }
        private static Dictionary<int, ExtensionBOMeta> __extBOMetas =
            new Dictionary<int, ExtensionBOMeta>();
        /// <summary>
        /// 获取扩展BO的Meta信息
        /// </summary>
        /// <param name="metaId"></param>
        /// <returns></returns>
        public static ExtensionBOMeta GetExtensionBOMeta(int metaId)
        {
            // This lock is held while ConstructExtensionBOMeta takes the entity-cache lock, so the
            // two locks nest in this order.
            lock (__extBOMetas)
            {
                if (__extBOMetas.ContainsKey(metaId))
                {
                    return __extBOMetas[metaId];
                }
                MetaInfo metaInfo = UAPMetaDbAccessor.QueryMetaInfoByMetaId(metaId);
                ExtensionBOMeta extBoMeta = ConstructExtensionBOMeta(metaInfo);
                __extBOMetas.Add(metaId, extBoMeta);

                return extBoMeta;
            }
        }
        /// <summary>
        /// Recursive: each sub meta info is built the same way, linked to this meta as parent and
        /// keyed by its name; only the top-level meta enters the cache.
        /// </summary>
        private static ExtensionBOMeta ConstructExtensionBOMeta(MetaInfo metaInfo)
        {
            ExtensionBOMeta meta = new ExtensionBOMeta();
            meta.Name = metaInfo.Name;
            meta.UapMetaId = metaInfo.UapMetaId;
            // Resolves the entity tree through the shared entity cache, loading the card if
            // needed.
            meta.MainMeta = GetEntityMeta(metaInfo.UapMetaId);

            System.Collections.ArrayList subMetaInfos = UAPMetaDbAccessor.GetSubMetaInfosByMetaId(metaInfo.Id);
            if (subMetaInfos != null && subMetaInfos.Count > 0)
            {
                foreach (MetaInfo subMetaInfo in subMetaInfos)
                {
                    ExtensionBOMeta subMeta = ConstructExtensionBOMeta(subMetaInfo);
                    subMeta.ParentMeta = meta;
                    meta.SubMetas.Add(subMetaInfo.Name, subMeta);
                }
            }
            return meta;
        }
        /// <summary>
        /// 清除已经存在的Meta
        /// </summary>
        public static void Release()
        {
            // Each cache is cleared under its own lock, one after the other, and metas already
            // handed out stay with their holders.
            lock (__uapEntityMetas)
            {
                __uapEntityMetas.Clear();
            }
            lock (__extBOMetas)
            {
                __extBOMetas.Clear();
            }
        }
    }

}
