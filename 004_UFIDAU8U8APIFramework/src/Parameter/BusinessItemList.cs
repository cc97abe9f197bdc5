/*
 * COM-visible list of BusinessItem values. Each constructor forwards to ItemList, which copies an
 * array argument but wraps an IList argument without copying it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UFIDA.U8.U8APIFramework.Parameter
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("EA481C41-2C4B-4771-8F18-AD1743DC20DE")]
    public class BusinessItemList : ItemList<BusinessItem>
    {
        public BusinessItemList()
        {
        }

        public BusinessItemList(int capacity)
            : base(capacity)
        {
        }

        public BusinessItemList(BusinessItem[] items)
            : base(items)
        {
        }

        public BusinessItemList(IList<BusinessItem> items) : base(items) { }
    }
}
