using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using iFruitAddon;
using ini;
using Xunit;

// The stand-ins keep static state and the script works in the current folder: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the host's part for MechanicScript, each test in a fresh working folder with a fresh player.</summary>
public abstract class HostTest : IDisposable
{
	private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
	protected const string Cars = @"scripts\MechanicSound\Saved_Cars.ini";
	protected const string Settings = @"scripts\MechanicSound\Settings.ini";
	protected readonly StringWriter Output = new StringWriter();
	protected readonly Ped Player = new Ped { Position = new Vector3(0, 10, 0) };
	protected MechanicScript Script;

	protected HostTest()
	{
		Directory.CreateDirectory(folder);
		Directory.SetCurrentDirectory(folder);
		World.Vehicles.Clear();
		World.Peds.Clear();
		Game.Player.Character = Player;
		Game.Player.Money = 0;
		Console.SetOut(Output);
	}

	public void Dispose()
	{
		Directory.Delete(folder, true);
	}

	protected void Tick(int ms = 0)
	{
		for (DateTime end = DateTime.UtcNow.AddMilliseconds(ms); ; Thread.Sleep(50))
		{
			Script.RaiseTick();
			if (DateTime.UtcNow >= end) break;
		}
	}

	protected void Key(Keys key)
	{
		Script.PressKey(key);
		Tick();
	}

	protected void CallMechanic()
	{
		CustomiFruit.Dial("Mechanic");
		Tick(3100);
	}

	/// <summary>A named slot in Saved_Cars.ini, as a save leaves it; pairs of key and value add to it or replace.</summary>
	protected static void Slot(int slot, string name, params string[] pairs)
	{
		var ini = new IniFile(Cars);
		string[] all = new[] { "Model", "1234", "NameFile", name, "PlateNum", name, "NeonColor", "0", "smokeColor", "0", "Destroy", "True" }.Concat(pairs).ToArray();
		for (int i = 0; i < all.Length; i += 2)
		{
			ini.WriteValue("Car" + slot, all[i], all[i + 1]);
		}
	}

	protected static string Value(int slot, string key) => ScriptSettings.Load(Cars).GetValue("Car" + slot, key, "missing");
}
