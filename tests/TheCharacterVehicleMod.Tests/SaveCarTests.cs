/*
 * Checks how the character's saved car is kept, shown and rebuilt. This covers saving and the
 * reasons a save is refused, the personal-vehicle blip per character, and releasing a wrecked car.
 * It also covers spawning the saved build, clearing a save, adopting a matching car after a
 * restart, deleting story cars, and dropping the blip during missions and loading. The saved data
 * is read back from the ini text, and the world's vehicles are found by plate.
 */
using System.Linq;
using System.Threading.Tasks;
using GTA;
using GTA.Native;
using Xunit;

public class SaveCarTests : GameTest
{
    /// <summary>
    /// This uses the same hash native the game offers, taken as a signed int and turned into text.
    /// That is the form compared with the ini's VehicleHash value.
    /// </summary>
    static readonly string SultanHash = Function.Call<int>(Hash.GET_HASH_KEY, "sultan").ToString();

    [Fact]
    public void SaveCurrentVehicleWritesTheCarToTheCharactersSection()
    {
        Start(Settings("True"));

        Assert.Contains("Notify: ~b~Vehicle~w~ saved.", SaveCar("MYCAR001", "tune PrimaryColor 27", "tune Engine 3", "tune WindowTint 1"));
        Assert.Equal(SultanHash, IniValue("Michael", "VehicleHash"));
        Assert.Equal("MYCAR001", IniValue("Michael", "PlateNumber"));
        Assert.Equal("27", IniValue("Michael", "PrimaryColor"));
        Assert.Equal("3", IniValue("Michael", "Engine"));
        Assert.Equal("1", IniValue("Michael", "WindowTint"));
        // Mod slots that were not tuned are stored as -1, and a new vehicle's health of 1000 is
        // stored as is.
        Assert.Equal("-1", IniValue("Michael", "Brakes"));
        Assert.Equal("1000", IniValue("Michael", "VehicleHealth"));
        // Saving also marks the car as a mission entity.
        Assert.True(IsMissionEntity(Car("MYCAR001")));
    }

    [Fact]
    public void SaveIsRefusedForEachReason()
    {
        Start();
        // The refusals are checked in order: each later case clears the earlier reasons. Here only
        // the disabled mod blocks the save, because the mod starts off.
        Assert.Contains("~r~The mod is not enabled!", SelectInMainMenu("Save Current Vehicle"));

        Run("key K");
        Assert.Contains("~r~Must be in a car to save!", SelectInMainMenu("Save Current Vehicle"));

        Run("spawn tailgater STORY001", "enter");
        Assert.Contains("~r~Cannot save story mode vehicle!", SelectInMainMenu("Save Current Vehicle"));

        Run("exit", "walk 0 -50 0", "spawn sultan MISSION1", "enter");
        // The car is marked as a mission entity before saving, which is the only difference from a
        // car that could be saved.
        Function.Call(Hash.SET_ENTITY_AS_MISSION_ENTITY, Car("MISSION1").Handle, true, false);
        Assert.Contains("~r~Cannot save mission vehicle!", SelectInMainMenu("Save Current Vehicle"));

        Run("exit", "walk 0 -100 0", "as a_m_y_hipster_01", "spawn sultan HIPSTER1", "enter");
        Assert.Contains("~r~Unknown player model!", SelectInMainMenu("Save Current Vehicle"));
        // None of the refused saves wrote a Michael section.
        Assert.DoesNotContain("[Michael]", Ini);
    }

