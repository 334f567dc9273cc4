/*
 * Declares the COM-visible client contract for 4.5 data security. Most operations return an int,
 * while permission checks give booleans either through out parameters or as direct results.
 * GetAdminInterface reaches the IDataSecurityAdmin_v4_5_0_x contract, and GetFolders yields
 * StructFolder_v4_5_0_x records.
 */
using System;
using System.Runtime.InteropServices;

namespace Selvera.SharedComponents.Interfaces
{
    [ComVisible(true)]
    [Guid("DF3867D9-361A-4EBF-B042-1E3C665C494E")]
    public interface IDataSecurityClient_v4_5_0_x
    {
        /// <summary>
        /// The language argument and the user name and password in Logon all default to null, so
        /// callers may leave them out.
        /// </summary>
        int SetLanguage(String lang=null);
        int Logon(string dsn, string userName=null, string password=null);
        int Logoff();
        bool IsAdmin();
        IDataSecurityAdmin_v4_5_0_x GetAdminInterface();
        int GetFeaturePermission(String feature, out bool run);
        int GetFolderPermission(int folderID, out bool view, out bool create, out bool modify, out bool del);
        int GetObjectTypePermission(String objectType, out bool view, out bool create, out bool modify, out bool del);
        bool CanIView(int folderID, string objectType);
        bool CanICreate(int folderID, string objectType);
        bool CanIModify(int folderID, string objectType);
        bool CanIDelete(int folderID, string objectType);
        int GetFolders([MarshalAs(UnmanagedType.LPArray)] out StructFolder_v4_5_0_x[] folders);
        int Refresh();
    }
}
