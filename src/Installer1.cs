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
		/// Under HKEY_CLASSES_ROOT, "*" applies to every file type, so the entry appears for all
		/// files.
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
			// Throws before any key is written if write access to either key is denied.
			rp.Demand();
		}

		protected override void OnAfterInstall(System.Collections.IDictionary savedState)
		{
			CheckSecurity();
			RegistryKey installPath1 = null;
			RegistryKey installPath2 = null;
			try
			{
				string newText = "\"" + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				// Explorer replaces %1 with the clicked file's path; both paths are quoted, as they may hold spaces.
				newText += "\\indihiang.exe\" \"%1\"";
				installPath1 = Registry.ClassesRoot.CreateSubKey(MenuName);
				// The empty value name sets the key's default value, which Explorer shows as the
				// menu text.
				if(installPath1 != null) installPath1.SetValue("", "Analyze with Indihiang");
				installPath2 = Registry.ClassesRoot.CreateSubKey(Command);
				if(installPath2 != null) installPath2.SetValue("", newText);
			}
			catch(Exception ex)
			{
				throw ex; 
			}
			finally
			{
				if(installPath1 != null) installPath1.Close();
				if(installPath2 != null) installPath2.Close();
			}
			base.OnAfterInstall(savedState);
		}

		public override void  Uninstall(System.Collections.IDictionary savedState)
		{
			try
			{
				RegistryKey installPath = Registry.ClassesRoot.OpenSubKey(Command);
				// A missing key is skipped, so uninstall still succeeds when the entry is already
				// gone.
				if (installPath != null)
				{
					installPath.Close();
					// The command subkey must go first, because DeleteSubKey throws while a key
					// still has subkeys, so MenuName could not be removed before it.
					Registry.ClassesRoot.DeleteSubKey(Command);
				}
				installPath = Registry.ClassesRoot.OpenSubKey(MenuName);
				if(installPath != null)
				{
					installPath.Close();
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
