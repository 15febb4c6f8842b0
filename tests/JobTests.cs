using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using ini;
using Xunit;

public class JobTests : HostTest
{
	[Fact]
	public void PhoneContactTogglesTheMechanic()
	{
		Script = new MechanicScript();
		// The first call turns the mechanic on. The missing sound shows as a subtitle, and both
		// ini files are created, Settings with the default keys F2 and F3 and delivery by driver
		// on.
		CallMechanic();
		Assert.Contains("subtitle: NeedVehicle.wav not Found", Output.ToString());
		Assert.True(File.Exists(Cars));
		ScriptSettings settings = ScriptSettings.Load(Settings);
		Assert.Equal(Keys.F2, settings.GetValue("Settings", "SAVE_CAR", Keys.None));
		Assert.Equal(Keys.F3, settings.GetValue("Settings", "DELETE_CAR", Keys.None));
		Assert.True(settings.GetValue("Settings", "MECCANIC_BRING_YOU_THE_CAR", false));

		// A second call turns it off again, so M no longer opens the menu.
		CallMechanic();
		Key(Keys.M);
		Assert.DoesNotContain("menu:", Output.ToString());
	}

	[Fact]
	public void GarageMenuListsTheSlotsAndBackspaceTurnsTheMechanicOff()
	{
		// Slot 1 is marked destroyed (Destroy False), so it should list in red with the 5000$
		// price; the highlighted slot starts with "> ", and the list runs up to slot 24.
		Slot(0, "Fast");
		Slot(1, "Wreck", "Destroy", "False");
		Script = new MechanicScript();
		CallMechanic();
		Key(Keys.M);
		Assert.Contains("  > 0 Fast", Output.ToString());
		Assert.Contains("    1 ~r~Wreck (5000$) [~r~Destroy]", Output.ToString());
		Assert.Contains("    24 Empty", Output.ToString());
		Key(Keys.Down);
		Assert.Contains("menu: > 1 ~r~Wreck", Output.ToString());

		// Backspace turns the mechanic off. The output is cleared first so that earlier menu lines
		// cannot satisfy the check below.
		Key(Keys.Back);
		Output.GetStringBuilder().Clear();
		Key(Keys.M);
		Key(Keys.Down);
		Assert.DoesNotContain("menu:", Output.ToString());
	}

	[Fact]
	public void SaveStoresTheVehicleInTheHighlightedSlotAndDeliversTheNamedCopy()
	{
		Script = new MechanicScript();
		CallMechanic();
		Vehicle car = World.CreateVehicle(1234, Player.Position);
		car.InstallModKit();
		Player.CurrentVehicle = car;
		car.PrimaryColor = (VehicleColor)28;
		car.SetMod(VehicleMod.Spoilers, 3, false);
		car.ToggleExtra(1, true);
		car.ToggleExtra(9, true);
		Key(Keys.M);
		Key(Keys.F2);
		// A cancelled keyboard saves nothing: slot 0 keeps an empty Model.
		Function.CancelKeyboard();
		Tick();
		Assert.Equal("", Value(0, "Model"));
		Key(Keys.F2);
		Function.TypeOnKeyboard("Fast");
		// Ticking for about 100 ms gives the script several frames to read the typed name and
		// finish the save.
		Tick(100);

		// Spoiler index 3 lands under Tune31, the unset extra 2 is stored as False, and the typed
		// name serves as both name and plate.
		Assert.Equal(new[] { "1234", "28", "3", "True", "False", "True", "Fast", "Fast", "True" },
			new[] { "Model", "PrimaryColor", "Tune31", "extra1", "extra2", "extra9", "NameFile", "PlateNum", "Destroy" }.Select(key => Value(0, key)));
		// The saved vehicle is deleted and a fresh copy with the stored mods, plate and blip takes
		// its place.
		Assert.False(car.Exists());
		Vehicle copy = Assert.Single(World.Vehicles);
		Assert.Equal(1234, copy.Model.GetHashCode());
		Assert.Equal("Fast", copy.NumberPlate);
		Assert.Equal((VehicleColor)28, copy.PrimaryColor);
		Assert.Equal(3, copy.GetMod(VehicleMod.Spoilers));
		Assert.True(copy.IsExtraOn(1) && copy.IsExtraOn(9));
		Assert.True(copy.AttachedBlip.Exists());
	}

