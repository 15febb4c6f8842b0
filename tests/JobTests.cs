using System.IO;
using System.Windows.Forms;
using GTA;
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
