/*
 * Checks the saved car's trunk. It covers when the trunk opens and shuts, and storing weapons with
 * their ammo, tint and components. It also covers giving stored weapons back, writing them to the
 * character's weapons section in the ini, and loading them when the saved car is adopted or
 * spawned. Each test stands the player behind a saved car carrying a pistol and a knife. It then
 * drives the trunk menu through Select, and checks the player's weapons through natives and the
 * ini through IniValue.
 */
using System.Linq;
using GTA;
using GTA.Native;
using Xunit;

public class TrunkTests : GameTest
{
    static Ped Player => Game.Player.Character;

    static bool HasComponent(WeaponHash weapon, WeaponComponent component) =>
        Function.Call<bool>(Hash.HAS_PED_GOT_WEAPON_COMPONENT, Player.Handle, (uint)weapon, (uint)component);

    /// <summary>A saved car, the player behind it carrying a pistol (tint 3, suppressor, extended clip) and a knife in hand.</summary>
    void StandBehindTheSaveCar()
    {
        Start(Settings("True"));
        SaveCar("MYCAR001");
        // The extended clip is passed by its numeric component hash.
        Run("exit", "give Pistol 60 3 Suppressor3 " + (uint)ClipHash.PistolClip02, "give Knife 1", "walk 0 1.5 0");
    }

    string OpenTrunk() => Run("press Context");

    string TrunkWeapons()
    {
        // Select returns everything printed while it moves to the item and accepts it. The text
        // from the last "Menu:" onward is the weapon submenu's listing.
        string list = Select("Select Weapon");
        Run("press FrontendCancel");
        return list.Substring(list.LastIndexOf("Menu:"));
    }

    [Fact]
    public void TrunkOpensFromBehindTheCarAndShutsWhenThePlayerWalksAway()
    {
        StandBehindTheSaveCar();
        // Standing beside the car, away from its back, gives no help prompt even after waiting.
        Assert.DoesNotContain("Help:", Run("walk 2.5 5 0", "wait 2"));

        Assert.Contains("Help: Press ~INPUT_CONTEXT~ to open trunk.", Run("walk 0 1.5 0"));
        Assert.Contains("Menu: TRUNK MENU", OpenTrunk());
        // The trunk menu first prints with no colour or banner. These appear on the next frame,
        // which prints the menu again.
        Assert.Contains("Menu: ~b~TRUNK MENU [banner shopui_title_graphics_michael]", Run("wait 1"));
        Assert.True(Car("MYCAR001").TrunkOpen);
        // While the trunk menu is open, the four movement controls are disabled each frame.
        Assert.Contains("controls disabled last frame: [MoveDown MoveUp MoveRight MoveLeft]", Run("show"));

        // Walking away closes the menu and shuts the trunk.
        Assert.Contains("Menu closed.", Run("walk 0 -10 0", "wait 1"));
        Assert.False(Car("MYCAR001").TrunkOpen);
    }

    [Fact]
    public void StoreAllWeaponsMovesEveryCarriedWeaponButUnarmedIntoTheTrunkOnce()
    {
        StandBehindTheSaveCar();
        OpenTrunk();

        Select("Store All Weapons");
        Assert.False(Player.Weapons.HasWeapon(WeaponHash.Pistol));
        Assert.False(Player.Weapons.HasWeapon(WeaponHash.Knife));
        // Unarmed is never stored, so the player keeps it.
        Assert.True(Player.Weapons.HasWeapon(WeaponHash.Unarmed));

        Run("give Knife 1");
        Select("Store All Weapons");
        // A knife is already in the trunk, so the second one is not stored. The player keeps it,
        // and the listing shows a single Knife line.
        Assert.True(Player.Weapons.HasWeapon(WeaponHash.Knife));
        string list = TrunkWeapons();
        Assert.Contains("   Pistol", list);
        Assert.Single(list.Split('\n'), l => l.TrimEnd() == "   Knife");
    }

    [Fact]
    public void SelectWeaponDescribesTheStoredWeaponsAndGivesTheChosenOneBack()
    {
        StandBehindTheSaveCar();
        OpenTrunk();
        Select("Store All Weapons");
        Select("Select Weapon");

        string chosen = Select("Pistol");
        // The description lays out the weapon's details with tabs, and a component that is not
        // fitted reads "None".
        Assert.Contains("Ammo:\t\t60", chosen);
        Assert.Contains("Suppressor:\tYes", chosen);
        Assert.Contains("Scope:\t\tNone", chosen);
        Assert.Contains("Custom Clip:\tYes", chosen);
        Assert.Contains("Flashlight:\tNone", chosen);
        // A weapon given back leaves the trunk list.
        Assert.DoesNotContain("   Pistol", chosen.Substring(chosen.LastIndexOf("Menu:")));
        Assert.True(HasComponent(WeaponHash.Pistol, WeaponComponent.Suppressor3));
        Assert.Equal(3, Function.Call<int>(Hash.GET_PED_WEAPON_TINT_INDEX, Player.Handle, (int)WeaponHash.Pistol));
        Assert.Equal(60, Function.Call<int>(Hash.GET_AMMO_IN_PED_WEAPON, Player.Handle, (int)WeaponHash.Pistol));

        // Moving down selects the knife, which has no details to describe.
        Assert.Contains("No other information.", Run("press FrontendDown"));
    }

