/*
 * Defines the 4.5 user and folder records used by the client and admin contracts, together with
 * their permission flags. Unlike StructUser_v3_0_1_0, the user record has no password field.
 */
using System;
using System.Runtime.InteropServices;

namespace Selvera.SharedComponents.Interfaces
{
    [ComVisible(true)]
    [GuidAttribute("864DCA4B-5675-43E5-888F-DB2520AE45A6")]
    public struct StructUser_v4_5_0_x
    {
        public int UserId;
        public String UserName;
        public bool IsAdmin;
    }

    [ComVisible(true)]
    [GuidAttribute("5746FB0B-8CEE-4FE7-9548-C3C1ADD73951")]
    public struct StructFolder_v4_5_0_x
    {
        public int ParentId;
        public int FolderId;
        public String FolderName;
        public EnumPermission_v4_5_0_x Permission;
    }

    /// <summary>
    /// The bit values match EnumFolderPermission_v3_0_1_0, so View | Delete equals 9 in both enums.
    /// </summary>
    [Flags]
    [ComVisible(true)]
    [GuidAttribute("603549A9-A753-4CF1-8C4D-7FC744079882")]
    public enum EnumPermission_v4_5_0_x
    {
        None = 0,
        View = 1,
        Create = 2,
        Modify = 4,
        Delete = 8
    }
}
