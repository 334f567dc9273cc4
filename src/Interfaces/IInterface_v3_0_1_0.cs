/*
 * Declares the COM-visible permission contracts, records and enums for 3.0.1.0.
 * IPermission_v3_0_1_0 returns its results directly. IPermissionEx_v3_0_1_0 mirrors most of the
 * same calls, but moves every result into out parameters and ends each signature with an out int
 * hresult. User and folder listings come as a start call followed by GetNext calls, and each
 * GetNext call yields one record's fields plus a bool. IPermission_v3_0_1_0 also offers array
 * forms built on StructUser_v3_0_1_0 and StructFolder_v3_0_1_0.
 */
using System;
using System.Runtime.InteropServices;


namespace Selvera.SharedComponents.Interfaces
{
	[ComVisible(true)]
	[GuidAttribute("7ED742E7-E3FB-346A-9A8E-55B596FC32FA")]
	public interface IPermissionEx_v3_0_1_0
	{
		/// <summary>
		/// returnVal carries the bool that IPermission_v3_0_1_0.Logon returns directly, and the
		/// status comes back separately through hresult.
		/// </summary>
		void Logon(out bool returnVal, EnumDBType_v3_0_1_0 dbType, string connectionStr, string user, string password, out int hresult);
		void LoggedOn(out bool returnVal, EnumDBType_v3_0_1_0 dbType, string connectionStr, out string loginUser, out int hresult);
		void Logoff(out int hresult);
		void GetAdminInterface(out IAdmin_v3_0_1_0 returnVal, out int hresult);
		void IsAdministrator(out bool returnVal, out int hresult);

		//security methods for a folder and an object type pair
		void CanICreate(out EnumPermissionRequest_v3_0_1_0 returnVal, int parentFolderID, string objectType, out int hresult);
		void CanIModify(out EnumPermissionRequest_v3_0_1_0 returnVal, int parentFolderID, string objectType, out int hresult);
		void CanIDelete(out EnumPermissionRequest_v3_0_1_0 returnVal, int parentFolderID, string objectType, out int hresult);

		//security methods to get the user's permission from pass parameters
		void GetObjectTypePermission(string objectType, out bool view, out bool create, out bool modify, out bool del, out int hresult);
		void GetPermission(int parentFolderID, string objectType, out bool view, out bool create, out bool modify, out bool del, out int hresult);
		void GetFolderPermission(int parentFolderID, out bool view, out bool create, out bool modify, out bool del, out int hresult);
		/// <summary>
		/// This overload differs from the previous one only by the leading userName string, and the
		/// compiler picks between them by argument types.
		/// </summary>
		void GetFolderPermission(string userName, int parentFolderID, out bool view, out bool create, out bool modify, out bool del, out int hresult);

		//functions to return the users setup
		void GetUsersIterator(out int hresult);
		/// <summary>
		/// The out fields match StructUser_v3_0_1_0 one for one, including the password.
		/// </summary>
		void GetNextUser(out bool returnVal, out int userId, out String userName, out String password, out bool isAdministrator, out int hresult);

		//functions to return the user's folder permission
		void GetUserFolderIterator(out int hresult);
		/// <summary>
		/// The permission comes as EnumFolderPermission_v3_0_1_0 flags, so a single value can hold
		/// several rights at once.
		/// </summary>
		void GetNextUserFolder(out bool returnVal, out int parentId, out int folderId, out String folderName, out EnumFolderPermission_v3_0_1_0 permission, out int hresult);
		void Refresh(out int hresult);

	}

	[ComVisible(true)]
	[GuidAttribute("97AA9F97-6AF9-39E2-803B-305373604E41")]
	public interface IPermission_v3_0_1_0
	{
		bool Logon(EnumDBType_v3_0_1_0 dbType, string connectionStr, string user, string password);
		bool LoggedOn(EnumDBType_v3_0_1_0 dbType, string connectionStr, out string loginUser);
		void Logoff();
		IAdmin_v3_0_1_0 GetAdminInterface();
		bool IsAdministrator();

		//security methods for a folder and an object type pair
		EnumPermissionRequest_v3_0_1_0 CanICreate(int parentFolderID, string objectType);
		EnumPermissionRequest_v3_0_1_0 CanIModify(int parentFolderID, string objectType);
		EnumPermissionRequest_v3_0_1_0 CanIDelete(int parentFolderID, string objectType);

