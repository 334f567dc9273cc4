/*
 * Logs on through the version 4.5 client interface with a DSN, user name and password taken from
 * the command line. It prints every folder with its permission, and for an administrator it plugs
 * console callbacks into the admin interface before calling ManageUsers and ManageGroups.
 */
using System;
using System.Runtime.InteropServices;
using Selvera.SharedComponents.DataSecurity;
using Selvera.SharedComponents.Interfaces;

// The host's part: Example DSN USER PASSWORD.
static class Program
{
	[STAThread]
	static unsafe int Main(string[] args)
	{
		IDataSecurityClient_v4_5_0_x client = new DataSecurityClientServices();
		// Logon returns 0 on success and 1 when no user matches; a refused logon has already
		// closed its connection.
		if (client.Logon(args[0], args[1], args[2]) != 0)
		{
			Console.WriteLine("Logon refused.");
			return 1;
		}
		StructFolder_v4_5_0_x[] folders;
		client.GetFolders(out folders);
		foreach (var folder in folders) Console.WriteLine(folder.FolderName + ": " + folder.Permission);
		var admin = client.GetAdminInterface();
		if (admin != null)
		{
			admin.UserNew = Pointer(new UserNewDelegate(id => Console.WriteLine("User added: " + id)));
			admin.UserProperties = Pointer(new UserPropertiesDelegate(id => Console.WriteLine("User changed: " + id)));
			admin.UserDelete = Pointer(new UserDeleteDelegate(id => Console.WriteLine("User deleted: " + id)));
			admin.GroupNew = Pointer(new GroupNewDelegate(id => Console.WriteLine("Group added: " + id)));
			admin.GroupProperties = Pointer(new GroupPropertiesDelegate(id => Console.WriteLine("Group changed: " + id)));
			admin.GroupDelete = Pointer(new GroupDeleteDelegate(id => Console.WriteLine("Group deleted: " + id)));
			admin.ManageUsers();
			admin.ManageGroups();
		}
		client.Logoff();
		return 0;
	}

	/// <summary>
	/// The admin interface's callback slots take raw pointers, so each lambda goes through
	/// Marshal.GetFunctionPointerForDelegate.
	/// </summary>
	static unsafe void* Pointer(Delegate callback)
	{
		return Marshal.GetFunctionPointerForDelegate(callback).ToPointer();
	}
}
