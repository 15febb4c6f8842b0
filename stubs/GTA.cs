// Stand-in for the game's script host (namespaces GTA, GTA.Math, GTA.Native). The game does not run
// here, so this keeps a plain in-memory world: one straight street along the x-axis, the vehicles
// and peds created in it, and the natives the script calls. Nothing is rendered; prints take the
// place of what the game shows. Besides the members the script calls, it has the few that a host
// needs to play the game's part: raise a tick, press a key, dial, type, wreck, list.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using GTA.Math;
using GTA.Native;

namespace GTA
{
	public enum VehicleMod
	{
		Spoilers, FrontBumper, RearBumper, SideSkirt, Exhaust, Frame, Grille, Hood, Fender, RightFender, Roof, Engine, Brakes,
		Transmission, Horns, Suspension, Armor, FrontWheels = 23, BackWheels, PlateHolder, VanityPlates, TrimDesign, Ornaments,
		Dashboard, DialDesign, DoorSpeakers, Seats, SteeringWheels, ColumnShifterLevers, Plaques, Speakers, Trunk, Hydraulics,
		EngineBlock, AirFilter, Struts, ArchCover, Aerials, Trim, Tank, Windows, Livery = 48
	}

	public enum VehicleClass { Compacts, Boats = 14, Helicopters, Planes, Trains = 21 }
	public enum VehicleColor { PureWhite }
	public enum NumberPlateType { BlueOnWhite1 }
	public enum VehicleWindowTint { Stock }
	public enum VehicleWheelType { Sport }
	public enum VehicleNeonLight { Left, Right, Front, Back }
	public enum VehicleSeat { Driver = -1 }
	public enum BlipColor { White, Red }
	public enum BlipSprite { PersonalVehicleCar = 225 }
	public enum PedHash { }

	public abstract class Script
	{
		public event EventHandler Tick;
		public event KeyEventHandler KeyDown;

		/// <summary>
		/// Blocks the calling thread, so no Tick runs during the wait; in the game, Wait yields the
		/// script for that time while frames go on.
		/// </summary>
		public static void Wait(int ms)
		{
			Thread.Sleep(ms);
		}

		/// <summary>Host: one frame. A key pressed before it counts as held until it ends.</summary>
		public void RaiseTick()
		{
			Tick?.Invoke(this, EventArgs.Empty);
			Game.PressedKey = Keys.None;
		}

		/// <summary>Host: a key press.</summary>
		public void PressKey(Keys key)
		{
			Game.PressedKey = key;
			KeyDown?.Invoke(this, new KeyEventArgs(key));
		}
	}

	public sealed class ScriptSettings
	{
		private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public static ScriptSettings Load(string path)
		{
			var settings = new ScriptSettings();
			string section = "";
			foreach (string raw in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
			{
				string line = raw.Trim();
				int eq = line.IndexOf('=');
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					section = line.Substring(1, line.Length - 2).Trim();
				}
				else if (eq > 0)
				{
					settings.values[section + "]" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
				}
			}
			return settings;
		}

		public T GetValue<T>(string section, string name, T defaultValue)
		{
			if (!values.TryGetValue(section + "]" + name, out string value))
			{
				return defaultValue;
			}
			try
			{
				return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), value, true) : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
			{
				return defaultValue;
			}
		}
	}

	public sealed class Player
	{
		/// <summary>The same Ped until the host changes the character.</summary>
		public Ped Character { get; set; } = new Ped();
		public int Money { get; set; }
	}

	public static class Game
	{
		internal static Keys PressedKey;

		public static Player Player { get; } = new Player();

		/// <summary>
		/// True only for the one key pressed before the current tick, which RaiseTick clears; the
		/// game reports a key as held for as long as it is down.
		/// </summary>
		public static bool IsKeyPressed(Keys key)
		{
			return key == PressedKey;
		}
	}

	public static class World
	{
		public static readonly List<Vehicle> Vehicles = new List<Vehicle>();
		/// <summary>The peds the world created; the player's characters are the host's.</summary>
		public static readonly List<Ped> Peds = new List<Ped>();

		public static Vehicle CreateVehicle(Model model, Vector3 position)
		{
			var vehicle = new Vehicle(model) { Position = position };
			Vehicles.Add(vehicle);
			return vehicle;
		}

