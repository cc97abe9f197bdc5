/*
 * List of ExtensionItem values built on ItemList. Its constructors forward to the base ones, and
 * unlike BusinessItemList it carries no COM interface attributes.
 */
using System.Collections.Generic;

namespace UFIDA.U8.U8APIFramework.Parameter
{
    public class ExtensionItemList : ItemList<ExtensionItem>
    {
        public ExtensionItemList()
        {
        }

        public ExtensionItemList(int capacity)
            : base(capacity)
        {
        }

        public ExtensionItemList(ExtensionItem[] items)
            : base(items)
        {
        }

        public ExtensionItemList(IList<ExtensionItem> items) : base(items) { }
    }
}