	[Fact]
	public void SaveRefusesBoatsTheDeliveredSlotOccupiedSlotsAndTheDeliveredVehicle()
	{
		Slot(2, "Taken");
		Script = new MechanicScript();
		CallMechanic();
		Vehicle boat = World.CreateVehicle(5, Player.Position);
		boat.ClassType = VehicleClass.Boats;
		Player.CurrentVehicle = boat;
		Key(Keys.M);
		Key(Keys.F2);
		Player.CurrentVehicle = World.CreateVehicle(77, Player.Position);
		Key(Keys.Down);
		Key(Keys.Down);
		Key(Keys.F2);
		Key(Keys.Enter);
		CallMechanic();
		Key(Keys.M);
		Key(Keys.F3);
		Key(Keys.F2);
		Player.CurrentVehicle = World.Vehicles.Last();
		Key(Keys.Down);
		Key(Keys.F2);

		// Four refusals in this order: the boat, slot 2 already taken, the slot just delivered
		// after it was deleted, and the delivered vehicle offered for slot 3. None of them opened
		// the keyboard or wrote a Model to slot 0 or 3.
		string[] refusals = Output.ToString().Split('\n').Where(line => line.StartsWith("subtitle: ~r~")).ToArray();
		Assert.Equal(4, refusals.Length);
		Assert.Contains("Can't store this vehicle!", refusals[0]);
		Assert.Contains("This slot already occuped", refusals[1]);
		Assert.Contains("Now you can't save in this slot.", refusals[2]);
		Assert.Contains("This vehicle is already stored.", refusals[3]);
		Assert.DoesNotContain("keyboard:", Output.ToString());
		Assert.Equal("missing missing", Value(0, "Model") + " " + Value(3, "Model"));
	}

	[Fact]
	public void DeleteEmptiesEveryKeyOfTheHighlightedSlot()
	{
		Slot(0, "Keep");
		Slot(1, "Gone", "Tune5", "2");
		Script = new MechanicScript();
		CallMechanic();
		Key(Keys.M);
		Key(Keys.Down);
		Key(Keys.F3);
		Assert.Contains("subtitle: ~e~Gone deleted", Output.ToString());
		// Car1 is the last section, so every line after its header is one of its keys, including
		// the extra Tune5, and each must be emptied to "key=".
		Assert.All(File.ReadAllLines(Cars).SkipWhile(line => line != "[Car1]").Skip(1), line => Assert.EndsWith("=", line));
		Assert.Equal("Keep", Value(0, "NameFile"));
		// Delivering the emptied slot spawns nothing.
		Key(Keys.Enter);
		Assert.Empty(World.Vehicles);
	}

	[Fact]
	public void DeliverSpawnsTheStoredVehicleAndItsDriverBringsItToTheStreet()
	{
		// Slot 3 carries neon colour -65536 (opaque red), the back neon, extra 4, turbo (toggle
		// slot 18) and Tune31 3, which should come back as spoiler index 3.
		Slot(3, "Fast", "PrimaryColor", "28", "NeonColor", "-65536", "BackNeonOn", "True", "extra4", "True", "turboState", "True", "Tune31", "3");
		Script = new MechanicScript();
		CallMechanic();
		Key(Keys.M);
		Key(Keys.Down);
		Key(Keys.Down);
		Key(Keys.Down);
		Key(Keys.Enter);

		Vehicle car = Assert.Single(World.Vehicles);
		Assert.Equal(1234, car.Model.GetHashCode());
		Assert.Equal("Fast", car.NumberPlate);
		Assert.Equal((VehicleColor)28, car.PrimaryColor);
		Assert.Equal(-65536, car.NeonLightsColor.ToArgb());
		Assert.True(car.IsNeonLightsOn(VehicleNeonLight.Back) && car.IsExtraOn(4) && Function.Call<bool>(Hash.IS_TOGGLE_MOD_ON, car, 18));
		Assert.Equal(3, car.GetMod(VehicleMod.Spoilers));
		Assert.Equal("Fast", car.AttachedBlip.Name);
		Assert.Equal(BlipColor.White, car.AttachedBlip.Color);
		// The stub's street point for x = 0 is the origin. The driver, left on foot, ends on the
		// stub's sidewalk at y = 5.
		Assert.Equal(new Vector3(0, 0, 0), car.Position);
		Ped driver = Assert.Single(World.Peds);
		Assert.False(driver.IsInVehicle());
		Assert.Equal(5, driver.Position.Y);
	}

	[Fact]
	public void DeliverIgnoresEmptySlotsRefusesFarFromTheStreetAndKeepsOneVehicle()
	{
		// Delivery without a driver: the car appears on the street point itself and no ped is
		// made.
		new IniFile(Settings).WriteValue("Settings", "MECCANIC_BRING_YOU_THE_CAR", "false");
		Slot(1, "Fast");
		Script = new MechanicScript();
		CallMechanic();
		Key(Keys.M);
		// Enter on the empty slot 0 does nothing. At y = 100 the player counts as too far from the
		// street for slot 1, while at (40, 30) the car appears at (40, 0, 0).
		Key(Keys.Enter);
		Key(Keys.Down);
		Player.Position = new Vector3(0, 100, 0);
		Key(Keys.Enter);
		Assert.Contains("subtitle: NotNow.wav not Found", Output.ToString());
		Assert.Empty(World.Vehicles);

		Player.Position = new Vector3(40, 30, 0);
		Key(Keys.Enter);
		Vehicle first = Assert.Single(World.Vehicles);
		Assert.Equal(new Vector3(40, 0, 0), first.Position);
		Assert.Empty(World.Peds);

		// Delivering again while seated in the first car deletes it, leaves the player on foot and
		// keeps exactly one delivered vehicle.
		Player.CurrentVehicle = first;
		CallMechanic();
		Key(Keys.M);
		Key(Keys.Enter);
		Assert.False(first.Exists() || Player.IsInVehicle());
		Assert.NotSame(first, Assert.Single(World.Vehicles));
	}

