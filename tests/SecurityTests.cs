/*
 * xUnit builds a new instance for each test, so every test gets its own temporary SQLite database,
 * reached through the SQLite3 ODBC driver. Each database is created from Security.sql and seeded
 * with one group, three users, two folders and three permission rows. The tests drive
 * DataSecurityClientServices through its version 3, Ex, Ex2 and version 4.5 interfaces and check
 * results against those seed rows. Dialog tests schedule their clicks with OnDialog before the
 * call that shows a modal form.
 */
using System;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Selvera.SharedComponents.DataSecurity;
using Selvera.SharedComponents.Interfaces;
using Xunit;

public class SecurityTests
{
	const EnumDBType_v3_0_1_0 Odbc = EnumDBType_v3_0_1_0.Odbc;
	string path = Path.GetTempFileName();
	string connection;
	DataSecurityClientServices client = new DataSecurityClientServices();

	public SecurityTests()
	{
		// Seed: Editors is group 1; admin is an administrator, ed belongs to Editors, and guest
		// has no password and no group. Editors get mask 3 on folder 1, 5 on type Report and 1 on
		// feature Export, and folder 2 has no row.
		connection = "Driver=SQLite3;Database=" + path;
		Execute(File.ReadAllText("Security.sql") + "INSERT INTO groups VALUES (1, 'Editors'); INSERT INTO users VALUES (1, 'admin', 'secret', 1, NULL), (2, 'ed', 'pw', 0, 1), (3, 'guest', NULL, 0, NULL);"
			+ "INSERT INTO folders VALUES (1, 0, 'Root'), (2, 1, 'Docs'); INSERT INTO permissions VALUES (1, 'folder', '1', 3), (1, 'type', 'Report', 5), (1, 'feature', 'Export', 1)");
	}

	object Execute(string sql)
	{
		using (var db = new OdbcConnection(connection))
		{
			db.Open();
			// Each nonblank statement between semicolons runs on its own, and the result of the
			// last one is returned, which the count query relies on.
			return sql.Split(';').Where(s => s.Trim() != "").Select(s => new OdbcCommand(s, db).ExecuteScalar()).Last();
		}
	}

	[Fact]
	public void LogonChecksThePasswordAndLoggedOnNamesTheUser()
	{
		string name;
		Assert.False(client.Logon(Odbc, connection, "ed", "wrong"));
		Assert.False(client.LoggedOn(Odbc, connection, out name));
		// A NULL stored password matches a null one.
		Assert.True(client.Logon(Odbc, connection, "guest", null));
		Assert.True(client.Logon(Odbc, connection, "ed", "pw"));
		Assert.True(client.LoggedOn(Odbc, connection, out name));
		Assert.Equal("ed", name);
		// The name is only reported for the same connection string.
		Assert.False(client.LoggedOn(Odbc, "DSN=Other", out name));
	}

	[Fact]
	public void LogonThroughADsn()
	{
		var ini = Path.GetTempFileName();
		File.WriteAllText(ini, "[Test]\nDriver=SQLite3\nDatabase=" + path + "\n");
		// ODBCINI points the ODBC driver manager at a temporary ini file defining a data source
		// named Test over the same database.
		Environment.SetEnvironmentVariable("ODBCINI", ini);
		IDataSecurityClient_v4_5_0_x v45 = client;
		Assert.Equal(1, v45.Logon("Test", "ed", "wrong"));
		Assert.Equal(0, v45.Logon("Test", "ed", "pw"));
	}

	[Fact]
	public void PermissionRules()
	{
		IDataSecurityClient_v4_5_0_x v45 = client;
		bool view, create, modify, del, run;
		Assert.Equal(EnumPermissionRequest_v3_0_1_0.Denied, client.CanIDelete(1, "Report"));
		client.Logon(Odbc, connection, "ed", "pw");
		client.GetFolderPermission(1, out view, out create, out modify, out del);
		// The folder 1 mask of 3 gives view and create.
		Assert.Equal(new[] { true, true, false, false }, new[] { view, create, modify, del });
		client.GetObjectTypePermission("Report", out view, out create, out modify, out del);
		Assert.Equal(new[] { true, false, true, false }, new[] { view, create, modify, del });
		// Create needs the bit in both masks: 3 & 5 = 1 lacks Create, while View survives.
		Assert.Equal(EnumPermissionRequest_v3_0_1_0.Denied, client.CanICreate(1, "Report"));
		Assert.True(v45.CanIView(1, "Report"));
		v45.GetFeaturePermission("Export", out run);
		Assert.True(run);
		// The named-user overload checks admin, who gets 15, while ed stays logged on.
		client.GetFolderPermission("admin", 2, out view, out create, out modify, out del);
		Assert.True(del);
		client.Logon(Odbc, connection, "admin", "secret");
		Assert.Equal(EnumPermissionRequest_v3_0_1_0.Granted, client.CanIDelete(2, "Anything"));
	}