		/// <summary>
		/// Gives the point straight across on the street line y = 0, keeping X and Z and ignoring
		/// unoccupied, where the game searches its road nodes.
		/// </summary>
		public static Vector3 GetNextPositionOnStreet(Vector3 position, bool unoccupied = false)
		{
			return new Vector3(position.X, 0, position.Z);
		}

		/// <summary>
		/// Always y = 5 with X and Z kept, unlike the game, which looks for a real sidewalk nearby.
		/// </summary>
		public static Vector3 GetNextPositionOnSidewalk(Vector3 position)
		{
			return new Vector3(position.X, 5, position.Z);
		}
	}

	public static class UI
	{
		public static void ShowSubtitle(string message, int duration = 2500)
		{
			Console.WriteLine("subtitle: " + message);
		}
	}

	public struct Model
	{
		private readonly int hash;

		public Model(int hash)
		{
			this.hash = hash;
		}

		public static implicit operator Model(int hash) => new Model(hash);
		public static implicit operator Model(PedHash hash) => new Model((int)hash);
		public override int GetHashCode() => hash;
		public override string ToString() => hash.ToString(CultureInfo.InvariantCulture);
	}

	public sealed class Blip
	{
		private bool removed;

		public BlipColor Color { get; set; }
		public BlipSprite Sprite { get; set; }
		public string Name { get; set; }
		public float Scale { get; set; }
		public bool IsFlashing { get; set; }
		public bool ShowRoute { get; set; }
		public bool ShowsNumber { get; private set; } = true;

		public void HideNumber() => ShowsNumber = false;
		public bool Exists() => !removed;
		public void Remove() => removed = true;
	}

	public abstract class Entity
	{
		private bool deleted;

		public virtual Vector3 Position { get; set; }
		/// <summary>The blip ADD_BLIP_FOR_ENTITY made for it.</summary>
		public Blip AttachedBlip { get; internal set; }

		public bool Exists() => !deleted;

		public virtual void Delete()
		{
			deleted = true;
		}
	}

	public sealed class Ped : Entity
	{
		private Vehicle vehicle;

		public Ped()
		{
			Task = new Tasks(this);
		}

		public Tasks Task { get; }
		public bool CanRagdoll { get; set; } = true;
		public bool IsUsingPhone { get; internal set; }

		/// <summary>Setting it (the host's way of putting the ped in) takes the ped out of its current one.</summary>
		public Vehicle CurrentVehicle
		{
			get => vehicle;
			set
			{
				if (vehicle != null)
				{
					base.Position = vehicle.Position;
					vehicle.Occupants.Remove(this);
				}
				vehicle = value;
				vehicle?.Occupants.Add(this);
			}
		}

		public override Vector3 Position
		{
			get => vehicle != null ? vehicle.Position : base.Position;
			set => base.Position = value;
		}

		public bool IsInVehicle() => vehicle != null;
		public bool IsInVehicle(Vehicle v) => v != null && vehicle == v;

		public override void Delete()
		{
			CurrentVehicle = null;
			World.Peds.Remove(this);
			base.Delete();
		}
	}

	public sealed class Vehicle : Entity
	{
		private readonly Dictionary<int, int> mods = new Dictionary<int, int>();
		internal readonly Dictionary<int, bool> ModVariations = new Dictionary<int, bool>();
		internal readonly HashSet<int> ToggleMods = new HashSet<int>();
		private readonly bool[] extras = new bool[10];
		private readonly bool[] neons = new bool[4];
		private bool modKit;

		internal Vehicle(Model model)
		{
			Model = model;
		}

		public readonly List<Ped> Occupants = new List<Ped>();
		public Model Model { get; }
		public VehicleClass ClassType { get; set; }
		public bool IsAlive { get; private set; } = true;
		public bool IsDriveable { get; private set; } = true;
		public bool IsStolen { get; set; }
		public string NumberPlate { get; set; } = "";
		public NumberPlateType NumberPlateType { get; set; }
		public VehicleWindowTint WindowTint { get; set; }
		public VehicleWheelType WheelType { get; set; }
		public bool CanTiresBurst { get; set; }
		public VehicleColor PrimaryColor { get; set; }
		public VehicleColor SecondaryColor { get; set; }
		public VehicleColor DashboardColor { get; set; }
		public VehicleColor PearlescentColor { get; set; }
		public VehicleColor RimColor { get; set; }
		public VehicleColor TrimColor { get; set; }
		public Color NeonLightsColor { get; set; }
		public Color TireSmokeColor { get; set; }