		//security methods to get the user's permission from pass parameters
		void GetObjectTypePermission(string objectType, out bool view, out bool create, out bool modify, out bool del);
		void GetPermission(int parentFolderID, string objectType, out bool view, out bool create, out bool modify, out bool del);
		void GetFolderPermission(int parentFolderID, out bool view, out bool create, out bool modify, out bool del);
		void GetFolderPermission(string userName, int parentFolderID, out bool view, out bool create, out bool modify, out bool del);

		//function to get the users structure information
		void GetUsers([MarshalAs(UnmanagedType.LPArray)] out StructUser_v3_0_1_0[] users, out int size);

		//functions to return the users setup
		void GetUsersIterator();
		bool GetNextUser(out int userId, out String userName, out String password, out bool isAdministrator);

		//functions to return the user's folder permission
		void GetUserFolders([MarshalAs(UnmanagedType.LPArray)] out StructFolder_v3_0_1_0[] folders, out int size);
		void GetUserFolderIterator();
		bool GetNextUserFolder(out int parentId, out int folderId, out String folderName, out EnumFolderPermission_v3_0_1_0 permission);
		void Refresh();
	}



	/// <summary>
	/// Holds one user entry for GetUsers; its fields mirror the outputs of GetNextUser.
	/// </summary>
	[ComVisible(true)]
	[GuidAttribute("B6FC437A-DCA8-30CB-A6B9-272F4F07F2A3")]
	public struct StructUser_v3_0_1_0
	{
		public int userId;
		public String userName;
		public String password;
		public bool isAdmin;
	}

	[ComVisible(true)]
	[GuidAttribute("1BEE105D-2085-3AC8-8B3B-8E6577BDB180")]
	public struct StructFolder_v3_0_1_0
	{
		public int ParentId;
		public int FolderId;
		public String FolderName;
		/// <summary>
		/// This is a flag combination; for example, View | Modify gives 1 + 4 = 5.
		/// </summary>
		public EnumFolderPermission_v3_0_1_0 Permission;
	}

    /// <summary>
    /// Adds an Initialize call that takes the database type and connection string, and a matching
    /// Finalize call, each reporting through hresult.
    /// </summary>
    [ComVisible(true)]
	[GuidAttribute("FFD54214-A14C-314B-895E-FD482FD4125F")]
	public interface IPermissionEx2_v3_0_1_0
	{
		void Initialize(out bool returnVal, EnumDBType_v3_0_1_0 dbType, string connectionStr, out int hresult);
		void Finalize(out int hresult);
	}

	/// <summary>
	/// Declares no members; it serves only as the typed handle that GetAdminInterface returns and
	/// ManageUser accepts.
	/// </summary>
	[ComVisible(true)]
	[GuidAttribute("3C75FF1E-A949-44FE-A255-B074E1D23FB7")]
	public interface IAdmin_v3_0_1_0
	{
	}

	[ComVisible(true)]
	[GuidAttribute("24AF9062-6DDF-445B-963A-452570223481")]
	public interface IDataSecurityAdmin_v3_0_1_0
	{
		/// <summary>
		/// Takes the handle obtained from GetAdminInterface, along with a culture string and two
		/// option flags.
		/// </summary>
		bool ManageUser(IAdmin_v3_0_1_0 iAdmin, string culture, bool startNewUser, bool passwordRequired);
	}

	/// <summary>
	/// The connection string is an ODBC connection string.
	/// </summary>
	[ComVisible(true)]
	[GuidAttribute("F0CA9952-54AA-4E97-BE43-8F6D3DDB06A0")]
	public enum EnumDBType_v3_0_1_0
	{
		/// <summary>
		/// This is the only member, with value 0, so default(EnumDBType_v3_0_1_0) is Odbc.
		/// </summary>
		Odbc
	}

	[ComVisible(true)]
	[GuidAttribute("DF11C204-C2E2-4FC1-A6E2-7D5C27AF3489")]
	public enum EnumPermissionRequest_v3_0_1_0
	{
		/// <summary>
		/// Denied is 0 and Granted is 1, so an unset or default value reads as Denied.
		/// </summary>
		Denied,
		Granted
	}

	/// <summary>
	/// Each right is a separate power of two, so rights combine bitwise; all four together give 15,
	/// and None is 0.
	/// </summary>
	[Flags]
	[ComVisible(true)]
	[GuidAttribute("1840FF34-E20F-4081-AC5E-D218B9EBBDC1")]
	public enum EnumFolderPermission_v3_0_1_0
	{
		None = 0,
		View = 1,
		Create = 2,
		Modify = 4,
		Delete = 8
	}
}
