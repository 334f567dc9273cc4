/*
 * Exposes one Services instance to COM through several interface generations at once. The version
 * 3 members return plain booleans and enums. Their Ex twins wrap the same calls in Try, so an
 * exception comes back as an HRESULT in an out parameter and the other outputs get default values;
 * Ex2 opens and closes the connection without a logon. The version 4.5 members are explicit
 * implementations that mostly call the version 3 ones and return an int status. The user and
 * folder iterators keep a snapshot array and an index in fields, so GetNextUser and
 * GetNextUserFolder only walk what the matching iterator call last captured.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Selvera.SharedComponents.Interfaces
{
	[ComVisible(true)]
	[Guid("E610C8C7-F8A0-4520-8949-DE6F2245CF4D")]
	[ClassInterface(ClassInterfaceType.None)]
	public class DataSecurityClientServices : IPermission_v3_0_1_0, IPermissionEx_v3_0_1_0, IPermissionEx2_v3_0_1_0, IAdmin_v3_0_1_0, IDataSecurityClient_v4_5_0_x
	{
		/// <summary>
		/// Internal so the version 4.5 admin object can be handed the same instance;
		/// ComVisible(false) keeps it out of the COM interface.
		/// </summary>
		[ComVisible(false)]
		internal DataSecurity.Services services = new DataSecurity.Services();
		/// <summary>
		/// Empty until the iterator call, so a GetNext call before it returns false at once.
		/// </summary>
		StructUser_v3_0_1_0[] iteratedUsers = new StructUser_v3_0_1_0[0];
		StructFolder_v3_0_1_0[] iteratedFolders = new StructFolder_v3_0_1_0[0];
		int userIndex;
		int folderIndex;

		public bool Logon(EnumDBType_v3_0_1_0 dbType, string connectionStr, string user, string password)
		{
			return services.Logon(connectionStr, user, password);
		}

		public bool LoggedOn(EnumDBType_v3_0_1_0 dbType, string connectionStr, out string loginUser)
		{
			// A name only when someone is logged on and the open connection's string equals the
			// argument exactly; the test's "DSN=Other" yields null and false.
			loginUser = services.GetUser() != null && services.GetConnectionString() == connectionStr ? services.GetUser().GetName() : null;
			return loginUser != null;
		}

		public void Logoff()
		{
			services.Logoff();
		}

		public IAdmin_v3_0_1_0 GetAdminInterface()
		{
			// Administrators get this same object as the admin interface; anyone else, or nobody
			// logged on, gets null.
			return IsAdministrator() ? this : null;
		}

		public bool IsAdministrator()
		{
			// The == true comparison turns the null of no logged-on user into false.
			return services.GetUser()?.IsAdmin() == true;
		}

		public EnumPermissionRequest_v3_0_1_0 CanICreate(int parentFolderID, string objectType)
		{
			return Request(parentFolderID, objectType, EnumPermission_v4_5_0_x.Create);
		}

		public EnumPermissionRequest_v3_0_1_0 CanIModify(int parentFolderID, string objectType)
		{
			return Request(parentFolderID, objectType, EnumPermission_v4_5_0_x.Modify);
		}

		public EnumPermissionRequest_v3_0_1_0 CanIDelete(int parentFolderID, string objectType)
		{
			return Request(parentFolderID, objectType, EnumPermission_v4_5_0_x.Delete);
		}

		public void GetObjectTypePermission(string objectType, out bool view, out bool create, out bool modify, out bool del)
		{
			Flags(services.GetPermission("type", objectType), out view, out create, out modify, out del);
		}

		public void GetPermission(int parentFolderID, string objectType, out bool view, out bool create, out bool modify, out bool del)
		{
			Flags(services.GetPermission(parentFolderID, objectType), out view, out create, out modify, out del);
		}

		public void GetFolderPermission(int parentFolderID, out bool view, out bool create, out bool modify, out bool del)
		{
			// The folder id is turned into text because the permissions table keys folders by its
			// name column.
			Flags(services.GetPermission("folder", parentFolderID.ToString()), out view, out create, out modify, out del);
		}

		public void GetFolderPermission(string userName, int parentFolderID, out bool view, out bool create, out bool modify, out bool del)
		{
			// Checks the named user rather than the logged-on one; an unknown name gives all four
			// flags false.
			Flags(services.GetPermission(userName, "folder", parentFolderID.ToString()), out view, out create, out modify, out del);
		}

		public void GetUsers([MarshalAs(UnmanagedType.LPArray)] out StructUser_v3_0_1_0[] users, out int size)
		{
			users = services.GetUsers().Select(u => new StructUser_v3_0_1_0 { userId = u.GetId(), userName = u.GetName(), password = u.GetPassword(), isAdmin = u.IsAdmin() }).ToArray();
			size = users.Length;
		}

		public void GetUsersIterator()
		{
			int size;
			// Takes a fresh snapshot of the cache and restarts at the first user; rows changed
			// later are not seen until this runs again.
			GetUsers(out iteratedUsers, out size);
			userIndex = 0;
		}

		public bool GetNextUser(out int userId, out String userName, out String password, out bool isAdministrator)
		{
			var found = userIndex < iteratedUsers.Length;
			// Past the end the outputs come from a default struct: 0, nulls and false.
			var user = found ? iteratedUsers[userIndex++] : new StructUser_v3_0_1_0();
			userId = user.userId;
			userName = user.userName;
			password = user.password;
			isAdministrator = user.isAdmin;
			return found;
		}

		public void GetUserFolders([MarshalAs(UnmanagedType.LPArray)] out StructFolder_v3_0_1_0[] folders, out int size)
		{
			// The version 4.5 permission value is carried into the version 3 folder enum
			// unchanged, as the test's View | Create shows.
			folders = services.GetFolders().Select(f => new StructFolder_v3_0_1_0 { ParentId = f.ParentId, FolderId = f.FolderId, FolderName = f.FolderName, Permission = (EnumFolderPermission_v3_0_1_0)f.Permission }).ToArray();
			size = folders.Length;
		}

		public void GetUserFolderIterator()
		{
			int size;
			GetUserFolders(out iteratedFolders, out size);
			folderIndex = 0;
		}

		public bool GetNextUserFolder(out int parentId, out int folderId, out String folderName, out EnumFolderPermission_v3_0_1_0 permission)
		{
			var found = folderIndex < iteratedFolders.Length;
			var folder = found ? iteratedFolders[folderIndex++] : new StructFolder_v3_0_1_0();
			parentId = folder.ParentId;
			folderId = folder.FolderId;
			folderName = folder.FolderName;
			permission = folder.Permission;
			return found;
		}

		public void Refresh()
		{
			services.RefreshCache();
		}

		EnumPermissionRequest_v3_0_1_0 Request(int folderId, string objectType, EnumPermission_v4_5_0_x permission)
		{
			return Can(folderId, objectType, permission) ? EnumPermissionRequest_v3_0_1_0.Granted : EnumPermissionRequest_v3_0_1_0.Denied;
		}

		bool Can(int folderId, string objectType, EnumPermission_v4_5_0_x permission)
		{
			// The permission is granted if any bit of the requested flag is set in the combined
			// folder and type mask.
			return (services.GetPermission(folderId, objectType) & (int)permission) != 0;
		}

		static void Flags(int mask, out bool view, out bool create, out bool modify, out bool del)
		{
			// Splits a mask into the four flags; 5 gives view and modify, 15 gives all.
			view = (mask & (int)EnumPermission_v4_5_0_x.View) != 0;
			create = (mask & (int)EnumPermission_v4_5_0_x.Create) != 0;
			modify = (mask & (int)EnumPermission_v4_5_0_x.Modify) != 0;
			del = (mask & (int)EnumPermission_v4_5_0_x.Delete) != 0;
		}

		// For the Ex members: hresult is 0, or the exception's HRESULT.
		static T Try<T>(Func<T> func, out int hresult)
		{
			try
			{
				hresult = 0;
				return func();
			}
			catch (Exception ex)
			{
				hresult = ex.GetHResult();
				return default(T);
			}
		}

		/// <summary>
		/// For Ex members with no result, the returned value is just the HRESULT, 0 on success.
		/// </summary>
		static int Try(Action action)
		{
			int hresult;
			Try(() => { action(); return 0; }, out hresult);
			return hresult;
		}

		void IPermissionEx_v3_0_1_0.Logon(out bool returnVal, EnumDBType_v3_0_1_0 dbType, string connectionStr, string user, string password, out int hresult)
		{
			returnVal = Try(() => Logon(dbType, connectionStr, user, password), out hresult);
		}

		void IPermissionEx_v3_0_1_0.LoggedOn(out bool returnVal, EnumDBType_v3_0_1_0 dbType, string connectionStr, out string loginUser, out int hresult)
		{
			string name = null;
			// A lambda cannot capture an out parameter, so the name goes through a local and is
			// copied afterwards; on failure it stays null.
			returnVal = Try(() => LoggedOn(dbType, connectionStr, out name), out hresult);
			loginUser = name;
		}

		void IPermissionEx_v3_0_1_0.Logoff(out int hresult)
		{
			hresult = Try(Logoff);
		}

		void IPermissionEx_v3_0_1_0.GetAdminInterface(out IAdmin_v3_0_1_0 returnVal, out int hresult)
		{
			returnVal = Try(GetAdminInterface, out hresult);
		}

		void IPermissionEx_v3_0_1_0.IsAdministrator(out bool returnVal, out int hresult)
		{
			returnVal = Try(IsAdministrator, out hresult);
		}

		void IPermissionEx_v3_0_1_0.CanICreate(out EnumPermissionRequest_v3_0_1_0 returnVal, int parentFolderID, string objectType, out int hresult)
		{
			returnVal = Try(() => CanICreate(parentFolderID, objectType), out hresult);
		}

		void IPermissionEx_v3_0_1_0.CanIModify(out EnumPermissionRequest_v3_0_1_0 returnVal, int parentFolderID, string objectType, out int hresult)
		{
			returnVal = Try(() => CanIModify(parentFolderID, objectType), out hresult);
		}

		void IPermissionEx_v3_0_1_0.CanIDelete(out EnumPermissionRequest_v3_0_1_0 returnVal, int parentFolderID, string objectType, out int hresult)
		{
			returnVal = Try(() => CanIDelete(parentFolderID, objectType), out hresult);
		}

		void IPermissionEx_v3_0_1_0.GetObjectTypePermission(string objectType, out bool view, out bool create, out bool modify, out bool del, out int hresult)
		{
			// On an exception Try returns 0, so all four flags come back false.
			Flags(Try(() => services.GetPermission("type", objectType), out hresult), out view, out create, out modify, out del);
		}

		void IPermissionEx_v3_0_1_0.GetPermission(int parentFolderID, string objectType, out bool view, out bool create, out bool modify, out bool del, out int hresult)
		{
			Flags(Try(() => services.GetPermission(parentFolderID, objectType), out hresult), out view, out create, out modify, out del);
		}

		void IPermissionEx_v3_0_1_0.GetFolderPermission(int parentFolderID, out bool view, out bool create, out bool modify, out bool del, out int hresult)
		{
			Flags(Try(() => services.GetPermission("folder", parentFolderID.ToString()), out hresult), out view, out create, out modify, out del);
		}

		void IPermissionEx_v3_0_1_0.GetFolderPermission(string userName, int parentFolderID, out bool view, out bool create, out bool modify, out bool del, out int hresult)
		{
			Flags(Try(() => services.GetPermission(userName, "folder", parentFolderID.ToString()), out hresult), out view, out create, out modify, out del);
		}

		void IPermissionEx_v3_0_1_0.GetUsersIterator(out int hresult)
		{
			hresult = Try(GetUsersIterator);
		}

		void IPermissionEx_v3_0_1_0.GetNextUser(out bool returnVal, out int userId, out String userName, out String password, out bool isAdministrator, out int hresult)
		{
			var user = new StructUser_v3_0_1_0();
			// The lambda writes into a local struct's fields because it cannot capture the out
			// parameters, which are then copied from it; after an exception they keep their
			// defaults.
			returnVal = Try(() => GetNextUser(out user.userId, out user.userName, out user.password, out user.isAdmin), out hresult);
			userId = user.userId;
			userName = user.userName;
			password = user.password;
			isAdministrator = user.isAdmin;
		}

		void IPermissionEx_v3_0_1_0.GetUserFolderIterator(out int hresult)
		{
			hresult = Try(GetUserFolderIterator);
		}

		void IPermissionEx_v3_0_1_0.GetNextUserFolder(out bool returnVal, out int parentId, out int folderId, out String folderName, out EnumFolderPermission_v3_0_1_0 permission, out int hresult)
		{
			var folder = new StructFolder_v3_0_1_0();
			returnVal = Try(() => GetNextUserFolder(out folder.ParentId, out folder.FolderId, out folder.FolderName, out folder.Permission), out hresult);
			parentId = folder.ParentId;
			folderId = folder.FolderId;
			folderName = folder.FolderName;
			permission = folder.Permission;
		}

		void IPermissionEx_v3_0_1_0.Refresh(out int hresult)
		{
			hresult = Try(Refresh);
		}

		void IPermissionEx2_v3_0_1_0.Initialize(out bool returnVal, EnumDBType_v3_0_1_0 dbType, string connectionStr, out int hresult)
		{
			// Opens the connection and loads the user cache without logging anyone on; returnVal
			// is true, or false when the open throws.
			returnVal = Try(() => { services.Open(connectionStr); return true; }, out hresult);
		}

		void IPermissionEx2_v3_0_1_0.Finalize(out int hresult)
		{
			hresult = Try(services.Close);
		}

		int IDataSecurityClient_v4_5_0_x.SetLanguage(String lang)
		{
			// A null language falls back to the installed UI culture; both cultures change only on
			// the calling thread.
			var culture = lang == null ? CultureInfo.InstalledUICulture : CultureInfo.CreateSpecificCulture(lang);
			Thread.CurrentThread.CurrentCulture = culture;
			Thread.CurrentThread.CurrentUICulture = culture;
			return 0;
		}

		int IDataSecurityClient_v4_5_0_x.Logon(string dsn, string userName, string password)
		{
			// The DSN is wrapped as "DSN=" plus its name, and a null user name falls back to
			// Environment.UserName; 0 means logged on, 1 refused.
			return services.Logon("DSN=" + dsn, userName ?? Environment.UserName, password) ? 0 : 1;
		}

		int IDataSecurityClient_v4_5_0_x.Logoff()
		{
			Logoff();
			return 0;
		}

		bool IDataSecurityClient_v4_5_0_x.IsAdmin()
		{
			return IsAdministrator();
		}

		IDataSecurityAdmin_v4_5_0_x IDataSecurityClient_v4_5_0_x.GetAdminInterface()
		{
			// A new admin object that shares this Services instance, so it works on the same
			// connection, cache and logged-on user.
			return IsAdministrator() ? new DataSecurityAdminServices { services = services } : null;
		}

		int IDataSecurityClient_v4_5_0_x.GetFeaturePermission(String feature, out bool run)
		{
			// Any nonzero mask allows running the feature, so an administrator's 15 always does.
			run = services.GetPermission("feature", feature) != 0;
			return 0;
		}

		int IDataSecurityClient_v4_5_0_x.GetFolderPermission(int folderID, out bool view, out bool create, out bool modify, out bool del)
		{
			GetFolderPermission(folderID, out view, out create, out modify, out del);
			return 0;
		}

		int IDataSecurityClient_v4_5_0_x.GetObjectTypePermission(String objectType, out bool view, out bool create, out bool modify, out bool del)
		{
			GetObjectTypePermission(objectType, out view, out create, out modify, out del);
			return 0;
		}

		bool IDataSecurityClient_v4_5_0_x.CanIView(int folderID, string objectType)
		{
			return Can(folderID, objectType, EnumPermission_v4_5_0_x.View);
		}

		bool IDataSecurityClient_v4_5_0_x.CanICreate(int folderID, string objectType)
		{
			return Can(folderID, objectType, EnumPermission_v4_5_0_x.Create);
		}

		bool IDataSecurityClient_v4_5_0_x.CanIModify(int folderID, string objectType)
		{
			return Can(folderID, objectType, EnumPermission_v4_5_0_x.Modify);
		}

		bool IDataSecurityClient_v4_5_0_x.CanIDelete(int folderID, string objectType)
		{
			return Can(folderID, objectType, EnumPermission_v4_5_0_x.Delete);
		}

		int IDataSecurityClient_v4_5_0_x.GetFolders([MarshalAs(UnmanagedType.LPArray)] out StructFolder_v4_5_0_x[] folders)
		{
			folders = services.GetFolders();
			// The return value is the folder count rather than a status.
			return folders.Length;
		}

		int IDataSecurityClient_v4_5_0_x.Refresh()
		{
			Refresh();
			return 0;
		}
	}
}
