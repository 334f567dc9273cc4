/*
 * Keeps one ODBC connection, a cache of every users row and the logged-on user, and answers
 * permission questions from them. Open must come first, since every query goes through Command on
 * the current connection; it also fills the cache, and Logon then matches a name and password
 * against that cache. Permissions are read per call from the permissions table by the user's
 * group, with administrators getting every bit. The Edit and Delete methods write through
 * positional ODBC parameters, reload the cache and then invoke the matching callback with the row
 * id.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Windows.Forms;
using Selvera.SharedComponents.Interfaces;

namespace Selvera.SharedComponents.DataSecurity
{
	public delegate void GroupNewDelegate(int id);
	public delegate void GroupPropertiesDelegate(int id);
	public delegate void GroupDeleteDelegate(int id);
	public delegate void UserNewDelegate(int id);
	public delegate void UserPropertiesDelegate(int id);
	public delegate void UserDeleteDelegate(int id);

	internal class User
	{
		int id;
		string name;
		string password;
		bool admin;
		int groupId;

		/// <summary>
		/// Reads the columns in the order Initialize selects them; a NULL password stays null, a
		/// NULL group becomes 0 and any nonzero admin value means administrator.
		/// </summary>
		internal User(OdbcDataReader reader)
		{
			id = reader.GetInt32(0);
			name = reader.GetString(1);
			password = reader.IsDBNull(2) ? null : reader.GetString(2);
			admin = reader.GetInt32(3) != 0;
			groupId = reader.IsDBNull(4) ? 0 : reader.GetInt32(4);
		}

		internal int GetId()
		{
			return id;
		}

		internal string GetName()
		{
			return name;
		}

		internal string GetPassword()
		{
			return password;
		}

		internal bool IsAdmin()
		{
			return admin;
		}

		// 0 when the user belongs to no group.
		internal int GetGroupId()
		{
			return groupId;
		}
	}

	internal class Services
	{
		/// <summary>
		/// Unset callbacks stay null and are skipped by the ?. calls after each write.
		/// </summary>
		internal GroupNewDelegate GroupNewCallback;
		internal GroupPropertiesDelegate GroupPropertiesCallback;
		internal GroupDeleteDelegate GroupDeleteCallback;
		internal UserNewDelegate UserNewCallback;
		internal UserPropertiesDelegate UserPropertiesCallback;
		internal UserDeleteDelegate UserDeleteCallback;
		OdbcConnection connection;
		List<User> users = new List<User>();
		User user;

		internal void Open(string connectionString)
		{
			Close();
			connection = new OdbcConnection(connectionString);
			connection.Open();
			Initialize();
		}

		internal void Close()
		{
			connection?.Close();
			connection = null;
		}

		internal string GetConnectionString()
		{
			return connection?.ConnectionString;
		}

		internal void Initialize()
		{
			users = new List<User>();
			using (var reader = Command("SELECT id, name, password, admin, group_id FROM users ORDER BY id").ExecuteReader())
			{
				while (reader.Read()) users.Add(new User(reader));
			}
			// The logged-on user is re-pointed at the freshly read row with the same id, so edits
			// show through GetUser; it becomes null if that row is gone.
			user = user == null ? null : users.Find(u => u.GetId() == user.GetId());
		}

		internal void RefreshCache()
		{
			Initialize();
		}

		internal bool Logon(string connectionString, string userName, string password)
		{
			Open(connectionString);
			// Null and empty passwords compare equal, so a user stored with a NULL password logs
			// on with null or an empty string; names compare exactly, and the first match in id
			// order wins.
			user = users.Find(u => u.GetName() == userName && (u.GetPassword() ?? "") == (password ?? ""));
			// A failed match also closes the connection, so LoggedOn afterwards reports false.
			if (user == null) Logoff();
			return user != null;
		}

		internal void Logoff()
		{
			user = null;
			Close();
		}

		internal User GetUser()
		{
			return user;
		}

		internal List<User> GetUsers()
		{
			return users;
		}

		// The logged-on user's mask (View 1, Create 2, Modify 4, Delete 8) on a 'folder', 'type' or 'feature'.
		internal int GetPermission(string kind, string name)
		{
			return GetPermission(user, kind, name);
		}

		internal int GetPermission(string userName, string kind, string name)
		{
			return GetPermission(users.Find(u => u.GetName() == userName), kind, name);
		}

		internal int GetPermission(int folderId, string objectType)
		{
			// Both the folder mask and the object type mask must grant a bit: folder 3 and type 5
			// give 3 & 5 = 1, View only.
			return GetPermission("folder", folderId.ToString()) & GetPermission("type", objectType);
		}

		int GetPermission(User user, string kind, string name)
		{
			if (user == null) return 0;
			// An administrator gets 15, all four bits, without a query.
			if (user.IsAdmin()) return 15;
			// A user without a group queries group 0; no matching row makes ExecuteScalar return
			// null and the result 0.
			var permission = Command("SELECT permission FROM permissions WHERE group_id = ? AND kind = ? AND name = ?", user.GetGroupId(), kind, name).ExecuteScalar();
			return permission == null ? 0 : Convert.ToInt32(permission);
		}

		internal StructFolder_v4_5_0_x[] GetFolders()
		{
			var folders = new List<StructFolder_v4_5_0_x>();
			using (var reader = Command("SELECT parent_id, id, name FROM folders ORDER BY id").ExecuteReader())
			{
				while (reader.Read())
				{
					// Each folder's permission is the logged-on user's folder mask for its id as
					// text, cast to the enum.
					folders.Add(new StructFolder_v4_5_0_x { ParentId = reader.GetInt32(0), FolderId = reader.GetInt32(1), FolderName = reader.GetString(2),
						Permission = (EnumPermission_v4_5_0_x)GetPermission("folder", reader.GetInt32(1).ToString()) });
				}
			}
			return folders.ToArray();
		}

		internal Dictionary<int, string> GetGroups()
		{
			var groups = new Dictionary<int, string>();
			using (var reader = Command("SELECT id, name FROM groups ORDER BY id").ExecuteReader())
			{
				while (reader.Read()) groups.Add(reader.GetInt32(0), reader.GetString(1));
			}
			return groups;
		}

		internal int CreateUser(IWin32Window owner)
		{
			return EditUser(owner, null);
		}

		internal int ManageUsers(IWin32Window owner)
		{
			return new ListDialog(this, true).Run(owner);
		}

		internal int ManageGroups(IWin32Window owner)
		{
			return new ListDialog(this, false).Run(owner);
		}

		internal int ManageUsersAndGroups(IWin32Window owner)
		{
			return ManageUsers(owner) + ManageGroups(owner);
		}

		// Shows the user dialog for edited, or for a new user when it is null; returns the saved id, or 0.
		internal int EditUser(IWin32Window owner, User edited)
		{
			var dialog = new EditDialog(edited?.GetName(), GetGroups());
			if (edited != null) dialog.Fill(edited.GetPassword(), edited.IsAdmin(), edited.GetGroupId());
			if (dialog.ShowDialog(owner) != DialogResult.OK) return 0;
			var id = edited == null ? NewId("users") : edited.GetId();
			// Both statements take name, password, admin, group and then id, which is why the
			// INSERT lists id last: one argument list serves both.
			Command(edited == null ? "INSERT INTO users (name, password, admin, group_id, id) VALUES (?, ?, ?, ?, ?)" : "UPDATE users SET name = ?, password = ?, admin = ?, group_id = ? WHERE id = ?",
				dialog.name.Text, dialog.password.Text, dialog.admin.Checked ? 1 : 0, dialog.GetGroupId(), id).ExecuteNonQuery();
			// The cache is reloaded before the callback, so a callback already sees the saved row.
			RefreshCache();
			if (edited == null) UserNewCallback?.Invoke(id);
			else UserPropertiesCallback?.Invoke(id);
			return id;
		}

		// Shows the group dialog for the group id, or for a new group when id is 0; returns the saved id, or 0.
		internal int EditGroup(IWin32Window owner, int id, string name)
		{
			var dialog = new EditDialog(name, null);
			if (dialog.ShowDialog(owner) != DialogResult.OK) return 0;
			var saved = id == 0 ? NewId("groups") : id;
			Command(id == 0 ? "INSERT INTO groups (name, id) VALUES (?, ?)" : "UPDATE groups SET name = ? WHERE id = ?", dialog.name.Text, saved).ExecuteNonQuery();
			RefreshCache();
			if (id == 0) GroupNewCallback?.Invoke(saved);
			else GroupPropertiesCallback?.Invoke(saved);
			return saved;
		}

		internal void DeleteUser(int id)
		{
			Command("DELETE FROM users WHERE id = ?", id).ExecuteNonQuery();
			RefreshCache();
			UserDeleteCallback?.Invoke(id);
		}

		internal void DeleteGroup(int id)
		{
			// The group's permission rows and memberships go first, with members' group_id
			// becoming NULL (read back as 0), then the group row itself.
			Command("DELETE FROM permissions WHERE group_id = ?", id).ExecuteNonQuery();
			Command("UPDATE users SET group_id = NULL WHERE group_id = ?", id).ExecuteNonQuery();
			Command("DELETE FROM groups WHERE id = ?", id).ExecuteNonQuery();
			RefreshCache();
			GroupDeleteCallback?.Invoke(id);
		}

		int NewId(string table)
		{
			// The next id is the largest plus one, or 1 for an empty table; ids 1, 2 and 3 give 4.
			// The table name is inserted as text and is a literal from EditUser or EditGroup.
			return Convert.ToInt32(Command("SELECT COALESCE(MAX(id), 0) + 1 FROM " + table).ExecuteScalar());
		}

		OdbcCommand Command(string sql, params object[] values)
		{
			var command = new OdbcCommand(sql, connection);
			// ODBC parameters are positional, so the "?" name is ignored and values must follow
			// the order of the question marks; a null value becomes DBNull, SQL NULL.
			foreach (var value in values) command.Parameters.AddWithValue("?", value ?? DBNull.Value);
			return command;
		}
	}
}