	[Fact]
	public void DepotReleasesADestroyedVehicleOnlyFor5000()
	{
		// With 4999, one short of the 5000 price, the release is refused and the money is
		// untouched. After M the highlight is still on slot 1, so 7200 pays 5000, leaving 2200,
		// and the car waits at the depot with no driver.
		Slot(1, "Fast", "Destroy", "False");
		Game.Player.Money = 4999;
		Script = new MechanicScript();
		CallMechanic();
		Key(Keys.M);
		Key(Keys.Down);
		Key(Keys.Enter);
		Assert.Contains("subtitle: NotNow.wav not Found", Output.ToString());
		Assert.Empty(World.Vehicles);
		Assert.Equal(4999, Game.Player.Money);

		Game.Player.Money = 7200;
		Key(Keys.M);
		Key(Keys.Enter);
		Assert.Contains("notification: MORS MUTUAL: Your car is at our depot", Output.ToString());
		Assert.Equal(2200, Game.Player.Money);
		Assert.Equal(new Vector3(-220.068f, -1162.094f, 22.664f), Assert.Single(World.Vehicles).Position);
		Assert.Empty(World.Peds);
	}

	[Fact]
	public void SyncWritesTheDeliveredVehicleBackAndDropsItWithTheCharacter()
	{
		// After a tick, the delivered car's changes should be written back to slot 1: spoiler 5 as
		// Tune31, colour 12 and front wheel 7. turboState and customTires stay False, and a later
		// wheel change is written too.
		Slot(1, "Fast", "turboState", "False", "Tune16", "5", "frontWheelIndex", "5", "customTires", "False");
		Script = new MechanicScript();
		CallMechanic();
		Key(Keys.M);
		Key(Keys.Down);
		Key(Keys.Enter);
		Vehicle car = Assert.Single(World.Vehicles);
		Player.CurrentVehicle = car;
		car.SetMod(VehicleMod.Spoilers, 5, false);
		car.PrimaryColor = (VehicleColor)12;
		car.SetMod(VehicleMod.FrontWheels, 7, false);
		Tick();
		Assert.Equal(new[] { "5", "12", "False", "7", "False" },
			new[] { "Tune31", "PrimaryColor", "turboState", "frontWheelIndex", "customTires" }.Select(key => Value(1, key)));
		car.SetMod(VehicleMod.FrontWheels, 9, false);
		Tick();
		Assert.Equal("9", Value(1, "frontWheelIndex"));

		// Wrecking turns the blip red and marks the slot destroyed with Destroy False.
		car.Wreck();
		Tick();
		Assert.Equal(BlipColor.Red, car.AttachedBlip.Color);
		Assert.Equal("False", Value(1, "Destroy"));

		// After the character changes, the car and its blip are removed and the slot is no longer
		// written, so a Destroy value set by hand survives the next tick.
		Game.Player.Character = new Ped();
		Tick();
		Assert.False(car.Exists() || car.AttachedBlip.Exists());
		Assert.Empty(World.Vehicles);
		new IniFile(Cars).WriteValue("Car1", "Destroy", "True");
		Tick();
		Assert.Equal("True", Value(1, "Destroy"));
	}
}

public class IniFileTests
{
	[Fact]
	public void WriteValueReplacesInPlaceElseAddsKeyOrSection()
	{
		// The key is matched without regard to case but keeps its spelling in the file
		// ("PlateType=B"). NameFile goes after Car0's last non-blank line, before the blank one,
		// an empty value leaves "Model=", and Car2 is appended. After the delete, the file is
		// created anew with just the new section.
		string path = Path.GetTempFileName();
		File.WriteAllLines(path, new[] { "; saved cars", "[Car0]", "Model=1", "PlateType=A", "", "[Car1]", "Model=2" });
		var ini = new IniFile(path);
		ini.WriteValue("car0", "platetype", "B");
		ini.WriteValue("Car0", "NameFile", "X");
		ini.WriteValue("Car1", "Model", "");
		ini.WriteValue("Car2", "Model", "3");
		Assert.Equal(new[] { "; saved cars", "[Car0]", "Model=1", "PlateType=B", "NameFile=X", "", "[Car1]", "Model=", "[Car2]", "Model=3" }, File.ReadAllLines(path));

		File.Delete(path);
		ini.WriteValue("Settings", "SAVE_CAR", "F2");
		Assert.Equal(new[] { "[Settings]", "SAVE_CAR=F2" }, File.ReadAllLines(path));
		File.Delete(path);
	}
}
