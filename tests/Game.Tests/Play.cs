// Drives the game through the host (Unity's part) as a player would, for the job tests.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
	// a fresh start in a folder of its own (PlayerPrefs and the NCMB stand-in's data live there)
	public static string Start(string dir = null)
	{
		if (dir == null) {
			dir = Path.Combine(Path.GetTempPath(), "haniworld-test-" + Guid.NewGuid().ToString("N"));
		}
		Host.Start(dir);
		Host.Run(3);
		return dir;
	}

	public static T Field<T>(object o, string name)
	{
		return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
	}

	public static string Phase(Login login)
	{
		return Field<object>(login, "m_phase").ToString();
	}

	public static void SetPhase(Login login, string phase)
	{
		FieldInfo f = typeof(Login).GetField("m_phase", BindingFlags.Instance | BindingFlags.NonPublic);
		f.SetValue(login, Enum.Parse(f.FieldType, phase));
	}

	// The device check stays in force: the test starts behind it (the phase after it) and closes its message.
	public static Login BehindDeviceCheck()
	{
		Login login = UnityEngine.Object.FindObjectOfType<Login>();
		SetPhase(login, "CheckmBaaS");
		Host.Click("MessageArea/OkButton");
		return login;
	}

	// ... and behind cd's integrity check (its key is not shipped): the server time is taken, then log-in goes on.
	public static Login BehindChecks()
	{
		Login login = BehindDeviceCheck();
		Assert.True(Host.Run(600, () => Phase(login) == "InitLogin") < 600);
		SetPhase(login, "LogOut");
		return login;
	}

	public static bool Screen(string part)
	{
		return Host.ScreenTexts().Exists(t => t.Contains(part));
	}

	// every exception the game logged
	public static string Errors()
	{
		return string.Join("\n", Host.Log.FindAll(l => l.StartsWith("[Exception]") || l.StartsWith("[Error]")));
	}
}
