/*
 * EditDialog builds its form in code, stacking one labelled row per Add call and placing OK and
 * Cancel under the last row; callers read the name, password, admin box and GetGroupId after
 * ShowDialog returns OK. ListDialog shows the users or the groups from Services and keeps the row
 * ids alongside the list items. It sends New, Properties and Delete to the matching Services
 * methods, reloads after each action and counts the ones that saved something, which Run returns
 * once the form closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Selvera.SharedComponents.DataSecurity
{
	// The user dialog (name, password, administrator, group), or the group dialog (name) when no groups are given.
	internal class EditDialog : Form
	{
		internal TextBox name = new TextBox();
		internal TextBox password = new TextBox { UseSystemPasswordChar = true };
		internal CheckBox admin = new CheckBox { Text = "Administrator" };
		ComboBox group = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
		/// <summary>
		/// Parallel to the combo items: index 0 is the blank entry standing for no group (id 0),
		/// and index i + 1 holds the id of the i-th group name, since a Dictionary's Keys and
		/// Values enumerate in the same order.
		/// </summary>
		List<int> groupIds = new List<int> { 0 };
		/// <summary>
		/// Top of the next row; Add moves it down 30. With the four user rows it ends at 130, so
		/// the buttons sit at 130 and the client height is 165; the single group row gives 40 and
		/// 75.
		/// </summary>
		int y = 10;

		internal EditDialog(string name, Dictionary<int, string> groups)
		{
			Text = groups == null ? "Group" : "User";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			this.name.Text = name;
			Add("Name", this.name);
			if (groups != null)
			{
				Add("Password", password);
				Add("", admin);
				Add("Group", group);
				group.Items.Add("");
				group.Items.AddRange(groups.Values.ToArray());
				groupIds.AddRange(groups.Keys);
				group.SelectedIndex = 0;
			}
			var ok = new Button { Text = "OK" };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			ok.SetBounds(120, y, 75, 25);
			cancel.SetBounds(205, y, 75, 25);
			ok.Click += OkClick;
			Controls.AddRange(new Control[] { ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
			ClientSize = new Size(290, y + 35);
		}

		void Add(string text, Control control)
		{
			var label = new Label { Text = text };
			label.SetBounds(10, y + 3, 80, 20);
			control.SetBounds(100, y, 180, 20);
			Controls.AddRange(new Control[] { label, control });
			y += 30;
		}

		internal void Fill(string password, bool admin, int groupId)
		{
			this.password.Text = password;
			this.admin.Checked = admin;
			// An id missing from the list gives IndexOf -1, which leaves no item selected, so
			// GetGroupId then returns null.
			group.SelectedIndex = groupIds.IndexOf(groupId);
		}

		internal object GetGroupId()
		{
			// Null for the blank entry or no selection, so Services writes SQL NULL as the group;
			// otherwise the boxed group id.
			return group.SelectedIndex > 0 ? (object)groupIds[group.SelectedIndex] : null;
		}

		void OkClick(object sender, EventArgs e)
		{
			if (name.Text.IsNullOrWhiteSpace())
			{
				MessageBox.Show(this, "Enter a name.", Text);
				return;
			}
			// OK has no DialogResult of its own, so when the name check fails the modal dialog
			// stays open; setting it here closes the dialog.
			DialogResult = DialogResult.OK;
		}
	}

	// The list of users, or of groups, with New, Properties and Delete.
	internal class ListDialog : Form
	{
		Services services;
		bool users;
		ListBox list = new ListBox();
		/// <summary>
		/// Row ids in list order, rebuilt by Reload so a selected index maps to its id.
		/// </summary>
		List<int> ids;
		int changes;

		internal ListDialog(Services services, bool users)
		{
			this.services = services;
			this.users = users;
			Text = users ? "Users" : "Groups";
			ClientSize = new Size(300, 240);
			list.SetBounds(10, 10, 190, 220);
			Controls.Add(list);
			AddButton("New", 10, (sender, e) => Edit(0));
			// New passes 0, and Properties passes -1 when nothing is selected, which Edit ignores.
			AddButton("Properties", 40, (sender, e) => Edit(list.SelectedIndex < 0 ? -1 : ids[list.SelectedIndex]));
			AddButton("Delete", 70, (sender, e) => Delete());
			AddButton("Close", 205, (sender, e) => Close());
			Reload();
		}

		void AddButton(string text, int y, EventHandler click)
		{
			var button = new Button { Text = text };
			button.SetBounds(210, y, 80, 25);
			button.Click += click;
			Controls.Add(button);
		}

		void Reload()
		{
			var rows = users ? services.GetUsers().ToDictionary(u => u.GetId(), u => u.GetName()) : services.GetGroups();
			ids = rows.Keys.ToList();
			list.Items.Clear();
			list.Items.AddRange(rows.Values.ToArray());
		}

		// id 0 adds a new row; -1 (nothing selected) does nothing.
		void Edit(int id)
		{
			if (id < 0) return;
			// For users the row comes from the cached list; Find yields null when no user has the
			// id, and EditUser then adds a new one. For groups the selected name is prefilled, or
			// empty for a new group. Either call returns the saved id, or 0 on Cancel.
			Count(users ? services.EditUser(this, services.GetUsers().Find(u => u.GetId() == id)) : services.EditGroup(this, id, id == 0 ? "" : (string)list.SelectedItem));
		}

		void Delete()
		{
			if (list.SelectedIndex < 0) return;
			var id = ids[list.SelectedIndex];
			if (users) services.DeleteUser(id);
			else services.DeleteGroup(id);
			Count(id);
		}

		void Count(int id)
		{
			// Only a positive id counts, so a cancelled dialog (0) adds nothing, yet the list is
			// reloaded either way.
			if (id > 0) changes++;
			Reload();
		}

		internal int Run(IWin32Window owner)
		{
			ShowDialog(owner);
			return changes;
		}
	}
}
