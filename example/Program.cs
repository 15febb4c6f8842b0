// Example host: plays the game's part for MechanicScript on the stand-ins of stubs/. It reads one
// command a line from standard input and ticks the script about every 50 ms between them.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using iFruitAddon;

static class Program
{
	static void Main()
	{
		Game.Player.Character.Position = new Vector3(0, 10, 0);
		Game.Player.Money = 10000;
		var script = new MechanicScript();
		var commands = new BlockingCollection<string>();
		// Console.ReadLine blocks, so input is read on its own thread and queued, and the main
		// loop keeps ticking while no line arrives. IsBackground lets the process end without this
		// thread.
		new Thread(() =>
		{
			for (string line; (line = Console.ReadLine()) != null;)
			{
				commands.Add(line);
			}
			// At end of input nothing more can be added, and IsCompleted turns true once the queue
			// is also empty, which ends the loop.
			commands.CompleteAdding();
		}) { IsBackground = true }.Start();

		while (!commands.IsCompleted)
		{
			// The 50 ms timeout paces the ticks when no command comes, and each command also gets
			// one tick right after it.
			if (commands.TryTake(out string command, 50))
			{
				try
				{
					Run(script, command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
				}
				catch (Exception e)
				{
					// Errors from Veh come through reflection wrapped in
					// TargetInvocationException, so the inner message is the useful one. A missing
					// argument shows as an index error and the loop goes on.
					Console.WriteLine("error: " + (e.InnerException ?? e).Message);
				}
			}
			script.RaiseTick();
		}
	}

	static void Run(MechanicScript script, string[] a)
	{
		Ped player = Game.Player.Character;
		// An empty line becomes "" and falls to the default, which prints the command list.
		switch (a.Length > 0 ? a[0] : "")
		{
			case "call": CustomiFruit.Dial(a[1]); break;
			case "key": script.PressKey((Keys)Enum.Parse(typeof(Keys), a[1], true)); break;
			case "type": Function.TypeOnKeyboard(string.Join(" ", a.Skip(1))); break;
			case "cancel": Function.CancelKeyboard(); break;
			case "car":
				Vehicle car = World.CreateVehicle(int.Parse(a[1]), player.Position);
				car.ClassType = a.Length > 2 ? (VehicleClass)Enum.Parse(typeof(VehicleClass), a[2], true) : VehicleClass.Compacts;
				// Without the mod kit the stub's SetMod ignores mods, so cars made here take mods
				// at once.
				car.InstallModKit();
				player.CurrentVehicle = car;
				break;
			case "veh": Veh(player.CurrentVehicle ?? throw new InvalidOperationException("not in a vehicle"), a[1], a.Skip(2).ToArray()); break;
			// Picks the vehicle nearest in the ground plane; First throws when the world has none.
			case "enter": player.CurrentVehicle = World.Vehicles.OrderBy(v => v.Position.DistanceToSquared2D(player.Position)).First(); break;
			case "wreck": player.CurrentVehicle.Wreck(); break;
			// The cast gives both sides of ?? one type. The vehicle moves when the player sits in
			// one, else the ped moves, and Z is always 0.
			case "goto": ((Entity)player.CurrentVehicle ?? player).Position = new Vector3(Number(a[1]), Number(a[2]), 0); break;
			case "money": Game.Player.Money = int.Parse(a[1]); break;
			// A new Ped stands in for a character switch; it is not added to World.Peds.
			case "switch": Game.Player.Character = new Ped { Position = player.Position }; break;
			case "wait":
				// Keeps ticking every 50 ms for the given time, since the main loop takes no
				// commands meanwhile.
				for (DateTime end = DateTime.UtcNow.AddMilliseconds(int.Parse(a[1])); DateTime.UtcNow < end; Thread.Sleep(50))
				{
					script.RaiseTick();
				}
				break;
			case "vehicles": World.Vehicles.ForEach(List); break;
			default: Console.WriteLine("commands: call NAME, key KEY, type TEXT, cancel, car MODEL [CLASS], veh MEMBER ARGS, enter, wreck, goto X Y, money N, switch, wait MS, vehicles"); break;
		}
	}

	/// <summary>
	/// Invariant culture, so "2.5" parses the same under any locale.
	/// </summary>
	static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	/// <summary>Sets a property or calls a method of the vehicle by name.</summary>
	static void Veh(Vehicle vehicle, string member, string[] args)
	{
		PropertyInfo property = typeof(Vehicle).GetProperty(member);
		if (property != null)
		{
			property.SetValue(vehicle, Parse(args[0], property.PropertyType));
			return;
		}
		// Overloads are told apart only by argument count, and the first match wins; no match
		// throws from First. For example "veh SetMod Spoilers 3 False" calls
		// SetMod(VehicleMod.Spoilers, 3, false).
		MethodInfo method = typeof(Vehicle).GetMethods().First(m => m.Name == member && m.GetParameters().Length == args.Length);
		object result = method.Invoke(vehicle, method.GetParameters().Select((p, i) => Parse(args[i], p.ParameterType)).ToArray());
		if (method.ReturnType != typeof(void))
		{
			Console.WriteLine(result);
		}
	}

	/// <summary>
	/// Enum names match without regard to case. A Color comes from a signed ARGB int, so -65536 is
	/// opaque red. Any other type goes through Convert with invariant culture.
	/// </summary>
	static object Parse(string s, Type type)
	{
		if (type.IsEnum) return Enum.Parse(type, s, true);
		if (type == typeof(Color)) return Color.FromArgb(int.Parse(s));
		return Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
	}

	static void List(Vehicle v)
	{
		// Blip and Color properties are left out here and printed apart: the colours as ARGB ints,
		// the blip on its own line.
		var properties = typeof(Vehicle).GetProperties().Where(p => p.PropertyType != typeof(Blip) && p.PropertyType != typeof(Color));
		Console.WriteLine("vehicle " + string.Join(" ", properties.Select(p => p.Name + "=" + p.GetValue(v)))
			+ " NeonLightsColor=" + v.NeonLightsColor.ToArgb() + " TireSmokeColor=" + v.TireSmokeColor.ToArgb()
			+ (Game.Player.Character.IsInVehicle(v) ? " [player inside]" : "") + " occupants=" + v.Occupants.Count);
		// Only mods that are set show, since GetMod gives -1 otherwise. Toggle slots 18, 20 and 22
		// and extras 1 to 9 are checked one by one.
		Console.WriteLine("  mods: " + string.Join(" ", Enum.GetValues(typeof(VehicleMod)).Cast<VehicleMod>().Where(m => v.GetMod(m) != -1).Select(m => m + "=" + v.GetMod(m)))
			+ " | toggles on: " + string.Join(" ", new[] { 18, 20, 22 }.Where(slot => Function.Call<bool>(Hash.IS_TOGGLE_MOD_ON, v, slot)))
			+ " | extras on: " + string.Join(" ", Enumerable.Range(1, 9).Where(v.IsExtraOn))
			+ " | neons on: " + string.Join(" ", Enum.GetValues(typeof(VehicleNeonLight)).Cast<VehicleNeonLight>().Where(v.IsNeonLightsOn)));
		if (v.AttachedBlip != null)
		{
			Console.WriteLine("  blip: " + v.AttachedBlip.Name + " " + v.AttachedBlip.Color + (v.AttachedBlip.Exists() ? "" : " (removed)"));
		}
	}
}