    [Fact]
    public void SaveCarBlipShowsWhileThePlayerIsOutOfItAndOtherCharactersBlipsGo()
    {
        Start(Settings("True"));
        SaveCar("MYCAR001");

        Blip blip = Car("MYCAR001").CurrentBlip;
        // The blip is absent while the player sits in the saved car, and appears only once they
        // get out.
        Assert.False(blip.Exists());
        Assert.Contains("blip PersonalVehicleCar colour 3 \"Personal Vehicle\"", Run("exit", "show"));
        Assert.DoesNotContain("blip PersonalVehicleCar", Run("enter", "show"));

        Run("exit", "walk 0 -50 0", "as player_one");
        SaveCar("FRANK001");
        // Franklin's car gets blip colour 2, where Michael's got 3.
        Assert.Contains("colour 2 \"Personal Vehicle\"", Run("exit", "show"));
        Run("as player_zero");
        // Switching back to Michael removes Franklin's blip and gives Michael's car the
        // personal-vehicle sprite again.
        Assert.False(Car("FRANK001").CurrentBlip.Exists());
        Assert.Equal(BlipSprite.PersonalVehicleCar, Car("MYCAR001").CurrentBlip.Sprite);
    }

    [Fact]
    public void WreckedSaveCarIsReleasedAndTheSaveKept()
    {
        Start(Settings("True"));
        SaveCar("MYCAR001");
        Run("exit", "set health 0");

        // A car at zero health is released from mission status and loses its blip, but the ini
        // still holds the save.
        Assert.False(IsMissionEntity(Car("MYCAR001")));
        Assert.False(Car("MYCAR001").CurrentBlip.Exists());
        Assert.Equal(SultanHash, IniValue("Michael", "VehicleHash"));
    }

    [Fact]
    public void SpawnSavedVehicleBuildsTheSavedCarInPlaceOfAParkedOne()
    {
        Start(Settings("True"));
        SaveCar("MYCAR001", "tune PrimaryColor 27", "tune Engine 3", "tune WindowTint 1");
        Run("exit", "set health 0");
        Vehicle wreck = Car("MYCAR001");

        SelectInMainMenu("Spawn Saved Vehicle");

        Vehicle car = Car("MYCAR001");
        // Car uses Single, so only one vehicle now carries the plate: the rebuilt car with the
        // saved tuning replaced the wreck near the player.
        Assert.NotSame(wreck, car);
        Assert.Equal(SultanHash, car.Model.Hash.ToString());
        Assert.Equal(27, (int)car.PrimaryColor);
        Assert.Equal(3, car.GetMod(VehicleMod.Engine));
        Assert.Equal(1, (int)car.WindowTint);
        Assert.True(IsMissionEntity(car));
        // A second spawn while the saved car is already on the map is refused with a message
        // rather than building another one.
        Assert.Contains("~b~Michael's~w~ save car is on the map.", SelectInMainMenu("Spawn Saved Vehicle"));

        Run("key K");
        Assert.Contains("~r~The mod is not enabled!", SelectInMainMenu("Spawn Saved Vehicle"));
    }

    [Fact]
    public void SpawnWithNoParkedCarNearbyUsesAPlaceholder()
    {
        Start(Settings("True"));
        SaveCar("MYCAR001");
        Run("exit", "set health 0", "walk 0 -100 0");

        SelectInMainMenu("Spawn Saved Vehicle");

        // With the player 100 units from the wreck, the wreck is left where it was. A new
        // mission-entity car with the same plate is built near the player, at Y below -50.
        Assert.Equal(2, World.GetAllVehicles().Count(v => v.NumberPlate == "MYCAR001"));
        Assert.Contains(World.GetAllVehicles(), v => v.NumberPlate == "MYCAR001" && v.Position.Y < -50 && IsMissionEntity(v));
    }

