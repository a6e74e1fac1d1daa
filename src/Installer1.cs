/*
 * Adds an Explorer right-click entry for every file type when the setup program installs, and
 * removes it on uninstall. RunInstaller(true) lets the install tools find and run this class.
 * OnAfterInstall first checks write permission on both registry keys, then creates the menu key
 * and its command subkey under HKEY_CLASSES_ROOT. Uninstall deletes them in the reverse order.
 */
using System.Security.Permissions;
using System.ComponentModel;
using System.Configuration.Install;
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;

namespace IndihiangInstaller
{
	/// <summary>
	/// Registry handling
	/// </summary>
	[RunInstaller(true)]
	[RegistryPermission(SecurityAction.Demand, Unrestricted=true)]
	public class Installer1 : Installer
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// The "*" key applies to all file types, and Command sits below this key.
		/// </summary>
		private const string MenuName = "*\\shell\\NewMenuOption";
		public const string Command = MenuName + "\\command";

		public Installer1() : base()
		{
			InitializeComponent();
		}

		private void CheckSecurity()
		{
			RegistryPermission rp = new RegistryPermission(RegistryPermissionAccess.Write,
				Registry.ClassesRoot.Name + "\\" + MenuName);
			rp.AddPathList(RegistryPermissionAccess.Write, Registry.ClassesRoot.Name + "\\" + Command);
			// Throws before any key is created if the caller lacks write access to either path.
			rp.Demand();
		}

		protected override void OnAfterInstall(System.Collections.IDictionary savedState)
		{
			CheckSecurity();
			RegistryKey menuKey = null;
			RegistryKey commandKey = null;
			try
			{
				// Uses the folder of this installer assembly, so indihiang.exe must sit beside it;
				// for C:\App the line becomes "C:\App\indihiang.exe" "%1".
				string commandLine = "\"" + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				// Explorer replaces %1 with the clicked file's path; both paths are quoted, as they may hold spaces.
				commandLine += "\\indihiang.exe\" \"%1\"";
				menuKey = Registry.ClassesRoot.CreateSubKey(MenuName);
				// The unnamed default value is the menu text Explorer shows.
				if(menuKey != null) menuKey.SetValue("", "Analyze with Indihiang");
				commandKey = Registry.ClassesRoot.CreateSubKey(Command);
				if(commandKey != null) commandKey.SetValue("", commandLine);
			}
			catch(Exception ex)
			{
				throw ex; 
			}
			finally
			{
				// Both keys are closed here even when a write throws.
				if(menuKey != null) menuKey.Close();
				if(commandKey != null) commandKey.Close();
			}
			base.OnAfterInstall(savedState);
		}

		public override void  Uninstall(System.Collections.IDictionary savedState)
		{
			try
			{
				RegistryKey key = Registry.ClassesRoot.OpenSubKey(Command);
				if (key != null)
				{
					// The key is opened only to test that it exists.
					key.Close();
					// Command goes first because DeleteSubKey throws while a key still has
					// subkeys.
					Registry.ClassesRoot.DeleteSubKey(Command);
				}
				key = Registry.ClassesRoot.OpenSubKey(MenuName);
				if(key != null)
				{
					key.Close();
					Registry.ClassesRoot.DeleteSubKey(MenuName);
				}
			}
			catch(Exception ex)
			{
				throw ex; 
			}
			base.Uninstall(savedState);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
