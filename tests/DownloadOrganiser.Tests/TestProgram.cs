using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DownloadOrganiser.Tests
{
	/// <summary>
	/// Sets the program up as a user starts it (working directory = its folder, its registry key
	/// fresh), reaches its private members, and answers the modal dialogs it opens.
	/// </summary>
	public static class TestProgram
	{
		public const string RegistryPath = "Software\\ModTheSims2\\DelphysDownloadOrganiser";

		/// <summary>
		/// A fresh start: no database, the program's key holding only the download folder and
		/// firstRun (unless asked for the very first start). Returns a new empty download folder.
		/// </summary>
		public static string Reset(bool firstRun = false)
		{
			Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
			foreach (string file in new string[] { "PackageDB.xml", "log.txt", "orphans.txt" })
			{
				File.Delete(file);
			}
			Registry.CurrentUser.DeleteSubKeyTree(RegistryPath, false);
			string downloads = Path.Combine(Path.GetTempPath(), "ddo-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(downloads);
			RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath);
			key.SetValue("baseInstall", downloads);
			// Under the test host Application.StartupPath is the host's folder, where the program
			// looks for Languages\<langFile>; name this folder's English.xml relative to it.
			Uri languages = new Uri(Path.Combine(Application.StartupPath, "Languages") + "/");
			key.SetValue("langFile", Uri.UnescapeDataString(languages.MakeRelativeUri(new Uri(Path.Combine(Environment.CurrentDirectory, "Languages", "English.xml"))).ToString()));
			if (!firstRun)
			{
				key.SetValue("firstRun", true);
			}
			key.Close();
			return downloads;
		}

		public static object Call(object target, string method, params object[] args)
		{
			MethodInfo info = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try
			{
				return info.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		/// <summary>Presses a mouse button on a row's file name cell, through the grid's own mouse handling.</summary>
		public static void Press(DataGrid grid, int row, MouseButtons button)
		{
			System.Drawing.Rectangle cell = grid.GetCellBounds(row, 1);
			Call(grid, "OnMouseDown", new MouseEventArgs(button, 1, cell.X + 2, cell.Y + 2, 0));
		}

		public static T Get<T>(object target, string field)
		{
			return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
		}

		/// <summary>
		/// Runs action; each modal dialog or message box that opens meanwhile is handed to answer
		/// (closed when there is none). Returns the class name and caption of each one seen.
		/// </summary>
		public static List<string> Answer(Action action, Action<Form> answer = null)
		{
			List<string> seen = new List<string>();
			List<Form> handled = new List<Form>();
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate(object sender, EventArgs e)
			{
				foreach (Form form in new List<Form>(OpenModals()))
				{
					if (handled.Contains(form))
					{
						continue;
					}
					handled.Add(form);
					seen.Add(form.GetType().Name + ": " + form.Text);
					if (answer != null)
					{
						answer(form);
					}
					else
					{
						form.Close();
					}
				}
			};
			timer.Start();
			try
			{
				action();
			}
			finally
			{
				timer.Stop();
				timer.Dispose();
			}
			return seen;
		}

		private static IEnumerable<Form> OpenModals()
		{
			foreach (Form form in Application.OpenForms)
			{
				if (form.Modal && form.Visible)
				{
					yield return form;
				}
			}
		}
	}
}