    [Fact]
    public void ClearBlanksTheSaveAndReleasesTheCar()
    {
        Start(Settings("True"));
        SaveCar("MYCAR001");
        Run("exit");

        Assert.Contains("~b~Save~w~ cleared!", SelectInMainMenu("Clear Current Save Vehicle"));
        // Clearing keeps the keys but leaves their values empty.
        Assert.Equal("", IniValue("Michael", "VehicleHash"));
        Assert.Equal("", IniValue("Michael", "PlateNumber"));
        Assert.False(IsMissionEntity(Car("MYCAR001")));
        Assert.False(Car("MYCAR001").CurrentBlip.Exists());
        Assert.Contains("~b~Michael~w~ has no save car.", SelectInMainMenu("Spawn Saved Vehicle"));

        Run("as player_one");
        // Franklin has nothing saved, so clearing reports that no save was found.
        Assert.Contains("No ~g~save~w~ found!", SelectInMainMenu("Clear Current Save Vehicle"));
    }

    [Fact]
    public void CarWithTheSavedModelAndPlateIsAdoptedOnANewStart()
    {
        Start(Settings("True"));
        SaveCar("MYCAR001");

        Start();
        // After a restart, only the sultan whose plate matches the saved one is adopted and gets
        // the personal-vehicle blip.
        Run("spawn sultan OTHER001", "spawn sultan MYCAR001");

        Assert.False(Car("OTHER001").CurrentBlip.Exists());
        Assert.Contains("colour 3 \"Personal Vehicle\"", Run("show"));
        Assert.Equal("Personal Vehicle", Car("MYCAR001").CurrentBlip.Name);

        Run("walk 0 -100 0");
        SelectInMainMenu("Spawn Saved Vehicle");
        Assert.Contains(World.GetAllVehicles(), v => v.NumberPlate == "MYCAR001" && v.Position.Y < -50 && IsMissionEntity(v));
        // Spawning the saved car elsewhere leaves just one blip in the world, so the adopted car's
        // blip does not stay behind.
        Assert.Single(World.GetAllVehicles(), v => v.CurrentBlip.Exists());
    }

    [Fact]
    public async Task StoryModelCarWithTheSavedPlateIsDeletedAndNotAdopted()
    {
        // The saved model is a story model. The hash is written as unsigned text straight into the
        // ini.
        Start(Settings("True") + "[Michael]\nVehicleHash=" + (uint)VehicleHash.Buffalo2 + "\nPlateNumber=MYCAR001\n");

        // The run happens on a task with a ten-second limit, so a run that never returns fails
        // here instead of stalling the test.
        Task spawn = Task.Run(() => Run("spawn buffalo2 MYCAR001"));
        Assert.Same(spawn, await Task.WhenAny(spawn, Task.Delay(10000)));
        // The car with the saved plate is deleted, not adopted.
        Assert.Empty(World.GetAllVehicles());
    }

    [Fact]
    public void StoryCarIsDeletedOnceASaveCarIsTrackedAndReplacedWhenNoneIs()
    {
        Start(Settings("True"));
        SaveCar("MYCAR001");
        Run("exit", "spawn tailgater STORY001");
        // While a save car is tracked, a new story car is removed at once.
        Assert.DoesNotContain(World.GetAllVehicles(), v => v.NumberPlate == "STORY001");

        Start();
        Run("spawn tailgater STORY002");
        Assert.DoesNotContain(World.GetAllVehicles(), v => v.NumberPlate == "STORY002");
        // After the restart no save car is tracked yet. The story car still disappears, and
        // MYCAR001, still in the world, is a mission entity.
        Assert.True(IsMissionEntity(Car("MYCAR001")));
    }

    [Fact]
    public void LoadingScreensAndMissionsRemoveTheBlipAndStopTheMenu()
    {
        Start(Settings("True"));
        SaveCar("MYCAR001");
        Run("exit");

        Run("set mission true");
        Assert.False(Car("MYCAR001").CurrentBlip.Exists());
        Assert.DoesNotContain("Menu:", Run("key I"));
        // Clearing the mission flag prints a menu; FrontendCancel then closes it before the
        // loading check.
        Assert.Contains("Menu:", Run("set mission false"));
        Run("press FrontendCancel");

        Run("set loading true");
        Assert.False(Car("MYCAR001").CurrentBlip.Exists());
    }
}
