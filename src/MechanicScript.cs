/*
 * Lets the player save the vehicle they are driving into one of 25 slots in Saved_Cars.ini and
 * have a mechanic bring a saved vehicle back later, with its paint, neons, extras and mods
 * restored. Calling the phone contact starts a session. A menu that is rebuilt on every tick from
 * the ini file lists the slots. The save and delete keys act on the highlighted slot, and picking
 * a slot runs SpawnCarTest and then DeliverCar, which spawns and tunes the vehicle. While a
 * delivered vehicle exists, onTick writes every change made to it back into its slot, so the file
 * keeps tracking the car until another character takes over.
 */
using System;
using System.Windows.Forms;
using GTA;
using NativeUI;
using System.Media;
using GTA.Math;
using GTA.Native;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using ini;
using iFruitAddon;

public class MechanicScript : Script
{
	#region

	/// <summary>
	/// Holds the single main menu. Its Clear and AddItem calls run on every tick, and ProcessMenus
	/// draws it.
	/// </summary>
	private MenuPool _menuPool;
	/// <summary>
	/// car1 to car25 are reassigned on every tick by the rebuild handler in Menu. Item n shows slot
	/// Car(n-1).
	/// </summary>
	private UIMenuItem car1;
	private UIMenuItem car2;
	private UIMenuItem car3;
	private UIMenuItem car4;
	private UIMenuItem car5;
	private UIMenuItem car6;
	private UIMenuItem car7;
	private UIMenuItem car8;
	private UIMenuItem car9;
	private UIMenuItem car10;
	private UIMenuItem car11;
	private UIMenuItem car12;
	private UIMenuItem car13;
	private UIMenuItem car14;
	private UIMenuItem car15;
	private UIMenuItem car16;
	private UIMenuItem car17;
	private UIMenuItem car18;
	private UIMenuItem car19;
	private UIMenuItem car20;
	private UIMenuItem car21;
	private UIMenuItem car22;
	private UIMenuItem car23;
	private UIMenuItem car24;
	private UIMenuItem car25;

	/// <summary>
	/// Relative paths, so they resolve against the process working directory. The WAV clips for the
	/// mechanic's voice are looked up in this folder.
	/// </summary>
	const string PathMain = @"scripts\MechanicSound\";
	/// <summary>
	/// Each slot is an ini section named "Car0" to "Car24", matching the menu index one to one.
	/// </summary>
	const string savedCarsIni = @"scripts\MechanicSound\Saved_Cars.ini";
	const string setting = @"scripts\MechanicSound\Settings.ini";

	/// <summary>
	/// Loaded once, when the field is initialised. That can be before CreateAll has written a
	/// default Settings.ini, but the defaults passed to GetValue in onTick equal the ones CreateAll
	/// writes.
	/// </summary>
	private ScriptSettings config = ScriptSettings.Load(setting);

	/// <summary>
	/// Slot count. It sizes the per-slot arrays and bounds the loop in Impostaz, and it must match
	/// the 25 menu items.
	/// </summary>
	private const int MAXVETT = 25;

	/// <summary>
	/// The position of each entry is the N in its "TuneN" ini key, so reordering this list would
	/// make saved slots restore the wrong parts. There are 42 entries, matching the 42 Tune keys
	/// that delCar blanks.
	/// </summary>
	private List<VehicleMod> modTypes = new List<VehicleMod>()
		{
			VehicleMod.Aerials, VehicleMod.AirFilter, VehicleMod.ArchCover, VehicleMod.Armor, VehicleMod.BackWheels, VehicleMod.Brakes,
			VehicleMod.ColumnShifterLevers, VehicleMod.Dashboard, VehicleMod.DialDesign, VehicleMod.DoorSpeakers, VehicleMod.Engine, VehicleMod.EngineBlock,
			VehicleMod.Exhaust, VehicleMod.Fender, VehicleMod.Frame, VehicleMod.FrontBumper, VehicleMod.FrontWheels, VehicleMod.Grille, VehicleMod.Hood,
			VehicleMod.Horns, VehicleMod.Hydraulics, VehicleMod.Livery, VehicleMod.Ornaments, VehicleMod.Plaques,
			VehicleMod.PlateHolder, VehicleMod.RearBumper, VehicleMod.RightFender, VehicleMod.Roof, VehicleMod.Seats, VehicleMod.SideSkirt,
			VehicleMod.Speakers, VehicleMod.Spoilers, VehicleMod.SteeringWheels, VehicleMod.Struts, VehicleMod.Suspension,
			VehicleMod.Tank, VehicleMod.Transmission, VehicleMod.Trim, VehicleMod.TrimDesign, VehicleMod.Trunk, VehicleMod.VanityPlates,
			VehicleMod.Windows
		};


	/// <summary>
	/// True only between the paid depot branch of SpawnCarTest and the end of DeliverCar.
	/// </summary>
	private bool assicurazione = false;

	/// <summary>
	/// One-shot flag, so the phone contact is added on the first tick only.
	/// </summary>
	private bool telefono = true;

	private const int numMaxAuto = 25;

	/// <summary>
	/// Session flag. It gates opening the menu, the save and delete keys and Backspace. It is
	/// toggled by answering the contact, and cleared by Backspace or at the end of DeliverCar.
	/// </summary>
	private bool attivo = false;

	/// <summary>
	/// Set while the on-screen name keyboard is open. onTick polls NameBox only while this and
	/// attivo are both true.
	/// </summary>
	private bool box = false;

	/// <summary>
	/// Slot of the delivered vehicle. DeliverCar reads this slot, and onTick syncs MiaAuto back
	/// into it.
	/// </summary>
	private int select = 0;

	/// <summary>
	/// Tells DeliverCar that an earlier delivered vehicle may still be in the world and has to be
	/// removed first.
	/// </summary>
	private bool carDelivered = false;

	/// <summary>
	/// True from the moment the save key snapshots a vehicle until the name keyboard closes. It
	/// blocks Backspace and makes SpawnCarTest do nothing.
	/// </summary>
	private bool inSave = false;

	/// <summary>
	/// The vehicle spawned by DeliverCar, or null when none is being tracked.
	/// </summary>
	private Vehicle MiaAuto = null;

	private Blip Icona = null;

	/// <summary>
	/// Character that ordered MiaAuto, compared with the current player character on every tick.
	/// </summary>
	private Ped Owner = null;