	[Fact]
	public void IteratorsListUsersAndFoldersAndRefreshReloads()
	{
		bool ok, admin;
		int hresult, id, parent;
		string name, password, names = "";
		EnumFolderPermission_v3_0_1_0 permission;
		((IPermissionEx2_v3_0_1_0)client).Initialize(out ok, Odbc, connection, out hresult);
		// Initialize opened the connection and cache without a logon, which is enough for the user
		// iterator.
		client.GetUsersIterator();
		while (client.GetNextUser(out id, out name, out password, out admin)) names += name + password + " ";
		Assert.Equal("adminsecret edpw guest ", names);
		client.Logon(Odbc, connection, "ed", "pw");
		client.GetUserFolderIterator();
		Assert.True(client.GetNextUserFolder(out parent, out id, out name, out permission));
		Assert.Equal(EnumFolderPermission_v3_0_1_0.View | EnumFolderPermission_v3_0_1_0.Create, permission);
		Assert.True(client.GetNextUserFolder(out parent, out id, out name, out permission));
		// Docs has no permission row, so its mask is 0, shown as None.
		Assert.Equal("1 2 Docs None", parent + " " + id + " " + name + " " + permission);
		Assert.False(client.GetNextUserFolder(out parent, out id, out name, out permission));
		Execute("INSERT INTO users VALUES (4, 'new', NULL, 0, NULL)");
		// Refresh rereads the users table, so the row inserted behind the cache appears as the
		// fourth user.
		client.Refresh();
		StructUser_v3_0_1_0[] users;
		client.GetUsers(out users, out id);
		Assert.Equal("new", users[3].userName);
	}

	[Fact]
	public void AdminInterfaceIsRefusedToOthers()
	{
		client.Logon(Odbc, connection, "ed", "pw");
		Assert.Null(client.GetAdminInterface());
		Assert.Null(((IDataSecurityClient_v4_5_0_x)client).GetAdminInterface());
		Assert.False(((IDataSecurityAdmin_v3_0_1_0)new DataSecurityAdminServices()).ManageUser(client, "en", true, false));
	}

	[Fact]
	public void ExMemberGivesTheHResultOfAFailedOpen()
	{
		bool ok;
		int hresult;
		((IPermissionEx_v3_0_1_0)client).Logon(out ok, Odbc, "Driver=Missing", "ed", "pw", out hresult);
		// The missing driver makes the open throw, so Try gives false along with the exception's
		// HRESULT.
		Assert.False(ok);
		Assert.NotEqual(0, hresult);
	}

	void OnDialog(Action<Form> act)
	{
		// A WinForms timer ticks on the UI thread's message loop, which ShowDialog keeps running,
		// so the action runs against the open dialog, taken as the last form opened; stopping
		// first makes it fire once.
		var timer = new Timer { Interval = 300, Enabled = true };
		timer.Tick += (sender, e) =>
		{
			timer.Stop();
			act(Application.OpenForms[Application.OpenForms.Count - 1]);
		};
	}

	[Fact]
	public unsafe void NewUserDialogSavesTheUserAndCallsBack()
	{
		client.Logon(Odbc, connection, "admin", "secret");
		var admin = ((IDataSecurityClient_v4_5_0_x)client).GetAdminInterface();
		var added = 0;
		UserNewDelegate callback = id => added = id;
		admin.UserNew = Marshal.GetFunctionPointerForDelegate(callback).ToPointer();
		OnDialog(form =>
		{
			form.Controls.OfType<TextBox>().First().Text = "carol";
			((Button)form.AcceptButton).PerformClick();
		});
		Assert.True(((IDataSecurityAdmin_v3_0_1_0)new DataSecurityAdminServices()).ManageUser(client, "en", true, false));
		StructUser_v4_5_0_x[] users;
		Assert.Equal(4, admin.GetUsers(out users));
		// NewId gave 4, the largest id 3 plus one, and the UserNew callback received that id.
		Assert.Equal("4 carol", added + " " + users[3].UserName);
	}

	[Fact]
	public void DeletingAGroupDropsItsPermissionsAndMembers()
	{
		client.Logon(Odbc, connection, "admin", "secret");
		var admin = ((IDataSecurityClient_v4_5_0_x)client).GetAdminInterface();
		OnDialog(form =>
		{
			form.Controls.OfType<ListBox>().First().SelectedIndex = 0;
			form.Controls.OfType<Button>().First(b => b.Text == "Delete").PerformClick();
			form.Close();
		});
		Assert.Equal(1, admin.ManageGroups());
		// Deleting the first listed group, Editors, counts one change and must leave no permission
		// rows and no user with a group.
		Assert.Equal(0, Convert.ToInt32(Execute("SELECT (SELECT COUNT(*) FROM permissions) + (SELECT COUNT(group_id) FROM users)")));
	}
}
