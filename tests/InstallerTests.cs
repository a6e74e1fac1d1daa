/*
 * Tests an installer assembly's registry changes by running its installer type, then reading the
 * shell menu key and its command under HKEY_CLASSES_ROOT. It checks that uninstalling removes both
 * keys and can be repeated. Each test installs first and reads the live registry.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

public class InstallerTests
{
	const string Menu = "*\\shell\\NewMenuOption", Command = Menu + "\\command";
	static readonly Assembly Built = Assembly.Load("Installer");

	// Creates the [RunInstaller(true)] type and installs it as Mono's installutil does.
	static Installer Install()
	{
		// Single throws unless exactly one type in the assembly has RunInstaller(true).
		Type type = Built.GetTypes().Single(t => t.GetCustomAttribute<RunInstallerAttribute>()?.RunInstaller == true);
		var installer = (Installer)Activator.CreateInstance(type);
		var state = new Hashtable();
		installer.Install(state);
		// OnAfterInstall is non-public, so it is invoked through reflection with the same state
		// passed to Install.
		type.GetMethod("OnAfterInstall", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(installer, new object[] { state });
		return installer;
	}

	static object Default(string key)
	{
		// Gives null when the key is absent, which the uninstall test relies on.
		using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(key)) return k?.GetValue("");
	}

	[Fact]
	public void InstallAddsMenuEntryWithCommand()
	{
		Install();
		Assert.False(string.IsNullOrEmpty((string)Default(Menu)));
		string command = (string)Default(Command);
		// The command must be a quoted exe path in the assembly's folder, followed by "%1" for the
		// clicked file.
		Assert.StartsWith("\"" + Path.GetDirectoryName(Built.Location) + "\\", command);
		Assert.EndsWith(".exe\" \"%1\"", command);
	}

	[Fact]
	public void UninstallRemovesEntryAndSkipsWhenGone()
	{
		Installer installer = Install();
		installer.Uninstall(new Hashtable());
		Assert.Null(Default(Command));
		Assert.Null(Default(Menu));
		// A second uninstall, after the keys are gone, must not throw.
		installer.Uninstall(new Hashtable());
	}
}