	/// <summary>
	/// Menu labels and descriptions per slot, refilled by Impostaz on every tick.
	/// </summary>
	private string[] lista = new string[] { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
	private string[] destr = new string[] { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

	private CustomiFruit ifruit = new CustomiFruit();

	/// <summary>
	/// Per-slot values read by DeliverCar. model holds the stored hash text and modelINT holds it
	/// parsed.
	/// </summary>
	private string[] model = new string[MAXVETT];
	private string[] PlateNum = new string[MAXVETT];
	private int[] modelINT = new int[MAXVETT];


	/// <summary>
	/// Index of the highlighted menu item. Both the save key and the delete key target this slot.
	/// </summary>
	private int salvaIndex = 0;


	/// <summary>
	/// These three are re-read from config on every tick, so they hold the defaults F2, F3 and true
	/// until the first tick has run.
	/// </summary>
	private Keys SaveCar;
	private Keys DelCar;
	private Boolean realMeccanico;


	#endregion
	#region Main

	/// <summary>
	/// Tick handlers run in the order they are added: onTick first, then the rebuild handler added
	/// by Menu, then ProcessMenus. This way the items are rebuilt before the menu is drawn in the
	/// same tick.
	/// </summary>
	public MechanicScript()
	{
		Tick += onTick;

		KeyDown += delCar;
		KeyDown += SaveCarKey;
		KeyDown += CloseMenu;

		_menuPool = new MenuPool();
		var mainMenu = new UIMenu("Mechanic", "~b~Select a car");
		_menuPool.Add(mainMenu);
		Menu(mainMenu);
		// Registers the freshly added menu's index with the pool.
		_menuPool.RefreshIndex();

		Tick += (o, e) => _menuPool.ProcessMenus();
		// Any key at all, while a session is active and no menu is open, opens the main menu. Keys
		// pressed while it is open are left to the menu itself.
		KeyDown += (o, e) =>
		{
			if (attivo && !_menuPool.IsAnyMenuOpen()) mainMenu.Visible = !mainMenu.Visible;
		};
	}

	/// <summary>
	/// Wires the slot menu. Its items are rebuilt on every tick from the ini file, highlight
	/// changes are tracked in salvaIndex, and a confirmed choice starts a delivery.
	/// </summary>
	public void Menu(UIMenu menu)
	{
		// Impostaz reloads the ini file, then all 25 items are recreated, so names and the
		// destroyed markers always mirror the file. The fields car1 to car25 only hold the newest
		// items.
		Tick += (o, e) =>
		{
			Impostaz();
			menu.Clear();
			car1 = new UIMenuItem(lista[0], destr[0]);
			menu.AddItem(car1);
			car2 = new UIMenuItem(lista[1], destr[1]);
			menu.AddItem(car2);
			car3 = new UIMenuItem(lista[2], destr[2]);
			menu.AddItem(car3);
			car4 = new UIMenuItem(lista[3], destr[3]);
			menu.AddItem(car4);
			car5 = new UIMenuItem(lista[4], destr[4]);
			menu.AddItem(car5);
			car6 = new UIMenuItem(lista[5], destr[5]);
			menu.AddItem(car6);
			car7 = new UIMenuItem(lista[6], destr[6]);
			menu.AddItem(car7);
			car8 = new UIMenuItem(lista[7], destr[7]);
			menu.AddItem(car8);
			car9 = new UIMenuItem(lista[8], destr[8]);
			menu.AddItem(car9);
			car10 = new UIMenuItem(lista[9], destr[9]);
			menu.AddItem(car10);
			car11 = new UIMenuItem(lista[10], destr[10]);
			menu.AddItem(car11);
			car12 = new UIMenuItem(lista[11], destr[11]);
			menu.AddItem(car12);
			car13 = new UIMenuItem(lista[12], destr[12]);
			menu.AddItem(car13);
			car14 = new UIMenuItem(lista[13], destr[13]);
			menu.AddItem(car14);
			car15 = new UIMenuItem(lista[14], destr[14]);
			menu.AddItem(car15);
			car16 = new UIMenuItem(lista[15], destr[15]);
			menu.AddItem(car16);
			car17 = new UIMenuItem(lista[16], destr[16]);
			menu.AddItem(car17);
			car18 = new UIMenuItem(lista[17], destr[17]);
			menu.AddItem(car18);
			car19 = new UIMenuItem(lista[18], destr[18]);
			menu.AddItem(car19);
			car20 = new UIMenuItem(lista[19], destr[19]);
			menu.AddItem(car20);
			car21 = new UIMenuItem(lista[20], destr[20]);
			menu.AddItem(car21);
			car22 = new UIMenuItem(lista[21], destr[21]);
			menu.AddItem(car22);
			car23 = new UIMenuItem(lista[22], destr[22]);
			menu.AddItem(car23);
			car24 = new UIMenuItem(lista[23], destr[23]);
			menu.AddItem(car24);
			car25 = new UIMenuItem(lista[24], destr[24]);
			menu.AddItem(car25);
		};

		// Keeps salvaIndex on the highlighted slot, because the save and delete keys read it.
		menu.OnIndexChange += (sender, index) =>
		{
			salvaIndex = index;
		};

		// The menu index doubles as the slot number, so choosing item 4 reads section "Car4".
		menu.OnItemSelect += (sender, item, index) =>
		{
			ScriptSettings property = ScriptSettings.Load(savedCarsIni);
			// Slots without a stored name are ignored.
			if (property.GetValue<string>("Car" + index, "NameFile", "") != "")
			{
				var player = Game.Player.Character;
				// The squared horizontal distance to the nearest street point is compared with
				// 3000. So a player about 55 units or more from a street (sqrt 3000 ≈ 54.8) hears
				// the refusal clip and gets no car.
				if (player.Position.DistanceToSquared2D(World.GetNextPositionOnStreet(player.Position)) > 3000)
				{
					if (File.Exists(PathMain + "NotNow.wav"))
					{
						SoundPlayer simpleSound = new SoundPlayer(PathMain + "NotNow.wav");
						simpleSound.Play();
						UI.ShowSubtitle("Shit sorry! I can't get here at the moment", 2300);
					}
					else UI.ShowSubtitle("NotNow.wav not Found");
				}
				else
				{
					// select must be set before SpawnCarTest, because DeliverCar and the per-tick
					// sync both read the slot from it.
					select = index;
					_menuPool.CloseAllMenus();
					SpawnCarTest();
				}
			}
		};
	}

	#endregion
	#region Functions

	/// <summary>
	/// On each tick: refresh the key settings, add the phone contact once, poll the name keyboard
	/// during a save, and keep the delivered vehicle in sync with its slot.
	/// </summary>
	private void onTick(object sender, EventArgs e)
	{
		SaveCar = config.GetValue<Keys>("Settings", "SAVE_CAR", Keys.F2);
		DelCar = config.GetValue<Keys>("Settings", "DELETE_CAR", Keys.F3);
		realMeccanico = config.GetValue<bool>("Settings", "MECCANIC_BRING_YOU_THE_CAR", true);
		Ped player = Game.Player.Character;


		if (telefono)
		{
			// Answering the call runs StartMod, which toggles the session.
			var myCont = new iFruitAddon.iFruitContact("Mechanic", 35);
			myCont.Answered += (contact) => StartMod();
			myCont.Icon = iFruitAddon.ContactIcon.LegendaryMotorsport;
			myCont.DialTimeout = 3000;
			ifruit.Contacts.Add(myCont);
			telefono = false;

		}

		// Runs on every tick so the phone add-on can process the contact added above.
		ifruit.Update();


		#region Save,Delete
		if (attivo)
		{
			if (box)
			{
				NameBox();
			}
		}

		#region Update
		// The sync below runs only while a delivered vehicle is tracked.
		if (MiaAuto != null)
		{
			// Cleared on every tick so the game never treats the delivered car as stolen.
			MiaAuto.IsStolen = false;
			if (!MiaAuto.IsAlive || !MiaAuto.IsDriveable)
			{
				// The blip turns red once the car is wrecked or cannot be driven. Nothing here
				// turns it back to white.
				Icona.Color = BlipColor.Red;
			}

			// Owner holds the character that ordered the vehicle. If the player character
			// changes, the delivered vehicle and its blip are removed and nothing more is synced.
			if (MiaAuto != null && Owner != player)
			{
				if (Icona.Exists())
				{
					Icona.Remove();
				}
				MiaAuto.Delete();
				carDelivered = false;
				MiaAuto = null;
				return;
			}

			// The ini file is read once here, before any write in this tick. Each check compares a
			// live vehicle value with the stored one and writes only when they differ, so edits
			// made to the car are persisted while it is in use.
			ScriptSettings property = ScriptSettings.Load(savedCarsIni);
			IniFile MyIni = new IniFile(savedCarsIni);

			if (!(MiaAuto.NumberPlateType == property.GetValue<NumberPlateType>("Car" + select, "plateType", NumberPlateType.BlueOnWhite1)))
			{
				MyIni.WriteValue("Car" + select, "PlateType", MiaAuto.NumberPlateType.ToString());
			}
			if (!(MiaAuto.WindowTint == property.GetValue<VehicleWindowTint>("Car" + select, "WinTint", VehicleWindowTint.Stock)))
			{
				MyIni.WriteValue("Car" + select, "WinTint", MiaAuto.WindowTint.ToString());
			}
			if (!(MiaAuto.WheelType == property.GetValue<VehicleWheelType>("Car" + select, "WheelType", VehicleWheelType.Sport)))
			{
				MyIni.WriteValue("Car" + select, "wheelType", MiaAuto.WheelType.ToString());
			}
			// Toggle mods 18, 20 and 22 are stored under the flags turboState, smokeState and
			// xenonState. DeliverCar restores them with TOGGLE_VEHICLE_MOD.
			if (!(Function.Call<bool>(GTA.Native.Hash.IS_TOGGLE_MOD_ON, MiaAuto, 18) == property.GetValue<bool>("Car" + select, "turboState", false)))
			{
				MyIni.WriteValue("Car" + select, "turboState", Function.Call<bool>(GTA.Native.Hash.IS_TOGGLE_MOD_ON, MiaAuto, 18).ToString());
			}
			if (!(Function.Call<bool>(GTA.Native.Hash.IS_TOGGLE_MOD_ON, MiaAuto, 20) == property.GetValue<bool>("Car" + select, "smokeState", false)))
			{
				MyIni.WriteValue("Car" + select, "smokeState", Function.Call<bool>(GTA.Native.Hash.IS_TOGGLE_MOD_ON, MiaAuto, 20).ToString());
			}
			if (!(Function.Call<bool>(GTA.Native.Hash.IS_TOGGLE_MOD_ON, MiaAuto, 22) == property.GetValue<bool>("Car" + select, "xenonState", false)))
			{
				MyIni.WriteValue("Car" + select, "xenonState", Function.Call<bool>(GTA.Native.Hash.IS_TOGGLE_MOD_ON, MiaAuto, 22).ToString());
			}
			if (!(MiaAuto.CanTiresBurst == property.GetValue<bool>("Car" + select, "bulletproofTiresState", false)))
			{
				MyIni.WriteValue("Car" + select, "bulletproofTiresState", MiaAuto.CanTiresBurst.ToString());
			}
			// The wheel index and the custom-tire variation for mod slot 23 are rewritten together
			// whenever either one differs. The same happens for slot 24 below.
			if (!(Function.Call<int>(GTA.Native.Hash.GET_VEHICLE_MOD, MiaAuto, 23) == property.GetValue<int>("Car" + select, "frontWheelIndex", 0)) || !(Function.Call<bool>(GTA.Native.Hash.GET_VEHICLE_MOD_VARIATION, MiaAuto, 23) == property.GetValue<bool>("Car" + select, "customTires", false)))
			{
				MyIni.WriteValue("Car" + select, "customTires", Function.Call<bool>(GTA.Native.Hash.GET_VEHICLE_MOD_VARIATION, MiaAuto, 23).ToString());
				MyIni.WriteValue("Car" + select, "frontWheelIndex", Function.Call<int>(GTA.Native.Hash.GET_VEHICLE_MOD, MiaAuto, 23).ToString());
			}
			if (!(Function.Call<int>(GTA.Native.Hash.GET_VEHICLE_MOD, MiaAuto, 24) == property.GetValue<int>("Car" + select, "bikeWheelIndex", 0)) || !(Function.Call<bool>(GTA.Native.Hash.GET_VEHICLE_MOD_VARIATION, MiaAuto, 24) == property.GetValue<bool>("Car" + select, "customTiresBikes", false)))
			{
				MyIni.WriteValue("Car" + select, "customTiresBikes", Function.Call<bool>(GTA.Native.Hash.GET_VEHICLE_MOD_VARIATION, MiaAuto, 24).ToString());
				MyIni.WriteValue("Car" + select, "bikeWheelIndex", Function.Call<int>(GTA.Native.Hash.GET_VEHICLE_MOD, MiaAuto, 24).ToString());
			}
			if (!(MiaAuto.IsExtraOn(1) == property.GetValue<bool>("Car" + select, "extra1", false)))
			{
				MyIni.WriteValue("Car" + select, "extra1", MiaAuto.IsExtraOn(1).ToString());
			}
			if (!(MiaAuto.IsExtraOn(2) == property.GetValue<bool>("Car" + select, "extra2", false)))
			{
				MyIni.WriteValue("Car" + select, "extra2", MiaAuto.IsExtraOn(2).ToString());
			}
			if (!(MiaAuto.IsExtraOn(3) == property.GetValue<bool>("Car" + select, "extra3", false)))
			{
				MyIni.WriteValue("Car" + select, "extra3", MiaAuto.IsExtraOn(3).ToString());
			}
			if (!(MiaAuto.IsExtraOn(4) == property.GetValue<bool>("Car" + select, "extra4", false)))
			{
				MyIni.WriteValue("Car" + select, "extra4", MiaAuto.IsExtraOn(4).ToString());
			}
			if (!(MiaAuto.IsExtraOn(5) == property.GetValue<bool>("Car" + select, "extra5", false)))
			{
				MyIni.WriteValue("Car" + select, "extra5", MiaAuto.IsExtraOn(5).ToString());
			}
			if (!(MiaAuto.IsExtraOn(6) == property.GetValue<bool>("Car" + select, "extra6", false)))
			{
				MyIni.WriteValue("Car" + select, "extra6", MiaAuto.IsExtraOn(6).ToString());
			}
			if (!(MiaAuto.IsExtraOn(7) == property.GetValue<bool>("Car" + select, "extra7", false)))
			{
				MyIni.WriteValue("Car" + select, "extra7", MiaAuto.IsExtraOn(7).ToString());
			}
			if (!(MiaAuto.IsExtraOn(8) == property.GetValue<bool>("Car" + select, "extra8", false)))
			{
				MyIni.WriteValue("Car" + select, "extra8", MiaAuto.IsExtraOn(8).ToString());
			}
			if (!(MiaAuto.IsExtraOn(9) == property.GetValue<bool>("Car" + select, "extra9", false)))
			{
				MyIni.WriteValue("Car" + select, "extra9", MiaAuto.IsExtraOn(9).ToString());
			}
			if (!(MiaAuto.PrimaryColor == property.GetValue<VehicleColor>("Car" + select, "PrimaryColor", VehicleColor.PureWhite)))
			{
				MyIni.WriteValue("Car" + select, "PrimaryColor", MiaAuto.PrimaryColor.ToString());
			}
			if (!(MiaAuto.SecondaryColor == property.GetValue<VehicleColor>("Car" + select, "SecondaryColor", VehicleColor.PureWhite)))
			{
				MyIni.WriteValue("Car" + select, "SecondaryColor", MiaAuto.SecondaryColor.ToString());
			}
			if (!(MiaAuto.DashboardColor == property.GetValue<VehicleColor>("Car" + select, "DashColor", VehicleColor.PureWhite)))
			{
				MyIni.WriteValue("Car" + select, "DashColor", MiaAuto.DashboardColor.ToString());
			}
			// Colours from System.Drawing are stored as ARGB integers. For example, opaque red
			// (255,255,0,0) is 0xFFFF0000, which is written as -65536, and DeliverCar turns it
			// back with Color.FromArgb.
			if (!(MiaAuto.NeonLightsColor.ToArgb() == property.GetValue<int>("Car" + select, "NeonColor", 0)))
			{
				MyIni.WriteValue("Car" + select, "NeonColor", MiaAuto.NeonLightsColor.ToArgb().ToString());
			}
			if (!(MiaAuto.PearlescentColor == property.GetValue<VehicleColor>("Car" + select, "pearlColor", VehicleColor.PureWhite)))
			{
				MyIni.WriteValue("Car" + select, "pearlColor", MiaAuto.PearlescentColor.ToString());
			}
			if (!(MiaAuto.RimColor == property.GetValue<VehicleColor>("Car" + select, "rimColor", VehicleColor.PureWhite)))
			{
				MyIni.WriteValue("Car" + select, "rimColor", MiaAuto.RimColor.ToString());
			}
			if (!(MiaAuto.TireSmokeColor.ToArgb() == property.GetValue<int>("Car" + select, "smokeColor", 0)))
			{
				MyIni.WriteValue("Car" + select, "smokeColor", MiaAuto.TireSmokeColor.ToArgb().ToString());
			}
			if (!(MiaAuto.TrimColor == property.GetValue<VehicleColor>("Car" + select, "trimColor", VehicleColor.PureWhite)))
			{
				MyIni.WriteValue("Car" + select, "trimColor", MiaAuto.TrimColor.ToString());
			}
			if (!(MiaAuto.IsNeonLightsOn(VehicleNeonLight.Back) == property.GetValue<bool>("Car" + select, "BackNeonOn", false)))
			{
				MyIni.WriteValue("Car" + select, "BackNeonOn", MiaAuto.IsNeonLightsOn(VehicleNeonLight.Back).ToString());
			}
			if (!(MiaAuto.IsNeonLightsOn(VehicleNeonLight.Front) == property.GetValue<bool>("Car" + select, "FrontNeonOn", false)))
			{
				MyIni.WriteValue("Car" + select, "FrontNeonOn", MiaAuto.IsNeonLightsOn(VehicleNeonLight.Front).ToString());
			}
			if (!(MiaAuto.IsNeonLightsOn(VehicleNeonLight.Left) == property.GetValue<bool>("Car" + select, "LeftNeonOn", false)))
			{
				MyIni.WriteValue("Car" + select, "LeftNeonOn", MiaAuto.IsNeonLightsOn(VehicleNeonLight.Left).ToString());
			}
			if (!(MiaAuto.IsNeonLightsOn(VehicleNeonLight.Right) == property.GetValue<bool>("Car" + select, "RightNeonOn", false)))
			{
				MyIni.WriteValue("Car" + select, "RightNeonOn", MiaAuto.IsNeonLightsOn(VehicleNeonLight.Right).ToString());
			}
			// stats[x] lines up with modTypes[x] and is stored as "Tune"+x. The -1 default is the
			// same one DeliverCar uses when it restores mods.
			List<int> stats = new List<int>();

			foreach (var mod in modTypes)
			{
				stats.Add(MiaAuto.GetMod(mod));
			}

			int x = 0;

			foreach (var mod in modTypes)
			{
				if (!(stats[x] == property.GetValue<int>("Car" + select, "Tune" + x, -1)))
				{
					MyIni.WriteValue("Car" + select, "Tune" + x, stats[x].ToString());
				}
				x++;
			}

			// Written on every tick as IsAlive. False marks the slot as destroyed, so Impostaz
			// shows it in red and SpawnCarTest charges the depot fee.
			MyIni.WriteValue("Car" + select, "Destroy", MiaAuto.IsAlive.ToString());
		}

		#endregion
		#endregion
	}



	/// <summary>
	/// Backspace ends the session and closes the menus. It does nothing while a save is waiting for
	/// its name, so the keyboard flow cannot be orphaned.
	/// </summary>
	private void CloseMenu(object sender, KeyEventArgs e)
	{
		if (e.KeyCode == Keys.Back && attivo && !inSave)
		{
			_menuPool.CloseAllMenus();
			attivo = false;
		}
	}

	/// <summary>
	/// Runs when the contact answers. A second call while a session is active switches it off
	/// without greeting. Turning it on plays the greeting clip and makes sure the folder and ini
	/// files exist.
	/// </summary>
	void StartMod()
	{
		attivo = !attivo;
		if (attivo)
		{
			if (File.Exists(PathMain + "NeedVehicle.wav"))
			{
				SoundPlayer simpleSound = new SoundPlayer(PathMain + "NeedVehicle.wav");
				simpleSound.Play();
				UI.ShowSubtitle("I'm on the clock, what you want, some wheels?", 2300);
			}
			else UI.ShowSubtitle("NeedVehicle.wav not Found");
			CreateAll();
		}
	}

	/// <summary>
	/// Shows text as a help message by setting up a plain string component and then displaying it
	/// from the string label.
	/// </summary>
	private void DisplayHelpTextThisFrame(string text)
	{
		Function.Call(GTA.Native.Hash._SET_TEXT_COMPONENT_FORMAT, "STRING");
		Function.Call(GTA.Native.Hash._ADD_TEXT_COMPONENT_STRING, text);
		Function.Call(GTA.Native.Hash._DISPLAY_HELP_TEXT_FROM_STRING_LABEL, 0, 0, 1, -1);
	}

	/// <summary>
	/// Builds the menu label and description for every slot. A missing NameFile shows "Empty". A
	/// slot whose Destroy value is False shows in red with the fee, so "Coupe" becomes "~r~Coupe
	/// (5000$)" with the description "~r~Destroy". A missing Destroy key counts as intact.
	/// </summary>
	public void Impostaz()
	{
		ScriptSettings property = ScriptSettings.Load(savedCarsIni);

		for (int i = 0; i < MAXVETT; i++)
		{
			lista[i] = property.GetValue<string>("Car" + i, "NameFile", "Empty");

			if (!property.GetValue<bool>("Car" + i, "Destroy", true))
			{
				destr[i] = "~r~" + "Destroy";
				lista[i] = "~r~" + lista[i] + " (5000$)";
			}
			else
			{
				destr[i] = "";
			}
		}
	}

	/// <summary>
	/// Creates the folder, an empty Saved_Cars.ini and, on first use, a Settings.ini holding the
	/// default keys F2 and F3 and delivery by the mechanic enabled.
	/// </summary>
	private void CreateAll()
	{
		if (!System.IO.Directory.Exists(PathMain))
		{
			System.IO.Directory.CreateDirectory(PathMain);
		}
		if (!File.Exists(savedCarsIni))
		{
			// The stream returned by File.Create is closed at once, so the file is released before
			// IniFile later writes to it.
			File.Create(savedCarsIni).Close();
		}

		if (!File.Exists(setting))
		{
			File.Create(setting).Close();
			ini.IniFile MyIni = new IniFile(setting);
			MyIni.WriteValue("Settings", "SAVE_CAR", "F2");
			MyIni.WriteValue("Settings", "DELETE_CAR", "F3");
			MyIni.WriteValue("Settings", "MECCANIC_BRING_YOU_THE_CAR", "true");
		}
	}

	/// <summary>
	/// On the delete key during a session, every key of the highlighted slot is blanked, so the
	/// slot reads as free for SaveCarKey and shows "" in the menu.
	/// </summary>
	private void delCar(object sender, KeyEventArgs e)
	{
		ScriptSettings property = ScriptSettings.Load(savedCarsIni);
		IniFile MyIni = new IniFile(savedCarsIni);

		if (e.KeyCode == DelCar && attivo)
		{
			// A slot whose Model is already blank is skipped.
			if (property.GetValue<string>("Car" + salvaIndex, "Model", "Empty") != "")
			{
				UI.ShowSubtitle("~e~" + property.GetValue<string>("Car" + salvaIndex, "PlateNum", "Empty") + " deleted", 1000);

				MyIni.WriteValue("Car" + salvaIndex, "Model", "");
				MyIni.WriteValue("Car" + salvaIndex, "PrimaryColor", "");
				MyIni.WriteValue("Car" + salvaIndex, "SecondaryColor", "");
				MyIni.WriteValue("Car" + salvaIndex, "DashColor", "");
				MyIni.WriteValue("Car" + salvaIndex, "pearlColor", "");
				MyIni.WriteValue("Car" + salvaIndex, "rimColor", "");
				MyIni.WriteValue("Car" + salvaIndex, "smokeColor", "");
				MyIni.WriteValue("Car" + salvaIndex, "trimColor", "");
				MyIni.WriteValue("Car" + salvaIndex, "BackNeonOn", "");
				MyIni.WriteValue("Car" + salvaIndex, "FrontNeonOn", "");
				MyIni.WriteValue("Car" + salvaIndex, "LeftNeonOn", "");
				MyIni.WriteValue("Car" + salvaIndex, "RightNeonOn", "");
				MyIni.WriteValue("Car" + salvaIndex, "NeonColor", "");
				MyIni.WriteValue("Car" + salvaIndex, "wheelType", "");
				MyIni.WriteValue("Car" + salvaIndex, "WinTint", "");
				MyIni.WriteValue("Car" + salvaIndex, "turboState", "");
				MyIni.WriteValue("Car" + salvaIndex, "PlateType", "");
				MyIni.WriteValue("Car" + salvaIndex, "smokeState", "");
				MyIni.WriteValue("Car" + salvaIndex, "xenonState", "");
				MyIni.WriteValue("Car" + salvaIndex, "bulletproofTiresState", "");
				MyIni.WriteValue("Car" + salvaIndex, "customTires", "");
				MyIni.WriteValue("Car" + salvaIndex, "frontWheelIndex", "");
				MyIni.WriteValue("Car" + salvaIndex, "customTiresBikes", "");
				MyIni.WriteValue("Car" + salvaIndex, "bikeWheelIndex", "");
				MyIni.WriteValue("Car" + salvaIndex, "extra1", "");
				MyIni.WriteValue("Car" + salvaIndex, "extra2", "");
				MyIni.WriteValue("Car" + salvaIndex, "extra3", "");
				MyIni.WriteValue("Car" + salvaIndex, "extra4", "");
				MyIni.WriteValue("Car" + salvaIndex, "extra5", "");
				MyIni.WriteValue("Car" + salvaIndex, "extra6", "");
				MyIni.WriteValue("Car" + salvaIndex, "extra7", "");
				MyIni.WriteValue("Car" + salvaIndex, "extra8", "");
				MyIni.WriteValue("Car" + salvaIndex, "extra9", "");
				MyIni.WriteValue("Car" + salvaIndex, "Destroy", "");
				MyIni.WriteValue("Car" + salvaIndex, "NameFile", "");
				MyIni.WriteValue("Car" + salvaIndex, "PlateNum", "");
				// 42 matches the number of entries in modTypes, and so the number of Tune keys
				// SaveCarKey writes.
				for (int i = 0; i < 42; i++)
				{
					MyIni.WriteValue("Car" + salvaIndex, "Tune" + i, "");
				}
			}
		}
	}

	#endregion
	#region funzione Testo

	/// <summary>
	/// On the save key during a session, the current road vehicle is snapshotted into the
	/// highlighted slot, and the name keyboard then finishes the save.
	/// </summary>
	private void SaveCarKey(object sender, KeyEventArgs e)
	{
		ScriptSettings property = ScriptSettings.Load(savedCarsIni);

		if (e.KeyCode == SaveCar && attivo)
		{
			var player = Game.Player.Character;
			// Boats, helicopters, trains and planes are refused, and so is being on foot.
			if (player.IsInVehicle() && IsRoadVehicle(player.CurrentVehicle))
			{

				if (property.GetValue<string>("Car" + salvaIndex, "Model", "") != "")
				{
					UI.ShowSubtitle("~r~This slot already occuped, Press ~o~" + DelCar + " ~r~for delete this car.", 2500);
				}
				else
				{
					// Refused because onTick keeps overwriting the delivered car's slot. Saving
					// into it would mix two vehicles.
					if (MiaAuto != null && select == salvaIndex)
					{
						UI.ShowSubtitle("~r~Now you can't save in this slot.", 2500);
					}
					else if (player.IsInVehicle(MiaAuto))
					{
						UI.ShowSubtitle("~r~This vehicle is already stored.", 2500);
					}
					else
					{
						// From here on, Backspace and SpawnCarTest are blocked until NameBox
						// finishes.
						inSave = true;
						IniFile MyIni = new IniFile(savedCarsIni);
						Vehicle auto = player.CurrentVehicle;
						// The model is stored as its hash code string. DeliverCar parses it back
						// with int.Parse.
						var Model = auto.Model.GetHashCode();
						var Destroy = auto.IsAlive;
						var PrimaryColor = auto.PrimaryColor;
						var SecondaryColor = auto.SecondaryColor;
						var DashColor = auto.DashboardColor;
						var NeonColor = auto.NeonLightsColor.ToArgb();
						var pearlColor = auto.PearlescentColor;
						var rimColor = auto.RimColor;
						var smokeColor = auto.TireSmokeColor.ToArgb();
						var trimColor = auto.TrimColor;
						var BackNeonOn = auto.IsNeonLightsOn(VehicleNeonLight.Back);
						var FrontNeonOn = auto.IsNeonLightsOn(VehicleNeonLight.Front);
						var LeftNeonOn = auto.IsNeonLightsOn(VehicleNeonLight.Left);
						var RightNeonOn = auto.IsNeonLightsOn(VehicleNeonLight.Right);
						var NumPlate = auto.NumberPlate;
						var PlateType = auto.NumberPlateType;
						var WinTint = auto.WindowTint;
						var wheelType = auto.WheelType;
						var turboState = Function.Call<bool>(GTA.Native.Hash.IS_TOGGLE_MOD_ON, auto, 18);
						var smokeState = Function.Call<bool>(GTA.Native.Hash.IS_TOGGLE_MOD_ON, auto, 20);
						var xenonState = Function.Call<bool>(GTA.Native.Hash.IS_TOGGLE_MOD_ON, auto, 22);
						var bulletproofTiresState = auto.CanTiresBurst;
						var customTires = Function.Call<bool>(GTA.Native.Hash.GET_VEHICLE_MOD_VARIATION, auto, 23);
						var frontWheelIndex = auto.GetMod(VehicleMod.FrontWheels);
						var customTiresBikes = Function.Call<bool>(GTA.Native.Hash.GET_VEHICLE_MOD_VARIATION, auto, 24);
						var bikeWheelIndex = auto.GetMod(VehicleMod.BackWheels);
						// Only the first nine entries are used, and entry i stores extra i+1.
						// Extras the model does not have are saved as off.
						bool[] extra = new bool[25];

						for (int i = 0; i < 9; i++)
						{
							if (auto.ExtraExists(i + 1))
							{
								extra[i] = auto.IsExtraOn(i + 1);
							}
							else
							{
								extra[i] = false;
							}
						}
						List<int> stats = new List<int>();

						foreach (var mod in modTypes)
						{
							stats.Add(auto.GetMod(mod));
						}

						// Model is written first, so the slot already counts as occupied while the
						// name is being typed. NameBox blanks it again if the keyboard is
						// cancelled. NameFile and PlateNum are written only by NameBox.
						MyIni.WriteValue("Car" + salvaIndex, "Model", Model.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "PrimaryColor", PrimaryColor.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "SecondaryColor", SecondaryColor.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "DashColor", DashColor.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "pearlColor", pearlColor.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "rimColor", rimColor.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "smokeColor", smokeColor.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "trimColor", trimColor.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "BackNeonOn", BackNeonOn.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "FrontNeonOn", FrontNeonOn.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "LeftNeonOn", LeftNeonOn.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "RightNeonOn", RightNeonOn.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "NeonColor", NeonColor.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "wheelType", wheelType.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "WinTint", WinTint.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "turboState", turboState.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "PlateType", PlateType.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "smokeState", smokeState.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "xenonState", xenonState.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "bulletproofTiresState", bulletproofTiresState.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "customTires", customTires.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "frontWheelIndex", frontWheelIndex.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "customTiresBikes", customTiresBikes.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "bikeWheelIndex", bikeWheelIndex.ToString());
						MyIni.WriteValue("Car" + salvaIndex, "extra1", extra[0].ToString());
						MyIni.WriteValue("Car" + salvaIndex, "extra2", extra[1].ToString());
						MyIni.WriteValue("Car" + salvaIndex, "extra3", extra[2].ToString());
						MyIni.WriteValue("Car" + salvaIndex, "extra4", extra[3].ToString());
						MyIni.WriteValue("Car" + salvaIndex, "extra5", extra[4].ToString());
						MyIni.WriteValue("Car" + salvaIndex, "extra6", extra[5].ToString());
						MyIni.WriteValue("Car" + salvaIndex, "extra7", extra[6].ToString());
						MyIni.WriteValue("Car" + salvaIndex, "extra8", extra[7].ToString());
						MyIni.WriteValue("Car" + salvaIndex, "extra9", extra[8].ToString());
						MyIni.WriteValue("Car" + salvaIndex, "Destroy", Destroy.ToString());

						for (int i = 0; i < stats.Count; i++)
						{
							MyIni.WriteValue("Car" + salvaIndex, "Tune" + i, stats[i].ToString());
						}

						Function.Call(GTA.Native.Hash.DISPLAY_ONSCREEN_KEYBOARD, true, "", "", "Car Name", "", "", "", 8);
						// onTick now calls NameBox on every tick until the keyboard returns a
						// final status.
						box = true;
					}
				}
			}
			else
			{
				UI.ShowSubtitle("~r~Can't store this vehicle!", 2500);
			}
		}
	}

	/// <summary>
	/// Polls the on-screen keyboard opened by SaveCarKey. Once the name is confirmed, the vehicle
	/// the player sits in is replaced by a fresh copy spawned from the slot, so from then on that
	/// copy is the tracked car.
	/// </summary>
	private void NameBox()
	{
		int status = Function.Call<int>(GTA.Native.Hash.UPDATE_ONSCREEN_KEYBOARD);

			// Status 1 means the input was confirmed. Status 0 means it is still being edited and
			// leaves box set, so polling continues on the next tick. Any other status ends the save
			// without a name and frees the slot again.
			if (status == 1)
			{
				ini.IniFile MyIni = new IniFile(savedCarsIni);
				string toInsert = Function.Call<string>(GTA.Native.Hash.GET_ONSCREEN_KEYBOARD_RESULT);
				// The typed text serves as both the menu name and the plate. Typing "Blue" gives
				// NameFile=Blue, PlateNum=Blue, and the spawned car's plate reads Blue.
				MyIni.WriteValue("Car" + salvaIndex, "NameFile", toInsert);
				MyIni.WriteValue("Car" + salvaIndex, "PlateNum", toInsert);
				lista[salvaIndex] = toInsert;
				box = false;
				Script.Wait(50);
				// Must be false before SpawnCarTest, which does nothing while a save is in
				// progress.
				inSave = false;
				var player = Game.Player.Character;
				player.CurrentVehicle.Delete();
				select = salvaIndex;
				SpawnCarTest();
				_menuPool.CloseAllMenus();
			}
			else if (status != 0)
			{
				// A cancel blanks only Model. That is enough for SaveCarKey to treat the slot as
				// free again.
				IniFile MyIni = new IniFile(savedCarsIni);
				MyIni.WriteValue("Car" + salvaIndex, "Model", "");
				box = false;
				inSave = false;
			}
	}






	/// <summary>
	/// Spawns the car in slot select unless a save is in progress. An intact car is delivered for
	/// free. A destroyed one (Destroy False) costs 5000, is refused with a clip when the player has
	/// less, and otherwise comes from the depot.
	/// </summary>
	void SpawnCarTest()
	{
		ScriptSettings property = ScriptSettings.Load(savedCarsIni);
		if (!inSave)
		{


			// A missing Destroy key counts as intact.
			if (property.GetValue<bool>("Car" + select, "Destroy", true))
			{
				MiaAuto = DeliverCar();
			}
			else
			{
				if (Game.Player.Money < 5000)
				{
					if (File.Exists(PathMain + "NotNow.wav"))
					{
						SoundPlayer simpleSound = new SoundPlayer(PathMain + "NotNow.wav");
						simpleSound.Play();
						UI.ShowSubtitle("Shit sorry! I can't get here at the moment, You Need 5000$!", 2400);
					}
					else UI.ShowSubtitle("NotNow.wav not Found");
				}
				else
				{
					Function.Call(GTA.Native.Hash._SET_NOTIFICATION_TEXT_ENTRY, "STRING");
					Function.Call(GTA.Native.Hash._ADD_TEXT_COMPONENT_STRING, "Your car is at our depot\nYou pay 5000$ for insurance");
					Function.Call(GTA.Native.Hash._SET_NOTIFICATION_MESSAGE, "CHAR_MP_MORS_MUTUAL", "CHAR_MP_MORS_MUTUAL", false, 4, "MORS MUTUAL", "");
					Function.Call<int>(GTA.Native.Hash._DRAW_NOTIFICATION, false, true);
					// The balance is at least 5000 here, so the subtraction is never negative and
					// Abs leaves it unchanged. For example, 7200 becomes 2200.
					Game.Player.Money = Math.Abs(Game.Player.Money - 5000);
					// This sends the spawn to the depot and skips the drive to the player. It is
					// reset at the end of DeliverCar.
					assicurazione = true;
					MiaAuto = DeliverCar();
				}
			}
		}
	}

	/// <summary>
	/// Replaces any previous delivery, spawns the model stored in slot select, applies every saved
	/// property, names its blip and plate, and either sends the driver to the player or leaves the
	/// car at its spawn point. It sets Owner, which onTick uses to drop the car if the character
	/// changes.
	/// </summary>
	Vehicle DeliverCar()
	{
		Ped player = Game.Player.Character;
		Owner = player;
		Vehicle InVei = player.CurrentVehicle;
		if (carDelivered)
		{
			// If the player is inside the old car they are made to leave it, with ragdoll off for
			// the 2 s wait. Then its blip is removed and the car is deleted before the new one is
			// spawned.
			if (MiaAuto.Exists())
			{
				if (InVei == MiaAuto)
				{
					player.Task.LeaveVehicle();
					player.CanRagdoll = false;
					Script.Wait(2000);
					player.CanRagdoll = true;
				}
				if (Icona.Exists())
				{
					Icona.Remove();
				}
				carDelivered = false;
				MiaAuto.Delete();
			}
		}
		carDelivered = true;


		ScriptSettings property = ScriptSettings.Load(savedCarsIni);
		model[select] = property.GetValue<string>("Car" + select, "Model", "Empty");
		// The slot must hold a numeric Model, the hash text that SaveCarKey writes. Anything else
		// makes int.Parse throw.
		modelINT[select] = int.Parse(model[select]);
		PlateNum[select] = property.GetValue<string>("Car" + select, "PlateNum", "Empty");
		var vett = World.CreateVehicle(modelINT[select], SpawnPos(realMeccanico, assicurazione));

		// The blip is made through the native ADD_BLIP_FOR_ENTITY and stays tied to the vehicle,
		// so it moves with it.
		Icona = Function.Call<Blip>(GTA.Native.Hash.ADD_BLIP_FOR_ENTITY, vett);
		Icona.HideNumber();
		Icona.Sprite = BlipSprite.PersonalVehicleCar;
		Icona.IsFlashing = false;
		Icona.ShowRoute = false;
		lista[select] = property.GetValue<string>("Car" + select, "NameFile", "Empty");
		Icona.Name = lista[select];
		Icona.Color = BlipColor.White;
		Icona.Scale = 1f;


		// The driver is needed for the drive to the player. It is deleted below when no drive
		// happens.
		Ped mecca = vett.CreatePedOnSeat(VehicleSeat.Driver, (PedHash)(-140033735));
		vett.NumberPlateType = property.GetValue<NumberPlateType>("Car" + select, "plateType", NumberPlateType.BlueOnWhite1);
		vett.WindowTint = property.GetValue<VehicleWindowTint>("Car" + select, "WinTint", VehicleWindowTint.Stock);
		vett.WheelType = property.GetValue<VehicleWheelType>("Car" + select, "WheelType", VehicleWheelType.Sport);
		Function.Call(GTA.Native.Hash.TOGGLE_VEHICLE_MOD, vett, 18, property.GetValue<bool>("Car" + select, "turboState", false));
		Function.Call(GTA.Native.Hash.TOGGLE_VEHICLE_MOD, vett, 20, property.GetValue<bool>("Car" + select, "smokeState", false));
		Function.Call(GTA.Native.Hash.TOGGLE_VEHICLE_MOD, vett, 22, property.GetValue<bool>("Car" + select, "xenonState", false));
		vett.CanTiresBurst = property.GetValue<bool>("Car" + select, "bulletproofTiresState", false);
		Function.Call(GTA.Native.Hash.SET_VEHICLE_MOD, vett, 23, property.GetValue<int>("Car" + select, "frontWheelIndex", 0), property.GetValue<bool>("Car" + select, "customTires", false));
		Function.Call(GTA.Native.Hash.SET_VEHICLE_MOD, vett, 24, property.GetValue<int>("Car" + select, "bikeWheelIndex", 0), property.GetValue<bool>("Car" + select, "customTiresBikes", false));
		vett.ToggleExtra(1, property.GetValue<bool>("Car" + select, "extra1", false));
		vett.ToggleExtra(2, property.GetValue<bool>("Car" + select, "extra2", false));
		vett.ToggleExtra(3, property.GetValue<bool>("Car" + select, "extra3", false));
		vett.ToggleExtra(4, property.GetValue<bool>("Car" + select, "extra4", false));
		vett.ToggleExtra(5, property.GetValue<bool>("Car" + select, "extra5", false));
		vett.ToggleExtra(6, property.GetValue<bool>("Car" + select, "extra6", false));
		vett.ToggleExtra(7, property.GetValue<bool>("Car" + select, "extra7", false));
		vett.ToggleExtra(8, property.GetValue<bool>("Car" + select, "extra8", false));
		vett.ToggleExtra(9, property.GetValue<bool>("Car" + select, "extra9", false));
		vett.PrimaryColor = property.GetValue<VehicleColor>("Car" + select, "PrimaryColor", VehicleColor.PureWhite);
		vett.SecondaryColor = property.GetValue<VehicleColor>("Car" + select, "SecondaryColor", VehicleColor.PureWhite);
		vett.DashboardColor = property.GetValue<VehicleColor>("Car" + select, "DashColor", VehicleColor.PureWhite);
		// NeonColor and smokeColor are the ARGB integers saved as text. The value -65536, for
		// example, gives opaque red.
		Color neonColor = Color.FromArgb(Convert.ToInt32(property.GetValue<string>("Car" + select, "NeonColor", "Empty")));
		vett.NeonLightsColor = neonColor;
		vett.PearlescentColor = property.GetValue<VehicleColor>("Car" + select, "pearlColor", VehicleColor.PureWhite);
		vett.RimColor = property.GetValue<VehicleColor>("Car" + select, "rimColor", VehicleColor.PureWhite);
		Color smokeColor = Color.FromArgb(Convert.ToInt32(property.GetValue<string>("Car" + select, "smokeColor", "Empty")));
		vett.NeonLightsColor = neonColor;
		vett.TireSmokeColor = smokeColor;
		vett.TrimColor = property.GetValue<VehicleColor>("Car" + select, "trimColor", VehicleColor.PureWhite);
		vett.SetNeonLightsOn(VehicleNeonLight.Back, property.GetValue<bool>("Car" + select, "BackNeonOn", false));
		vett.SetNeonLightsOn(VehicleNeonLight.Front, property.GetValue<bool>("Car" + select, "FrontNeonOn", false));
		vett.SetNeonLightsOn(VehicleNeonLight.Left, property.GetValue<bool>("Car" + select, "LeftNeonOn", false));
		vett.SetNeonLightsOn(VehicleNeonLight.Right, property.GetValue<bool>("Car" + select, "RightNeonOn", false));
		int x = 0;
		// InstallModKit runs before each SetMod, and the Tune index follows the modTypes order
		// used when saving.
		foreach (var mod in modTypes)
		{
			vett.InstallModKit();
			vett.SetMod(mod, property.GetValue<int>("Car" + select, "Tune" + x, -1), true);
			x++;
		}
		vett.NumberPlate = PlateNum[select];

		if (File.Exists(PathMain + "ImComing.wav"))
		{
			SoundPlayer simpleSound = new SoundPlayer(PathMain + "ImComing.wav");
			simpleSound.Play();
			UI.ShowSubtitle("I'ts coming atcha", 2000);
		}
		else UI.ShowSubtitle("ImComing.wav not Found");

		// The driver drives to the street point nearest the player, gets out, runs to the sidewalk
		// and uses a phone. With delivery by the mechanic disabled, or for a depot spawn, the
		// driver is removed and the car waits where it spawned.
		if (realMeccanico && !assicurazione)
		{
			TaskSequence tasks = new TaskSequence();
			tasks.AddTask.DriveTo(vett, World.GetNextPositionOnStreet(player.Position), 5.0f, 30.0f, 7);
			tasks.AddTask.LeaveVehicle();
			tasks.AddTask.RunTo(World.GetNextPositionOnSidewalk(mecca.Position));
			tasks.AddTask.UseMobilePhone();
			tasks.Close(false); //Close() completets the task sequence and needs to be called before the Task Sequence can be run
			mecca.Task.PerformSequence(tasks);
		}
		else
		{
			mecca.Delete();
		}
		// Delivering ends the session, and the depot flag is cleared for the next call.
		attivo = false;
		assicurazione = false;
		return vett;
	}

	/// <summary>
	/// Every class passes except boats, helicopters, trains and planes.
	/// </summary>
	internal static bool IsRoadVehicle(Vehicle v)
	{
		return v.ClassType != VehicleClass.Boats && v.ClassType != VehicleClass.Helicopters && v.ClassType != VehicleClass.Trains && v.ClassType != VehicleClass.Planes;
	}

	/// <summary>
	/// A depot spawn always uses the fixed depot position, whatever realMeccanico says. Otherwise a
	/// car for the mechanic to drive spawns on a street near a point 20 units around the player,
	/// and without the mechanic it spawns on the street point nearest the player.
	/// </summary>
	private static Vector3 SpawnPos(bool realMeccanico, bool assicurazione)
	{
		Ped player = Game.Player.Character;
		if (realMeccanico)
		{
			if (assicurazione)
			{
				return new Vector3(-220.068f, -1162.094f, 22.664f);
			}
			else
			{
				return World.GetNextPositionOnStreet(player.Position.Around(20.0f), true);
			}
		}
		else
		{
			if (assicurazione)
			{
				return new Vector3(-220.068f, -1162.094f, 22.664f);
			}
			else
			{
				return World.GetNextPositionOnStreet(player.Position, true);
			}
		}
	}
	#endregion
}