		/// <summary>Host: the vehicle is destroyed.</summary>
		public void Wreck()
		{
			IsAlive = false;
			IsDriveable = false;
		}

		public void InstallModKit() => modKit = true;
		public int GetMod(VehicleMod mod) => mods.TryGetValue((int)mod, out int index) ? index : -1;

		/// <summary>Without a mod kit the game ignores mods.</summary>
		public void SetMod(VehicleMod mod, int index, bool variations)
		{
			if (modKit)
			{
				mods[(int)mod] = index;
				ModVariations[(int)mod] = variations;
			}
		}

		/// <summary>
		/// Every model has extras 1 to 9 here; in the game, which extras exist depends on the
		/// model.
		/// </summary>
		public bool ExtraExists(int extra) => extra >= 1 && extra <= 9;
		public bool IsExtraOn(int extra) => ExtraExists(extra) && extras[extra];

		public void ToggleExtra(int extra, bool toggle)
		{
			if (ExtraExists(extra))
			{
				extras[extra] = toggle;
			}
		}

		public bool IsNeonLightsOn(VehicleNeonLight light) => neons[(int)light];
		public void SetNeonLightsOn(VehicleNeonLight light, bool on) => neons[(int)light] = on;

		/// <summary>
		/// Seat and model are ignored: the new ped is only added to this vehicle's occupants.
		/// </summary>
		public Ped CreatePedOnSeat(VehicleSeat seat, Model model)
		{
			var ped = new Ped { CurrentVehicle = this };
			World.Peds.Add(ped);
			return ped;
		}

		/// <summary>Its occupants are left on foot where it stood.</summary>
		public override void Delete()
		{
			foreach (Ped ped in Occupants.ToArray())
			{
				ped.CurrentVehicle = null;
			}
			World.Vehicles.Remove(this);
			base.Delete();
		}
	}

	/// <summary>A ped's tasks, carried out at once; the AddTask of a TaskSequence records them instead.</summary>
	public sealed class Tasks
	{
		private readonly Ped ped;
		internal readonly List<Action<Ped>> Steps = new List<Action<Ped>>();

		internal Tasks(Ped ped)
		{
			this.ped = ped;
		}

		private void Do(Action<Ped> step)
		{
			if (ped != null)
			{
				step(ped);
			}
			else
			{
				Steps.Add(step);
			}
		}

		/// <summary>
		/// Radius, speed and driving style are ignored, and the vehicle is put at the target at
		/// once, where the game drives it there over time.
		/// </summary>
		public void DriveTo(Vehicle vehicle, Vector3 target, float radius, float speed, int drivingStyle) => Do(p => vehicle.Position = target);
		public void LeaveVehicle() => Do(p => p.CurrentVehicle = null);
		public void RunTo(Vector3 target) => Do(p => p.Position = target);
		public void UseMobilePhone() => Do(p => p.IsUsingPhone = true);

		public void PerformSequence(TaskSequence sequence)
		{
			if (!sequence.IsClosed)
			{
				throw new InvalidOperationException("A task sequence must be closed before it is performed.");
			}
			sequence.AddTask.Steps.ForEach(step => step(ped));
		}
	}

	public sealed class TaskSequence
	{
		public Tasks AddTask { get; } = new Tasks(null);
		internal bool IsClosed { get; private set; }

		/// <summary>
		/// repeat is ignored, so a performed sequence runs once.
		/// </summary>
		public void Close(bool repeat)
		{
			IsClosed = true;
		}
	}
}

namespace GTA.Math
{
	public struct Vector3
	{
		private static readonly Random random = new Random();
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public float DistanceToSquared2D(Vector3 position)
		{
			float dx = position.X - X, dy = position.Y - Y;
			return dx * dx + dy * dy;
		}

		/// <summary>A random point at that distance in the ground plane.</summary>
		public Vector3 Around(float distance)
		{
			double angle = random.NextDouble() * 2 * System.Math.PI;
			return new Vector3(X + distance * (float)System.Math.Cos(angle), Y + distance * (float)System.Math.Sin(angle), Z);
		}

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", X, Y, Z);
	}
}