    [Fact]
    public void SaveAllWeaponsWritesEveryStoredWeaponToTheWeaponsSection()
    {
        StandBehindTheSaveCar();
        OpenTrunk();
        Select("Store All Weapons");

        Assert.Contains("~b~Weapons~w~ saved.", Select("Save All Weapons"));
        // The order of stored weapons in the ini is not fixed, so the test finds which numbered
        // key holds the pistol.
        string pistol = IniValue("MichaelWeapons", "Weapon0") == "Pistol" ? "Weapon0" : "Weapon1";
        string knife = pistol == "Weapon0" ? "Weapon1" : "Weapon0";
        Assert.Equal("Knife", IniValue("MichaelWeapons", knife));
        Assert.Equal("60", IniValue("MichaelWeapons", pistol + "Ammo"));
        // Tint 3 is written by name, and components are written as their numeric hashes. The knife
        // has no components, so each of its component keys is 0.
        Assert.Equal("ArmyCamo", IniValue("MichaelWeapons", pistol + "Camo"));
        Assert.Equal(((uint)WeaponComponent.Suppressor3).ToString(), IniValue("MichaelWeapons", pistol + "Suppressor"));
        foreach (string key in new[] { "Finish", "Scope", "Clip", "Grip", "Flashlight" })
            Assert.Equal("0", IniValue("MichaelWeapons", knife + key));
    }

    [Fact]
    public void TakeAllWeaponsEmptiesTheTrunkIntoThePlayersWeapons()
    {
        StandBehindTheSaveCar();
        OpenTrunk();
        Select("Store All Weapons");

        Select("Take All Weapons");
        Assert.True(Player.Weapons.HasWeapon(WeaponHash.Knife));
        Assert.True(HasComponent(WeaponHash.Pistol, WeaponComponent.Suppressor3));
        Assert.Equal(60, Function.Call<int>(Hash.GET_AMMO_IN_PED_WEAPON, Player.Handle, (int)WeaponHash.Pistol));
        // Taking all weapons leaves the trunk list without them.
        Assert.DoesNotContain("   Knife", TrunkWeapons());
    }

    [Fact]
    public void StoreEquippedWeaponStoresTheWeaponInHandOnly()
    {
        StandBehindTheSaveCar();
        OpenTrunk();

        Select("Store Equipped Weapon");
        Assert.False(Player.Weapons.HasWeapon(WeaponHash.Knife));
        Assert.True(Player.Weapons.HasWeapon(WeaponHash.Pistol));
        // Storing the knife in hand leaves nothing equipped, so a second try is refused.
        Assert.Contains("~r~No weapon equipped!", Select("Store Equipped Weapon"));
    }

    [Fact]
    public void AdoptedSaveCarLoadsTheSavedWeaponsIntoTheTrunk()
    {
        StandBehindTheSaveCar();
        OpenTrunk();
        Select("Store All Weapons");
        Select("Save All Weapons");

        Start();
        // Adopting the car after a restart loads the weapons saved in the ini into its trunk.
        Assert.Contains("~b~Weapons~w~ loaded.", Run("spawn sultan MYCAR001"));
        Run("walk 0 3.5 0");
        OpenTrunk();
        string list = TrunkWeapons();
        Assert.Contains("   Knife", list);
        Assert.Contains("   Pistol", list);
    }

    [Fact]
    public void RespawnedSaveCarKeepsOneOfEachSavedWeapon()
    {
        StandBehindTheSaveCar();
        OpenTrunk();
        Select("Store All Weapons");
        Select("Save All Weapons");
        Run("press FrontendCancel", "set health 0", "walk 0 -3 0");

        SelectInMainMenu("Spawn Saved Vehicle");
        Run("walk 0 1.5 0");
        OpenTrunk();
        Select("Save All Weapons");
        // The respawned trunk saves back exactly two weapons: Weapon1 is filled and Weapon2 is
        // empty, so loading did not add a second copy of either.
        Assert.NotEqual("", IniValue("MichaelWeapons", "Weapon1"));
        Assert.Equal("", IniValue("MichaelWeapons", "Weapon2"));
    }

    [Fact]
    public void SpawnedSaveCarLeavesCarriedWeaponsOutOfTheTrunk()
    {
        StandBehindTheSaveCar();
        OpenTrunk();
        Select("Store All Weapons");
        Select("Save All Weapons");

        Start();
        Run("give Knife 1");
        string output = SelectInMainMenu("Spawn Saved Vehicle");
        Assert.Contains("~b~Weapons~w~ loaded.", output);
        // The knife the player carries at spawn is left out of the trunk, and a message says so.
        Assert.Contains("Some ~b~weapon(s)~w~ found that were in the player inventory, and will ~r~not~w~ be added to the trunk.", output);
    }
}
