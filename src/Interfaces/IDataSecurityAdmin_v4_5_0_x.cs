/*
 * Declares the COM-visible admin contract for 4.5 data security. It pairs six unmanaged pointer
 * properties with operations that each return an int, one of which hands back StructUser_v4_5_0_x
 * records.
 */
using System;
using System.Runtime.InteropServices;

namespace Selvera.SharedComponents.Interfaces
{
    [ComVisible(true)]
    [Guid("627D0F02-CC4C-4D3E-96CE-3AE6DB86CD64")]
    public unsafe interface IDataSecurityAdmin_v4_5_0_x
    {
        /// <summary>
        /// These properties are raw void* values, which is why the interface is declared unsafe;
        /// reading or setting them needs an unsafe context.
        /// </summary>
        void* GroupNew { get; set; }
        void* GroupProperties { get; set; }
        void* GroupDelete { get; set; }
        void* UserNew { get; set; }
        void* UserProperties { get; set; }
        void* UserDelete { get; set; }
        int Initialize();
        int Store();
        int GetUsers([MarshalAs(UnmanagedType.LPArray)] out StructUser_v4_5_0_x[] users);
        int ManageGroups();
        int ManageUsers();
    }
}
