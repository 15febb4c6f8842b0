using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Native;
using ini;
using Xunit;

public class JobTests : HostTest
{
	[Fact]
	public void PhoneContactTogglesTheMechanic()
	{
		Script = new MechanicScript();
		CallMechanic();
		Assert.Contains("subtitle: NeedVehicle.wav not Found", Output.ToString());
		Assert.True(File.Exists(Cars));
		ScriptSettings settings = ScriptSettings.Load(Settings);
		Assert.Equal(Keys.F2, settings.GetValue("Settings", "SAVE_CAR", Keys.None));
		Assert.Equal(Keys.F3, settings.GetValue("Settings", "DELETE_CAR", Keys.None));
		Assert.True(settings.GetValue("Settings", "MECCANIC_BRING_YOU_THE_CAR", false));

		CallMechanic();
		Key(Keys.M);
		Assert.DoesNotContain("menu:", Output.ToString());
	}

	[Fact]
	public void GarageMenuListsTheSlotsAndBackspaceTurnsTheMechanicOff()
	{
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
		Key(Keys.Down);
		Key(Keys.F2);
		Function.TypeOnKeyboard("Fast");
		Tick(100);

		Assert.Equal(new[] { "1234", "28", "3", "True", "False", "True", "Fast", "Fast", "True" },
			new[] { "Model", "PrimaryColor", "Tune31", "extra1", "extra2", "extra9", "NameFile", "PlateNum", "Destroy" }.Select(key => Value(1, key)));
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
		Key(Keys.F2);
		Key(Keys.Down);
		Key(Keys.Down);
		Key(Keys.F2);
		Key(Keys.Enter);
		CallMechanic();
		Player.CurrentVehicle = World.Vehicles.Last();
		Key(Keys.M);
		Key(Keys.Down);
		Key(Keys.F2);

		string[] refusals = Output.ToString().Split('\n').Where(line => line.StartsWith("subtitle: ~r~")).ToArray();
		Assert.Equal(4, refusals.Length);
		Assert.Contains("Can't store this vehicle!", refusals[0]);
		Assert.Contains("Now you can't save in this slot.", refusals[1]);
		Assert.Contains("This slot already occuped", refusals[2]);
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
		Assert.All(File.ReadAllLines(Cars).SkipWhile(line => line != "[Car1]").Skip(1), line => Assert.EndsWith("=", line));
		Assert.Equal("Keep", Value(0, "NameFile"));
		Key(Keys.Enter);
		Assert.Empty(World.Vehicles);
	}
}

public class IniFileTests
{
	[Fact]
	public void WriteValueReplacesInPlaceElseAddsKeyOrSection()
	{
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
	}
}