namespace GTA.Native
{
	public enum Hash
	{
		GET_VEHICLE_MOD, IS_TOGGLE_MOD_ON, TOGGLE_VEHICLE_MOD, GET_VEHICLE_MOD_VARIATION, SET_VEHICLE_MOD, ADD_BLIP_FOR_ENTITY,
		DISPLAY_ONSCREEN_KEYBOARD, UPDATE_ONSCREEN_KEYBOARD, GET_ONSCREEN_KEYBOARD_RESULT, _SET_NOTIFICATION_TEXT_ENTRY,
		_ADD_TEXT_COMPONENT_STRING, _SET_NOTIFICATION_MESSAGE, _DRAW_NOTIFICATION, _SET_TEXT_COMPONENT_FORMAT,
		_DISPLAY_HELP_TEXT_FROM_STRING_LABEL
	}

	public static class Function
	{
		// The on-screen keyboard's text: null while it is open and nothing has been typed; cancelled
		// when the host closed it without text.
		private static string keyboardText;
		private static bool keyboardCancelled;
		private static int keyboardMaxLength;
		private static string text = "";
		private static string sender = "";
		private static int notifications;

		/// <summary>Host: text typed on the on-screen keyboard.</summary>
		public static void TypeOnKeyboard(string typed)
		{
			keyboardText = typed;
		}

		/// <summary>Host: the on-screen keyboard closed without text.</summary>
		public static void CancelKeyboard()
		{
			keyboardCancelled = true;
		}

		public static void Call(Hash hash, params object[] args)
		{
			Invoke(hash, args);
		}

		public static T Call<T>(Hash hash, params object[] args)
		{
			object result = Invoke(hash, args);
			return result is T t ? t : (T)Convert.ChangeType(result, typeof(T), CultureInfo.InvariantCulture);
		}

		private static object Invoke(Hash hash, object[] args)
		{
			var vehicle = args.Length > 0 ? args[0] as Vehicle : null;
			int slot = args.Length > 1 && args[1] is int s ? s : -1;
			switch (hash)
			{
				case Hash.GET_VEHICLE_MOD:
					return vehicle.GetMod((VehicleMod)slot);
				case Hash.SET_VEHICLE_MOD:
					vehicle.SetMod((VehicleMod)slot, (int)args[2], (bool)args[3]);
					return null;
				case Hash.GET_VEHICLE_MOD_VARIATION:
					return vehicle.ModVariations.TryGetValue(slot, out bool variation) && variation;
				case Hash.IS_TOGGLE_MOD_ON:
					return vehicle.ToggleMods.Contains(slot);
				case Hash.TOGGLE_VEHICLE_MOD:
					if ((bool)args[2]) vehicle.ToggleMods.Add(slot); else vehicle.ToggleMods.Remove(slot);
					return null;
				case Hash.ADD_BLIP_FOR_ENTITY:
					return ((Entity)args[0]).AttachedBlip = new Blip();
				case Hash.DISPLAY_ONSCREEN_KEYBOARD:
					keyboardText = null;
					keyboardCancelled = false;
					keyboardMaxLength = (int)args[7];
					Console.WriteLine("keyboard: " + args[3]);
					return null;
				case Hash.UPDATE_ONSCREEN_KEYBOARD:
					return keyboardCancelled ? 2 : keyboardText == null ? 0 : 1;
				case Hash.GET_ONSCREEN_KEYBOARD_RESULT:
					return keyboardText.Substring(0, System.Math.Min(keyboardText.Length, keyboardMaxLength));
				case Hash._SET_NOTIFICATION_TEXT_ENTRY:
				case Hash._SET_TEXT_COMPONENT_FORMAT:
					text = "";
					return null;
				case Hash._ADD_TEXT_COMPONENT_STRING:
					text += args[0];
					return null;
				case Hash._SET_NOTIFICATION_MESSAGE:
					sender = (string)args[4];
					return null;
				case Hash._DRAW_NOTIFICATION:
					Console.WriteLine("notification: " + sender + ": " + text);
					return ++notifications;
				case Hash._DISPLAY_HELP_TEXT_FROM_STRING_LABEL:
					Console.WriteLine("help: " + text);
					return null;
			}
			// Only the natives listed above are handled; any other hash throws here instead of
			// reaching the game.
			throw new ArgumentException("Native not known here: " + hash);
		}
	}
}
