/*
 * Gives each of the three playable characters one persisted personal car and a weapon trunk. Both
 * are kept in an ini file at MAIN_PATH: a Settings section, one section per character for the
 * car's model, colours and mods, and one per character for weapons. OnTick runs every frame. While
 * the mod is active it adopts a world car whose plate matches the save, drops a wrecked one, opens
 * the trunk menu at its boot and rebuilds the save over story-model cars. The save car, inventory,
 * colours and section used are picked on each call from the player model hash.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using MadMilkman.Ini;
using NativeUI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public class TheCharacterVehicleMod : Script
{
    /// <summary>
    /// Settings are read before activateItem is built, so the checkbox starts in the state
    /// AutoEnableMod gave to modActive. The handlers are attached before the menus exist, and
    /// OnKeyUp returns while menuPool is still null.
    /// </summary>
    public TheCharacterVehicleMod()
    {
        // With addLineToLog false the log gets only this message and a dash line, no header.
        LogWriter.WriteToLog("You are running version 1.2.", false, this, null);
        Tick += OnTick;
        Tick += ControllerSupport;
        KeyUp += OnKeyUp;
        ReadSettings();

        if (autoEnableMod)
            modActive = true;

        menuPool = new MenuPool();
        mainMenu = new UIMenu("", "THE CHARACTER VEHICLE MOD");
        // The checkbox starts from modActive; the hotkey in OnKeyUp later flips both together.
        activateItem = new UIMenuCheckboxItem("Activate Mod", modActive, "Activate this mod. There is also a hotkey to do so.");
        saveCarItem = new UIMenuItem("Save Current Vehicle", "Do you want to save the current car?" + "\n" + "\n" +
                                     "~r~**WARNING**~w~" + "\n" +
                                     "Some vehicles may not be compatable with story missions. We're leaving it to your discretion.");
        clearSaveCarItem = new UIMenuItem("Clear Current Save Vehicle", "Do you want to clear this characters save car?");
        spawnSaveCarItem = new UIMenuItem("Spawn Saved Vehicle", "If the save car is not on the map, it will spawn at an available position on the street.");
        trunkMenu = new UIMenu("", "TRUNK MENU");
        saveWeaponsItem = new UIMenuItem("Save All Weapons", "Save the weapons that are currently in the trunk.");
        storeAllItem = new UIMenuItem("Store All Weapons", "Store all your player weapons into this trunk.");
        storeEquippedItem = new UIMenuItem("Store Equipped Weapon", "Store the current weapon in hands.");
        takeAllItem = new UIMenuItem("Take All Weapons", "Take all weapons in the trunk inventory.");
        noneItem = new UIMenuItem("None");
        noneItem.Enabled = false;

        menuPool.Add(mainMenu);
        menuPool.Add(trunkMenu);

        mainMenu.OnCheckboxChange += OnCheckboxChange;
        mainMenu.OnItemSelect += MainMenu_OnItemSelect;
        mainMenu.AddItem(activateItem);
        mainMenu.AddItem(saveCarItem);
        mainMenu.AddItem(clearSaveCarItem);
        mainMenu.AddItem(spawnSaveCarItem);

        trunkMenu.AddItem(saveWeaponsItem);
        trunkMenu.AddItem(storeAllItem);
        trunkMenu.AddItem(storeEquippedItem);
        trunkMenu.AddItem(takeAllItem);

        // AddSubMenu also adds a trunk menu item with this text, and TrunkMenu_OnItemSelect finds
        // that item by comparing against the same text, so the two strings must match.
        trunkWeaponMenu = menuPool.AddSubMenu(trunkMenu, "Select Weapon", "Select a weapon from the trunk.");

        trunkMenu.OnItemSelect += TrunkMenu_OnItemSelect;
        trunkWeaponMenu.OnItemSelect += TrunkWeaponMenu_OnItemSelect;
        // noneItem must be the first item, because RefreshTrunkWepMenu removes everything from
        // index 1 on and keeps index 0.
        trunkWeaponMenu.AddItem(noneItem);
        menuPool.RefreshIndex();

        // An interval of zero runs the tick handlers every frame, which per-frame work such as
        // DisableControlThisFrame and the help prompt relies on.
        Interval = 0;
    }

    private bool modActive;
    private bool autoEnableMod;
    /// <summary>
    /// True when the trunk help text has been cleared and should be drawn again the next time the
    /// player stands at the boot; CheckForTrunks flips it.
    /// </summary>
    private bool removedHelpText;
    /// <summary>
    /// Remembers whether the last frame at the boot used a gamepad. When the input mode changes,
    /// removedHelpText is set so the prompt is redrawn with the new button.
    /// </summary>
    private bool setGamepad;

    private UIMenu mainMenu;
    private UIMenu trunkMenu;
    private UIMenu trunkWeaponMenu;
    private MenuPool menuPool;

    /// <summary>
    /// The save car whose trunk the menus act on. It is set when the context control is pressed at
    /// its boot and cleared when the player walks off, and while it is null every trunk action
    /// except saving does nothing.
    /// </summary>
    private Vehicle selectedVehicleTrunk;

    /// <summary>
    /// Key and control names are parsed with Enum.Parse at each use, so values read from the ini
    /// must be exact member names of Keys or GTA.Control.
    /// </summary>
    private string modActiveKey = "K";
    private string openMenuKey = "I";
    private string openMenuController1 = "ScriptPadRight";
    private string openMenuController2 = "ScriptLB";

    private Ped PlayerPed
    {
        get { return Game.Player.Character; }
    }

    private Vehicle PlayerCurVehicle
    {
        get { return PlayerPed.CurrentVehicle; }
    }

    /// <summary>
    /// Picks the save car field for the current player model, or null for any model other than the
    /// three.
    /// </summary>
    private Vehicle CurrentSaveVehicle
    {
        get
        {
            Vehicle v = null;
            if (Michael()) v = mSaveCar;
            else if (Franklin()) v = fSaveCar;
            else if (Trevor()) v = tSaveCar;
            return v;
        }
    }

    /// <summary>
    /// Live save cars, one per character, null while none is tracked. Saving, ConfigureNewVehicle
    /// and RememberUnsavedVehForChar assign them; CheckVehicleHealth and ClearSaveInINI reset them.
    /// </summary>
    private Vehicle mSaveCar;
    private Vehicle fSaveCar;
    private Vehicle tSaveCar;

    /// <summary>
    /// In-memory trunks. They reach the ini only through SaveInventory and are refilled by
    /// GetInventory when a save car is adopted or rebuilt.
    /// </summary>
    private TrunkInventory mInv = new TrunkInventory();
    private TrunkInventory fInv = new TrunkInventory();
    private TrunkInventory tInv = new TrunkInventory();

    /// <summary>
    /// On a gamepad, while both configured controls are held, the main menu is opened; this handler
    /// only opens it. VehAim is disabled on each frame the first control is held.
    /// </summary>
    private void ControllerSupport(object sender, EventArgs e)
    {
        if (Game.CurrentInputMode == InputMode.GamePad)
        {
            if (!mainMenu.Visible)
            {
                if (Game.IsControlPressed(2, (GTA.Control)Enum.Parse(typeof(GTA.Control), openMenuController1)))
                {
                    Game.DisableControlThisFrame(2, GTA.Control.VehAim);
                    if (Game.IsControlPressed(2, (GTA.Control)Enum.Parse(typeof(GTA.Control), openMenuController2)))
                    {
                        mainMenu.Visible = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unlike the hotkey in OnKeyUp, a change here is also written by SaveSettings, so the checkbox
    /// state becomes the AutoEnableMod value for the next load.
    /// </summary>
    private void OnCheckboxChange(UIMenu sender, UIMenuCheckboxItem checkboxItem, bool Checked)
    {
        if (checkboxItem == activateItem)
        {
            modActive = Checked;
            NotifyModState();
            SaveSettings();
        }
    }

    /// <summary>
    /// The three items are checked separately, and every branch resolves the character through
    /// Michael, Franklin and Trevor at the moment of selection.
    /// </summary>
    private void MainMenu_OnItemSelect(UIMenu sender, UIMenuItem selectedItem, int index)
    {
        if (selectedItem == saveCarItem)
        {
            try
            {
                // Each refusal below ends in a notice and leaves the previous save car and the ini
                // untouched.
                if (modActive)
                {
                    if (PlayerCurVehicle != null)
                    {
                        // Save cars are themselves flagged as mission entities by
                        // MarkAsMissionVehicle, so IsSaveVehicle lets the player re-save a car
                        // already tracked while other mission entities are refused.
                        if (IsMissionVehicle(PlayerCurVehicle) == false || IsSaveVehicle(PlayerCurVehicle))
                        {
                            // Cars of the three story models are refused, since VehicleTick
                            // replaces or deletes those models.
                            if (IsStoryVehicle(PlayerCurVehicle) == false)
                            {

                                if (Michael()) //Michael
                                {
                                    // The old save car is released first so the game can despawn
                                    // it. The new one is flagged as a mission entity, then
                                    // WriteToINI records it from the field just set.
                                    ForgetVehicle(mSaveCar);
                                    mSaveCar = PlayerCurVehicle;
                                    MarkAsMissionVehicle(mSaveCar, false);
                                    WriteToINI("M");
                                    UI.Notify("~b~Vehicle~w~ saved.");
                                }
                                else if (Franklin()) //Franklin
                                {
                                    ForgetVehicle(fSaveCar);
                                    fSaveCar = PlayerCurVehicle;
                                    MarkAsMissionVehicle(fSaveCar, false);
                                    WriteToINI("F");
                                    UI.Notify("~g~Vehicle~w~ saved.");
                                }
                                else if (Trevor()) //Trevor
                                {
                                    ForgetVehicle(tSaveCar);
                                    tSaveCar = PlayerCurVehicle;
                                    MarkAsMissionVehicle(tSaveCar, false);
                                    WriteToINI("T");
                                    UI.Notify("~o~Vehicle~w~ saved.");
                                }
                                else
                                    UI.Notify("~r~Unknown player model!");
                            }
                            else
                            {
                                UI.Notify("~r~Cannot save story mode vehicle!");
                            }
                        }
                        else
                            UI.Notify("~r~Cannot save mission vehicle!");
                    }
                    else
                        UI.Notify("~r~Must be in a car to save!");
                }
                else
                    UI.Notify("~r~The mod is not enabled!");
            }
            catch (Exception ex)
            {
                // Errors while saving are shown and logged with the exception; if WriteToINI is
                // what failed, the field already points at the new car.
                UI.Notify(ex.Message);
                LogWriter.WriteToLog(ex.Message, true, this, ex);
            }
        }

        // Clearing does not need the mod to be active; for any other player model nothing happens.
        if (selectedItem == clearSaveCarItem)
        {
            if (Michael())
            {
                ClearSaveInINI("Michael");
            }
            else if (Franklin())
            {
                ClearSaveInINI("Franklin");
            }
            else if (Trevor())
            {
                ClearSaveInINI("Trevor");
            }
        }

        if (selectedItem == spawnSaveCarItem)
        {
            if (modActive)
            {
                // TrySpawnVehicle refuses when the tracked car is still a mission entity, and
                // otherwise builds the saved car near the player.
                TrySpawnVehicle();
            }
            else
            {
                UI.Notify("~r~The mod is not enabled!");
            }
        }
    }

    /// <summary>
    /// Saving works on the trunk list alone. The other actions need selectedVehicleTrunk, which
    /// CheckForTrunks sets when the trunk is opened at the save car's boot.
    /// </summary>
    private void TrunkMenu_OnItemSelect(UIMenu sender, UIMenuItem selectedItem, int index)
    {
        if (selectedItem == saveWeaponsItem)
        {
            SaveInventory();
        }

        if (selectedItem == storeAllItem)
        {
            if (selectedVehicleTrunk != null)
            {
                // Every WeaponHash member is tried against the player, skipping Unarmed;
                // GetHashCode on the enum gives its numeric value for the native calls.
                var weaponHash = (WeaponHash[])Enum.GetValues(typeof(WeaponHash));

                for (int i = 0; i < weaponHash.Length; i++)
                {
                    WeaponHash loopWeapon = weaponHash[i];
                    if (Function.Call<bool>(Hash.HAS_PED_GOT_WEAPON, PlayerPed.Handle, loopWeapon.GetHashCode(), false))
                    {
                        if (loopWeapon != WeaponHash.Unarmed)
                        {
                            // Ammo and components are read while the player still holds the
                            // weapon, since both natives query the player's ped.
                            int weaponAmmo = Function.Call<int>(Hash.GET_AMMO_IN_PED_WEAPON, PlayerPed.Handle, loopWeapon.GetHashCode());

                            CustomWeapon newWeapon = new CustomWeapon(loopWeapon, weaponAmmo);
                            GetWeaponComponents(newWeapon);
                            List<CustomWeapon> inv = CurrentInventory().Inventory;
                            // A hash already in the trunk is skipped and the weapon stays with the
                            // player. This keeps each hash at most once per trunk, which
                            // TrunkWeaponMenu_OnItemSelect relies on to match a single entry by
                            // name.
                            int existingIndex = inv.FindIndex(weapon => weapon.Hash == newWeapon.Hash);
                            if (existingIndex < 0)
                            {
                                CurrentInventory().Inventory.Add(newWeapon);
                                PlayerPed.Weapons.Remove(newWeapon.Hash);
                            }
                        }
                    }
                }
                RefreshTrunkWepMenu();
            }
        }

        if (selectedItem == storeEquippedItem)
        {
            if (selectedVehicleTrunk != null)
            {
                WeaponCollection weps = PlayerPed.Weapons;

                // Null or Unarmed means there is nothing in hand to store.
                if (weps.Current != null && weps.Current.Hash != WeaponHash.Unarmed)
                {
                    Weapon currentWep = weps.Current;
                    CustomWeapon newWeapon = new CustomWeapon(currentWep.Hash, currentWep.Ammo);
                    GetWeaponComponents(newWeapon);
                    List<CustomWeapon> inv = CurrentInventory().Inventory;
                    int existingIndex = inv.FindIndex(weapon => weapon.Hash == newWeapon.Hash);
                    if (existingIndex < 0)
                    {
                        CurrentInventory().Inventory.Add(newWeapon);
                        PlayerPed.Weapons.Remove(newWeapon.Hash);
                    }
                    RefreshTrunkWepMenu();
                }
                else
                {
                    UI.Notify("~r~No weapon equipped!");
                }
            }
        }

        if (selectedItem == takeAllItem)
        {
            if (selectedVehicleTrunk != null)
            {
                // Weapons are taken from the front until the list is empty. Each is given with
                // zero ammo, and SetWeaponComponents then restores its components, its tint and
                // the stored ammo.
                while (CurrentInventory().Inventory.Count > 0)
                {
                    CustomWeapon retrieveWeapon = CurrentInventory().Inventory[0];
                    CurrentInventory().Inventory.Remove(retrieveWeapon);
                    trunkWeaponMenu.MenuItems.Remove(selectedItem);
                    PlayerPed.Weapons.Give(retrieveWeapon.Hash, 0, false, false);
                    SetWeaponComponents(retrieveWeapon);
                }
                trunkWeaponMenu.RefreshIndex();
            }
        }

        // Matches the item AddSubMenu created, so the weapon list is rebuilt before the submenu
        // shows.
        if (selectedItem.Text == "Select Weapon")
        {
            RefreshTrunkWepMenu();
            trunkWeaponMenu.RefreshIndex();
        }
    }

    /// <summary>
    /// Item text is the weapon's hash name, as RefreshTrunkWepMenu builds it, and a trunk holds
    /// each hash at most once. At most one entry therefore matches, and it is moved back to the
    /// player.
    /// </summary>
    private void TrunkWeaponMenu_OnItemSelect(UIMenu sender, UIMenuItem selectedItem, int index)
    {
        if (selectedVehicleTrunk != null)
        {
            List<CustomWeapon> inv = CurrentInventory().Inventory;
            for (int i = 0; i < inv.Count; i++)
            {
                CustomWeapon weapon = inv[i];
                if (selectedItem.Text == weapon.Hash.ToString())
                {
                    CurrentInventory().Inventory.Remove(weapon);
                    trunkWeaponMenu.MenuItems.Remove(selectedItem);
                    PlayerPed.Weapons.Give(weapon.Hash, 0, false, false);
                    SetWeaponComponents(weapon);

                }
            }
            trunkWeaponMenu.RefreshIndex();
        }

        if (selectedItem == noneItem)
        {
            trunkWeaponMenu.Visible = !trunkWeaponMenu.Visible;
        }
    }

    private UIMenuItem saveCarItem;
    private UIMenuItem clearSaveCarItem;
    private UIMenuItem spawnSaveCarItem;
    private UIMenuItem saveWeaponsItem;
    private UIMenuItem storeAllItem;
    private UIMenuItem storeEquippedItem;
    private UIMenuItem takeAllItem;
    private UIMenuItem noneItem;
    private UIMenuCheckboxItem activateItem;

    /// <summary>
    /// While the game is loading or IsInMission is true, only the current save car's blip is
    /// removed and the rest of the tick is skipped. No menu is processed and no car is adopted,
    /// rebuilt or deleted then.
    /// </summary>
    private void OnTick(object sender, EventArgs e)
    {
        if (Game.IsLoading || IsInMission)
        {
            // Removing the blip here keeps the save car unmarked during loading and missions;
            // ConfigVehicleBlip recreates it on the first full tick afterwards.
            if (CurrentSaveVehicle != null)
            {
                if (CurrentSaveVehicle.CurrentBlip != null)
                {
                    if (CurrentSaveVehicle.CurrentBlip.Exists())
                    {
                        CurrentSaveVehicle.CurrentBlip.Remove();
                    }
                }
            }
            return;
        }

        if (menuPool != null)
        {
            // ProcessMenus draws the menus and handles their input, so it must run on every frame
            // they should respond.
            menuPool.ProcessMenus();
            // Titles are re-applied every frame a menu is visible because the character, and with
            // it the colour and banner, can change.
            SetMenuTitle(mainMenu, "THE CHARACTER VEHICLE MOD");
            SetMenuTitle(trunkMenu, "TRUNK MENU");
            SetMenuTitle(trunkWeaponMenu, "TRUNK WEAPONS");

            // All three menus are hidden during a character switch, so none stays open for a
            // character whose car and trunk differ.
            if (IsPlayerSwitching)
            {
                if (mainMenu.Visible)
                {
                    mainMenu.Visible = false;
                }
                if (trunkMenu.Visible)
                {
                    trunkMenu.Visible = false;
                }
                if (trunkWeaponMenu.Visible)
                {
                    trunkWeaponMenu.Visible = false;
                }
            }
        }

        if (modActive)
        {
            // Order matters. A car with the saved plate is adopted first, then a wrecked save car
            // is dropped and the trunk prompt is handled. Only after that does VehicleTick rebuild
            // the save over story-model cars, which it does only while no save car is tracked.
            RememberUnsavedVeh();
            CheckVehicleHealth();
            CheckForTrunks();

            // Each character passes its initial, the story model VehicleTick watches, a blip
            // colour and the other two save cars, whose blips are removed.
            if (Michael()) //Michael
            {
                VehicleTick("M", VehicleHash.Tailgater, 3, fSaveCar, tSaveCar);
            }
            else if (Franklin()) //Franklin
            {
                VehicleTick("F", VehicleHash.Buffalo2, 2, mSaveCar, tSaveCar);
            }
            else if (Trevor()) //Trevor
            {
                VehicleTick("T", VehicleHash.Bodhi2, 17, mSaveCar, fSaveCar);
            }
        }
    }

    /// <summary>
    /// The menu key toggles the main menu only when no menu is open and the player is neither in
    /// one of the interiors InLosSantosCustoms lists nor switching. In those places the main menu
    /// is forced shut instead.
    /// </summary>
    private void OnKeyUp(object sender, KeyEventArgs e)
    {
        try
        {
            if (menuPool == null)
                return;

            if (InLosSantosCustoms() == false && IsPlayerSwitching == false)
            {
                if (e.KeyCode == (Keys)Enum.Parse(typeof(Keys), openMenuKey) &&
                    menuPool.IsAnyMenuOpen() == false)
                {
                    mainMenu.Visible = !mainMenu.Visible;
                }
            }
            else
            {
                if (mainMenu.Visible)
                {
                    mainMenu.Visible = false;
                }
            }
            // The activation key works only while the main menu is hidden and, unlike the
            // checkbox, does not call SaveSettings.
            if (e.KeyCode == (Keys)Enum.Parse(typeof(Keys), modActiveKey))
            {
                if (mainMenu.Visible == false)
                {
                    if (activateItem != null)
                    {
                        activateItem.Checked = !activateItem.Checked;
                        modActive = activateItem.Checked;
                        NotifyModState();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // An Enum.Parse failure on a key name read from the ini lands here.
            UI.Notify("A keycode could not be read properly. Check TheCharacterVehicleMod.ini");
            UI.Notify(ex.Message);
            LogWriter.WriteToLog(ex.Message, true, this, ex);
        }
    }

    /// <summary>
    /// Runs each frame while the mod is active. In a vehicle it clears the help text once and
    /// returns. On foot with no menu open, it measures from the player to the save car's boot.
    /// Inside RequiredDistance it shows the prompt and toggles the trunk menu on the context
    /// control; outside it clears the prompt and shuts the previously selected trunk. With a menu
    /// open, it keeps the selected trunk's door open and movement disabled while the player is in
    /// range, and otherwise closes the door and deselects the trunk.
    /// </summary>
    private void CheckForTrunks()
    {
        var playerInVehicle = PlayerPed.IsInVehicle();
        if (playerInVehicle == true)
        {
            if (removedHelpText == false)
            {
                RemoveHelpText();
                removedHelpText = true;
                return;
            }
        }
        else if (playerInVehicle == false)
        {
            if ((trunkMenu.Visible == false || trunkWeaponMenu.Visible == true) && menuPool.IsAnyMenuOpen() == false)
            {
                Vector3 playerPosition = PlayerPed.Position;
                Vehicle saveVehicle = CurrentSaveVehicle;

                if (saveVehicle != null)
                {
                    Vector3 trunkPos = TrunkPosition(saveVehicle);
                    float saveVehicleDist = playerPosition.DistanceTo(trunkPos);

                    // RequiredDistance is zero unless the player is behind the car, so this test
                    // fails beside or in front of it however close the player stands.
                    if (saveVehicleDist < RequiredDistance(saveVehicle))
                    {
                        // The prompt is drawn once per arrival rather than every frame;
                        // removedHelpText gates that.
                        if (removedHelpText)
                        {
                            FloatingHelpText("Press ~INPUT_CONTEXT~ to open trunk.");
                            removedHelpText = false;
                        }

                        if (Game.CurrentInputMode == InputMode.GamePad)
                        {
                            if (setGamepad == false)
                            {
                                removedHelpText = true;
                                setGamepad = true;
                            }
                        }
                        else
                        {
                            if (setGamepad == true)
                            {
                                removedHelpText = true;
                                setGamepad = false;
                            }
                        }

                        // Both clauses test the same control, so the context control opens or
                        // closes the trunk menu with either input mode.
                        if (Game.CurrentInputMode == InputMode.GamePad && Game.IsControlJustPressed(2, GTA.Control.Context) ||
                            Game.CurrentInputMode == InputMode.MouseAndKeyboard && Game.IsControlJustPressed(2, GTA.Control.Context))
                        {
                            // The car is selected before the menu toggles, so the trunk actions
                            // have a target as soon as the menu appears.
                            selectedVehicleTrunk = saveVehicle;
                            trunkMenu.Visible = !trunkMenu.Visible;
                        }
                    }
                    else
                    {
                        // Leaving the range clears the prompt once, then shuts and forgets any
                        // trunk opened earlier.
                        if (removedHelpText == false)
                        {
                            RemoveHelpText();
                            removedHelpText = true;
                        }

                        if (selectedVehicleTrunk != null)
                        {
                            selectedVehicleTrunk.CloseDoor(VehicleDoor.Trunk, false);
                            selectedVehicleTrunk = null;
                        }
                    }
                }
            }
            else if (selectedVehicleTrunk != null)
            {
                // A menu is open here. The door stays open and walking is blocked only while a
                // trunk menu is visible and the player is still in range; anything else closes the
                // door and drops the selection.
                Vector3 trunkPosition = TrunkPosition(selectedVehicleTrunk);
                float selectedVehicleDistance = trunkPosition.DistanceTo(PlayerPed.Position);

                if ((trunkMenu.Visible == true || trunkWeaponMenu.Visible == true) &&
                    selectedVehicleDistance < RequiredDistance(selectedVehicleTrunk))
                {
                    DisableMoveControls();
                    RemoveHelpText();
                    // Opening the door is repeated on each frame the menu stays up, and the move
                    // controls likewise have to be disabled every frame.
                    selectedVehicleTrunk.OpenDoor(VehicleDoor.Trunk, false, false);
                }
                else
                {
                    selectedVehicleTrunk.CloseDoor(VehicleDoor.Trunk, false);
                    selectedVehicleTrunk = null;
                }
            }
            else
            {
                // No trunk is selected, so the trunk menus have nothing to act on and are hidden.
                if (trunkMenu.Visible)
                {
                    trunkMenu.Visible = false;
                }
                if (trunkWeaponMenu.Visible)
                {
                    trunkWeaponMenu.Visible = false;
                }
            }
        }
    }

    /// <summary>
    /// Only a visible menu is restyled: the subtitle gets the character's colour token and the
    /// banner becomes that character's shop sprite. For any other model the menu keeps its current
    /// look.
    /// </summary>
    private void SetMenuTitle(UIMenu menu, string caption)
    {
        if (menu.Visible)
        {
            if (Michael())
            {
                menu.Subtitle.Caption = "~b~" + caption;
                var banner = new Sprite("shopui_title_graphics_michael", "shopui_title_graphics_michael", new Point(0, 0), new Size(0, 0));
                menu.SetBannerType(banner);
            }
            else if (Franklin())
            {
                menu.Subtitle.Caption = "~g~" + caption;
                var banner = new Sprite("shopui_title_graphics_franklin", "shopui_title_graphics_franklin", new Point(0, 0), new Size(0, 0));
                menu.SetBannerType(banner);
            }
            else if (Trevor())
            {
                menu.Subtitle.Caption = "~o~" + caption;
                var banner = new Sprite("shopui_title_graphics_trevor", "shopui_title_graphics_trevor", new Point(0, 0), new Size(0, 0));
                menu.SetBannerType(banner);
            }
        }
    }

    /// <summary>
    /// Checks only the current character's car. A car at or below zero health, or no longer
    /// driveable, is released and its field cleared, leaving RememberUnsavedVehForChar or
    /// VehicleTick to supply a car on later ticks.
    /// </summary>
    private void CheckVehicleHealth()
    {
        if (Michael())
        {
            if (mSaveCar != null)
            {
                if (mSaveCar.Health <= 0 || !mSaveCar.IsDriveable)
                {
                    ForgetVehicle(mSaveCar);
                    mSaveCar = null;
                }
            }
        }
        else if (Franklin())
        {
            if (fSaveCar != null)
            {
                if (fSaveCar.Health <= 0 || !fSaveCar.IsDriveable)
                {
                    ForgetVehicle(fSaveCar);
                    fSaveCar = null;
                }
            }
        }
        else if (Trevor())
        {
            if (tSaveCar != null)
            {
                if (tSaveCar.Health <= 0 || !tSaveCar.IsDriveable)
                {
                    ForgetVehicle(tSaveCar);
                    tSaveCar = null;
                }
            }
        }
    }

    private void TrySpawnVehicle()
    {
        if (!SaveFileExists()) return;

        // Five units behind the player: the forward vector is negated and scaled by five.
        var position = PlayerPed.Position + -PlayerPed.ForwardVector * 5;

        // When the tracked car is still a mission entity, only a notice is shown. Otherwise,
        // including when no car is tracked, SpawnForChar builds one.
        if (Michael()) //Michael
        {
            if (mSaveCar != null && IsMissionVehicle(mSaveCar))
            {
                UI.Notify("~b~Michael's~w~ save car is on the map.");
            }
            else if (mSaveCar == null || (mSaveCar != null && !IsMissionVehicle(mSaveCar)))
            {
                SpawnForChar("M", position);
            }
        }
        else if (Franklin()) //Franklin
        {
            if (fSaveCar != null && IsMissionVehicle(fSaveCar))
            {
                UI.Notify("~g~Franklin's~w~ save car is on the map.");
            }
            else if (fSaveCar == null || (fSaveCar != null && !IsMissionVehicle(fSaveCar)))
            {
                SpawnForChar("F", position);
            }
        }
        else if (Trevor()) //Trevor
        {
            if (tSaveCar != null && IsMissionVehicle(tSaveCar))
            {
                UI.Notify("~o~Trevor's~w~ save car is on the map.");
            }
            else if (tSaveCar == null || (tSaveCar != null && !IsMissionVehicle(tSaveCar)))
            {
                SpawnForChar("T", position);
            }
        }
    }

    /// <summary>
    /// Confirms that the character's section exists with a non-empty VehicleHash. It then finds a
    /// vehicle for ReadINIAndConfigureVehicle to replace with the saved car: a parked nearby car,
    /// or a placeholder.
    /// </summary>
    private void SpawnForChar(string characterInitial, Vector3 position)
    {
        file = new IniFile();
        file.Load(MAIN_PATH);
        switch (characterInitial)
        {
            case "M": //Michael
                if (file.Sections.Contains("Michael"))
                {
                    // A section that exists but has an empty VehicleHash, as after ClearSaveInINI,
                    // counts as no save car.
                    if (string.IsNullOrEmpty(file.Sections["Michael"].Keys["VehicleHash"].Value))
                    {
                        UI.Notify("~b~Michael~w~ has no save car.");
                        return;
                    }
                }
                else
                {
                    UI.Notify("~b~Michael~w~ has no save car.");
                    return;
                }
                break;

            case "F": //Franklin
                if (file.Sections.Contains("Franklin"))
                {
                    if (string.IsNullOrEmpty(file.Sections["Franklin"].Keys["VehicleHash"].Value))
                    {
                        UI.Notify("~g~Franklin~w~ has no save car.");
                        return;
                    }
                }
                else
                {
                    UI.Notify("~g~Franklin~w~ has no save car.");
                    return;
                }
                break;

            case "T": //Trevor
                if (file.Sections.Contains("Trevor"))
                {
                    if (string.IsNullOrEmpty(file.Sections["Trevor"].Keys["VehicleHash"].Value))
                    {
                        UI.Notify("~o~Trevor~w~ has no save car.");
                        return;
                    }
                }
                else
                {
                    UI.Notify("~o~Trevor~w~ has no save car.");
                    return;
                }
                break;
        }

        // The placeholder model is requested and polled once a second until it is loaded; it only
        // provides a body whose position the saved car takes.
        Model dummyModel = new Model(VehicleHash.Adder);
        dummyModel.Request();
        while (!dummyModel.IsLoaded)
        {
            Script.Wait(1000);
        }

        // Both branches break, so only the first vehicle returned within 25 units decides. If it
        // is parked, empty, stopped and of an accepted class, it is replaced in place; otherwise a
        // placeholder is created behind the player and moved to the next street position.
        if (World.GetNearbyVehicles(PlayerPed.Position, 25f).Length != 0)
        {
            foreach (Vehicle v in World.GetNearbyVehicles(PlayerPed.Position, 25f))
            {
                if (v.EngineRunning == false &&
                    v.PassengerCount == 0 &&
                    v.Speed == 0 &&
                    v.ClassType != VehicleClass.Motorcycles &&
                    v.ClassType != VehicleClass.Helicopters &&
                    v.ClassType != VehicleClass.Industrial &&
                    v.ClassType != VehicleClass.Military &&
                    v.ClassType != VehicleClass.Planes &&
                    v.ClassType != VehicleClass.Boats &&
                    v.ClassType != VehicleClass.Trains &&
                    v.ClassType != VehicleClass.Service)
                {
                    // ConfigureNewVehicle deletes the parked car and creates the saved one where
                    // it stood, with its rotation.
                    ReadINIAndConfigureVehicle(characterInitial, v);
                    break;
                }
                else
                {
                    Vehicle dummyVeh = World.CreateVehicle(dummyModel, position);
                    dummyVeh.Position = World.GetNextPositionOnStreet(position, true);
                    ReadINIAndConfigureVehicle(characterInitial, dummyVeh);
                    break;
                }
            }
        }
        else
        {
            // With no vehicle within 25 units, a placeholder is placed on the street near the spot
            // behind the player.
            Vehicle dummyVeh = World.CreateVehicle(dummyModel, position);
            dummyVeh.Position = World.GetNextPositionOnStreet(position, true);
            ReadINIAndConfigureVehicle(characterInitial, dummyVeh);
        }
    }

    private void NotifyModState()
    {
        if (modActive == true)
        {
            UI.Notify("~y~The Character Vehicle Mod~w~ is enabled!");
        }
        else if (modActive == false)
        {
            UI.Notify("~y~The Character Vehicle Mod~w~ is disabled!");
        }
    }

    /// <summary>
    /// Exceptions from the adoption check are shown and logged rather than thrown; since this runs
    /// every tick, a lasting failure repeats each frame.
    /// </summary>
    private void RememberUnsavedVeh()
    {
        try
        {
            if (Michael())
            {
                RememberUnsavedVehForChar("Michael");
            }
            else if (Franklin())
            {
                RememberUnsavedVehForChar("Franklin");
            }
            else if (Trevor())
            {
                RememberUnsavedVehForChar("Trevor");
            }
        }
        catch (Exception ex)
        {
            UI.Notify("An internal error has occured");
            UI.Notify(ex.Message);
            LogWriter.WriteToLog(ex.Message, true, this, ex);
        }
    }

    /// <summary>
    /// Reloads the ini and, when the character's VehicleHash is set, looks at every world vehicle
    /// of that model. The scan stops at the first one with no health, after removing its blip. A
    /// car whose plate equals the saved PlateNumber is adopted when no save car is tracked: it gets
    /// the character's blip colour and the trunk is loaded from the ini.
    /// </summary>
    private void RememberUnsavedVehForChar(string charName)
    {
        if (!SaveFileExists()) return;
        file = new IniFile();
        file.Load(MAIN_PATH);
        if (file != null)
        {
            IniSection characterMain = file.Sections[charName];
            if (characterMain != null)
            {
                if (characterMain.Keys.Contains("VehicleHash"))
                {
                    if (characterMain.Keys["VehicleHash"].Value != string.Empty)
                    {
                        if (World.GetAllVehicles().Length != 0)
                        {
                            // The stored text is parsed as a double and narrowed through uint and
                            // int to the enum; for example "1234" becomes 1234.0, then 1234u, then
                            // 1234.
                            VehicleHash hash = (VehicleHash)(int)(uint)double.Parse(characterMain.Keys["VehicleHash"].Value);

                            Vehicle[] vehicles = World.GetAllVehicles((Model)hash);

                            foreach (Vehicle v in vehicles)
                            {
                                // A dead car of the saved model ends the whole scan, so cars after
                                // it in the array are not checked this tick.
                                if (v.Health <= 0)
                                {
                                    if (v.CurrentBlip != null)
                                    {
                                        if (v.CurrentBlip.Exists())
                                        {
                                            v.CurrentBlip.Remove();
                                        }
                                    }
                                    break;
                                }
                                else
                                {
                                    // The scan covers only the saved model, so this applies only
                                    // when that model is one of the story models; such cars are
                                    // deleted and skipped.
                                    if (IsStoryVehicle(v))
                                    {
                                        RemoveVehicle(v);
                                        continue;
                                    }

                                    // Plate text alone ties a world car to the save. When several
                                    // cars match, only the first is adopted, because
                                    // CurrentSaveVehicle is non-null after it.
                                    string suspect = v.NumberPlate;
                                    string saved = characterMain.Keys["PlateNumber"].Value;

                                    if (suspect == saved)
                                    {
                                        if (CurrentSaveVehicle == null)
                                        {
                                            switch (charName)
                                            {
                                                case "Michael":
                                                    CreateVehicleBlip(v, 3);
                                                    mSaveCar = v;
                                                    break;
                                                case "Franklin":
                                                    CreateVehicleBlip(v, 2);
                                                    fSaveCar = v;
                                                    break;
                                                case "Trevor":
                                                    CreateVehicleBlip(v, 17);
                                                    tSaveCar = v;
                                                    break;
                                            }
                                            // GetInventory runs once per adoption, because of the
                                            // CurrentSaveVehicle null check above.
                                            GetInventory(charName);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                return;
            }
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// Strips blips from the other two characters' save cars and keeps the current one's blip in
    /// step with whether it is being driven. It then looks at every world car of the given story
    /// model. While no save car is tracked, each such car is handed to ReadINIAndConfigureVehicle
    /// to be replaced by the saved one; once a save car exists, further cars of that model are
    /// deleted.
    /// </summary>
    private void VehicleTick(string characterFirstInitial, VehicleHash vehicleHash, int blipColor, Vehicle firstPlayerCar, Vehicle secondPlayerCar)
    {
        // The other characters' save cars stay in the world but lose their blips, so only the
        // current character's car is marked.
        if(firstPlayerCar  != null) if(firstPlayerCar.CurrentBlip.Exists()) firstPlayerCar.CurrentBlip.Remove();
        if(secondPlayerCar != null) if(secondPlayerCar.CurrentBlip.Exists()) secondPlayerCar.CurrentBlip.Remove();

        ConfigVehicleBlip(CurrentSaveVehicle, blipColor);

        if (World.GetAllVehicles((Model)vehicleHash).Length != 0)
        {
            Vehicle[] vehicles = World.GetAllVehicles((Model)vehicleHash);

            foreach (Vehicle v in vehicles)
            {
                // The first successful replacement assigns the save car field, so later cars of
                // that model in the same pass take the delete branch. If the ini holds no
                // VehicleHash, nothing is assigned and they are all left alone.
                if (CurrentSaveVehicle == null)
                {
                    ReadINIAndConfigureVehicle(characterFirstInitial, v);
                }
                else
                {
                    if (v != null)
                    {
                        RemoveVehicle(v);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Nothing happens for a null car. The blip is removed while the player sits in that car and
    /// created again once they are out, so the map does not mark the car the player is in.
    /// </summary>
    private void ConfigVehicleBlip(Vehicle saveCar, int blipColor)
    {
        if (saveCar == null)
            return;

        if (CurrentSaveVehicle != null)
        {
            if (PlayerCurVehicle == saveCar)
            {
                if (saveCar.CurrentBlip.Exists())
                {
                    saveCar.CurrentBlip.Remove();
                }
            }
            else
            {
                if (!saveCar.CurrentBlip.Exists())
                {
                    CreateVehicleBlip(saveCar, blipColor);
                }
            }
        }
    }

    /// <summary>
    /// Null is a no-op. The blip goes first, then the mission-entity flag is cleared and the car is
    /// marked as no longer needed so the game may despawn it; any error is shown and logged.
    /// </summary>
    private void ForgetVehicle(Vehicle v)
    {
        try
        {
            if (v != null)
            {
                if (v.CurrentBlip != null)
                {
                    if (v.CurrentBlip.Exists())
                    {
                        v.CurrentBlip.Remove();
                    }
                }
                // Clearing the flag makes IsMissionVehicle report false afterwards, so
                // TrySpawnVehicle and ConfigureNewVehicle no longer treat this car as the live
                // save.
                Function.Call(Hash.SET_ENTITY_AS_MISSION_ENTITY, v.Handle, false, false);
                v.MarkAsNoLongerNeeded();
            }
        }
        catch (Exception ex)
        {
            UI.Notify("Could not unmark vehicle");
            UI.Notify(ex.Message);
            LogWriter.WriteToLog(ex.Message, true, this, ex);
        }
    }

    /// <summary>
    /// Without a file, one is written holding only the Settings section with the field defaults,
    /// AutoEnableMod False; character sections appear later through WriteSection. With a file,
    /// every key must be present and AutoEnableMod must parse as a bool, or the notice is shown and
    /// the fields not yet read keep their defaults.
    /// </summary>
    private void ReadSettings()
    {
        if (!SaveFileExists())
        {
            file = new IniFile();
            IniSection mainSection = file.Sections.Add("Settings");
            mainSection.Keys.Add("AutoEnableMod", autoEnableMod.ToString());
            mainSection.Keys.Add("ModActiveKey", modActiveKey);
            mainSection.Keys.Add("OpenMenuKey", openMenuKey);
            mainSection.Keys.Add("OpenMenuController1", openMenuController1);
            mainSection.Keys.Add("OpenMenuController2", openMenuController2);
            file.Save(MAIN_PATH);
        }
        else
        {
            try
            {
                file = new IniFile();
                file.Load(MAIN_PATH);
                IniSection mainSection = file.Sections["Settings"];
                // bool.Parse accepts only True or False, in any letter case and with surrounding
                // spaces; anything else throws into the catch below.
                autoEnableMod = bool.Parse(mainSection.Keys["AutoEnableMod"].Value);
                modActiveKey = mainSection.Keys["ModActiveKey"].Value;
                openMenuKey = mainSection.Keys["OpenMenuKey"].Value;
                openMenuController1 = mainSection.Keys["OpenMenuController1"].Value;
                openMenuController2 = mainSection.Keys["OpenMenuController2"].Value;
                return;
            }
            catch (Exception ex)
            {
                UI.Notify("Please delete or fix TheCharacterVehicleMod.ini file.");
                UI.Notify(ex.Message);
                LogWriter.WriteToLog(ex.Message, true, this, ex);
            }
        }
    }

    /// <summary>
    /// Writes only AutoEnableMod, taking it from modActive; without a file it does nothing.
    /// </summary>
    private void SaveSettings()
    {
        if (!SaveFileExists())
        {
            return;
        }
        else
        {
            try
            {
                file = new IniFile();
                file.Load(MAIN_PATH);
                IniSection mainSection = file.Sections["Settings"];
                mainSection.Keys["AutoEnableMod"].Value = modActive.ToString();
                file.Save(MAIN_PATH);
                UI.Notify("Settings saved.");
            }
            catch (Exception ex)
            {
                UI.Notify("Error has occured.");
                UI.Notify(ex.Message);
                LogWriter.WriteToLog(ex.Message, true, this, ex);
            }
        }
    }

    /// <summary>
    /// Runs only when SaveFileExists is false. It writes the Settings keys, with a trailing comment
    /// on the first controller key, and an empty section for each character, then saves.
    /// </summary>
    private void TryWriteNewINI()
    {
        if (SaveFileExists()) return;

        try
        {
            file = new IniFile();
            IniSection mainSection = file.Sections.Add("Settings");
            mainSection.Keys.Add("AutoEnableMod");
            mainSection.Keys["AutoEnableMod"].Value = autoEnableMod.ToString();
            mainSection.Keys.Add("ModActiveKey");
            mainSection.Keys["ModActiveKey"].Value = modActiveKey;
            mainSection.Keys.Add("OpenMenuKey");
            mainSection.Keys["OpenMenuKey"].Value = openMenuKey;
            mainSection.Keys.Add("OpenMenuController1");
            mainSection.Keys["OpenMenuController1"].TrailingComment.Text = "For all controls (xbox/ps4 controller) see README file.";
            mainSection.Keys["OpenMenuController1"].Value = openMenuController1;
            mainSection.Keys.Add("OpenMenuController2");
            mainSection.Keys["OpenMenuController2"].Value = openMenuController2;

            WriteNewSection("Michael");
            WriteNewSection("Franklin");
            WriteNewSection("Trevor");

            file.Save(MAIN_PATH);
        }
        catch (Exception ex)
        {
            UI.Notify("TheCharacterVehicleMod.ini could not be written.");
            UI.Notify(ex.Message);
            LogWriter.WriteToLog(ex.Message, true, this, ex);
        }
    }

    /// <summary>
    /// Adds a character section with every key empty; an empty VehicleHash is what SpawnForChar and
    /// RememberUnsavedVehForChar read as no save car. The key names must match those WriteSection
    /// writes and ConfigureNewVehicle reads.
    /// </summary>
    private void WriteNewSection(string sectionName)
    {
        IniSection characterMain = file.Sections.Add(sectionName);
        characterMain.TrailingComment.Text = "Save settings for " + sectionName + ".";
        characterMain.Keys.Add("VehicleHash");
        characterMain.Keys.Add("VehicleHealth");
        characterMain.Keys.Add("PrimaryColor");
        characterMain.Keys.Add("SecondaryColor");
        characterMain.Keys.Add("Pearlescent");
        characterMain.Keys.Add("TrimColor");
        characterMain.Keys.Add("PlateNumber");
        characterMain.Keys.Add("Armour");
        characterMain.Keys.Add("Brakes");
        characterMain.Keys.Add("FrontBumper");
        characterMain.Keys.Add("RearBumper");
        characterMain.Keys.Add("Chasis");
        characterMain.Keys.Add("Engine");
        characterMain.Keys.Add("Fenders");
        characterMain.Keys.Add("Exhaust");
        characterMain.Keys.Add("Grille");
        characterMain.Keys.Add("Hood");
        characterMain.Keys.Add("Horn");
        characterMain.Keys.Add("Xenon");
        characterMain.Keys.Add("NeonColor");
        characterMain.Keys.Add("NeonBack");
        characterMain.Keys.Add("NeonFront");
        characterMain.Keys.Add("NeonLeft");
        characterMain.Keys.Add("NeonRight");
        characterMain.Keys.Add("Plate");
        characterMain.Keys.Add("Roof");
        characterMain.Keys.Add("Skirts");
        characterMain.Keys.Add("Spoiler");
        characterMain.Keys.Add("Suspension");
        characterMain.Keys.Add("Transmission");
        characterMain.Keys.Add("Turbo");
        characterMain.Keys.Add("WheelType");
        characterMain.Keys.Add("BackWheels");
        characterMain.Keys.Add("FrontWheelVariation");
        characterMain.Keys.Add("BackWheelVariation");
        characterMain.Keys.Add("FrontWheels");
        characterMain.Keys.Add("WheelColor");
        characterMain.Keys.Add("BulletProofTires");
        characterMain.Keys.Add("TireSmoke");
        characterMain.Keys.Add("TireSmokeColor");
        characterMain.Keys.Add("Windows");
        characterMain.Keys.Add("WindowTint");
        characterMain.Keys.Add("Livery");
    }

    /// <summary>
    /// The file is reloaded after TryWriteNewINI, so the section is written into what is on disk
    /// and then saved. The car is taken from the character's field, so the caller must assign it
    /// first.
    /// </summary>
    private void WriteToINI(string characterFirstInitial)
    {
        TryWriteNewINI();
        file = new IniFile();
        file.Load(MAIN_PATH);
        switch (characterFirstInitial)
        {
            case "M":
                WriteSection(mSaveCar, "Michael");
                break;
            case "F":
                WriteSection(fSaveCar, "Franklin");
                break;
            case "T":
                WriteSection(tSaveCar, "Trevor");
                break;
        }
        file.Save(MAIN_PATH);
    }

    /// <summary>
    /// Every key is updated when present and added when missing, because a file made by
    /// ReadSettings has no character sections yet. Values are stored as enum names, integers, True
    /// or False, and colours as ARGB integers, which ConfigureNewVehicle turns back with
    /// Enum.Parse, int.Parse, bool.Parse and Color.FromArgb.
    /// </summary>
    private void WriteSection(Vehicle v, string sectionName)
    {
        if (v == null) return;
        IniSection characterMain = file.Sections[sectionName];
        if (characterMain == null) characterMain = file.Sections.Add(sectionName);
        // The model is stored as the decimal text of its hash code and read back through the
        // double, uint and int chain.
        if (characterMain.Keys.Contains("VehicleHash")) characterMain.Keys["VehicleHash"].Value = v.Model.GetHashCode().ToString(); else characterMain.Keys.Add("VehicleHash", v.Model.GetHashCode().ToString());
        if (characterMain.Keys.Contains("VehicleHealth")) characterMain.Keys["VehicleHealth"].Value = v.Health.ToString(); else characterMain.Keys.Add("VehicleHealth", v.Health.ToString());
        if (characterMain.Keys.Contains("PrimaryColor")) characterMain.Keys["PrimaryColor"].Value = v.PrimaryColor.ToString(); else characterMain.Keys.Add("PrimaryColor", v.PrimaryColor.ToString());
        if (characterMain.Keys.Contains("SecondaryColor")) characterMain.Keys["SecondaryColor"].Value = v.SecondaryColor.ToString(); else characterMain.Keys.Add("SecondaryColor", v.SecondaryColor.ToString());
        if (characterMain.Keys.Contains("Pearlescent")) characterMain.Keys["Pearlescent"].Value = v.PearlescentColor.ToString(); else characterMain.Keys.Add("Pearlescent", v.PearlescentColor.ToString());
        if (characterMain.Keys.Contains("TrimColor")) characterMain.Keys["TrimColor"].Value = v.TrimColor.ToString(); else characterMain.Keys.Add("TrimColor", v.TrimColor.ToString());
        if (characterMain.Keys.Contains("PlateNumber")) characterMain.Keys["PlateNumber"].Value = v.NumberPlate; else characterMain.Keys.Add("PlateNumber", v.NumberPlate);
        if (characterMain.Keys.Contains("Armour")) characterMain.Keys["Armour"].Value = v.GetMod(VehicleMod.Armor).ToString(); else characterMain.Keys.Add("Armour", v.GetMod(VehicleMod.Armor).ToString());
        if (characterMain.Keys.Contains("Brakes")) characterMain.Keys["Brakes"].Value = v.GetMod(VehicleMod.Brakes).ToString(); else characterMain.Keys.Add("Brakes", v.GetMod(VehicleMod.Brakes).ToString());
        if (characterMain.Keys.Contains("FrontBumper")) characterMain.Keys["FrontBumper"].Value = v.GetMod(VehicleMod.FrontBumper).ToString(); else characterMain.Keys.Add("FrontBumper", v.GetMod(VehicleMod.FrontBumper).ToString());
        if (characterMain.Keys.Contains("RearBumper")) characterMain.Keys["RearBumper"].Value = v.GetMod(VehicleMod.RearBumper).ToString(); else characterMain.Keys.Add("RearBumper", v.GetMod(VehicleMod.RearBumper).ToString());
        // The Chasis key holds the Frame mod, and Horn holds Horns; the key names differ from the
        // enum members.
        if (characterMain.Keys.Contains("Chasis")) characterMain.Keys["Chasis"].Value = v.GetMod(VehicleMod.Frame).ToString(); else characterMain.Keys.Add("Chasis", v.GetMod(VehicleMod.Frame).ToString());
        if (characterMain.Keys.Contains("Engine")) characterMain.Keys["Engine"].Value = v.GetMod(VehicleMod.Engine).ToString(); else characterMain.Keys.Add("Engine", v.GetMod(VehicleMod.Engine).ToString());
        if (characterMain.Keys.Contains("Fenders")) characterMain.Keys["Fenders"].Value = v.GetMod(VehicleMod.Fender).ToString(); else characterMain.Keys.Add("Fenders", v.GetMod(VehicleMod.Fender).ToString());
        if (characterMain.Keys.Contains("Exhaust")) characterMain.Keys["Exhaust"].Value = v.GetMod(VehicleMod.Exhaust).ToString(); else characterMain.Keys.Add("Exhaust", v.GetMod(VehicleMod.Exhaust).ToString());
        if (characterMain.Keys.Contains("Grille")) characterMain.Keys["Grille"].Value = v.GetMod(VehicleMod.Grille).ToString(); else characterMain.Keys.Add("Grille", v.GetMod(VehicleMod.Grille).ToString());
        if (characterMain.Keys.Contains("Hood")) characterMain.Keys["Hood"].Value = v.GetMod(VehicleMod.Hood).ToString(); else characterMain.Keys.Add("Hood", v.GetMod(VehicleMod.Hood).ToString());
        if (characterMain.Keys.Contains("Horn")) characterMain.Keys["Horn"].Value = v.GetMod(VehicleMod.Horns).ToString(); else characterMain.Keys.Add("Horn", v.GetMod(VehicleMod.Horns).ToString());
        if (characterMain.Keys.Contains("Xenon")) characterMain.Keys["Xenon"].Value = v.IsToggleModOn(VehicleToggleMod.XenonHeadlights).ToString(); else characterMain.Keys.Add("Xenon", v.IsToggleModOn(VehicleToggleMod.XenonHeadlights).ToString());
        // A colour round-trips through ToArgb: the packed integer is written as text and later
        // passed to Color.FromArgb.
        if (characterMain.Keys.Contains("NeonColor")) characterMain.Keys["NeonColor"].Value = v.NeonLightsColor.ToArgb().ToString(); else characterMain.Keys.Add("NeonColor", v.NeonLightsColor.ToArgb().ToString());
        if (characterMain.Keys.Contains("NeonBack")) characterMain.Keys["NeonBack"].Value = v.IsNeonLightsOn(VehicleNeonLight.Back).ToString(); else characterMain.Keys.Add("NeonBack", v.IsNeonLightsOn(VehicleNeonLight.Back).ToString());
        if (characterMain.Keys.Contains("NeonFront")) characterMain.Keys["NeonFront"].Value = v.IsNeonLightsOn(VehicleNeonLight.Front).ToString(); else characterMain.Keys.Add("NeonFront", v.IsNeonLightsOn(VehicleNeonLight.Front).ToString());
        if (characterMain.Keys.Contains("NeonLeft")) characterMain.Keys["NeonLeft"].Value = v.IsNeonLightsOn(VehicleNeonLight.Left).ToString(); else characterMain.Keys.Add("NeonLeft", v.IsNeonLightsOn(VehicleNeonLight.Left).ToString());
        if (characterMain.Keys.Contains("NeonRight")) characterMain.Keys["NeonRight"].Value = v.IsNeonLightsOn(VehicleNeonLight.Right).ToString(); else characterMain.Keys.Add("NeonRight", v.IsNeonLightsOn(VehicleNeonLight.Right).ToString());
        if (characterMain.Keys.Contains("Plate")) characterMain.Keys["Plate"].Value = v.GetMod(VehicleMod.PlateHolder).ToString(); else characterMain.Keys.Add("Plate", v.GetMod(VehicleMod.PlateHolder).ToString());
        if (characterMain.Keys.Contains("Roof")) characterMain.Keys["Roof"].Value = v.GetMod(VehicleMod.Roof).ToString(); else characterMain.Keys.Add("Roof", v.GetMod(VehicleMod.Roof).ToString());
        if (characterMain.Keys.Contains("Skirts")) characterMain.Keys["Skirts"].Value = v.GetMod(VehicleMod.SideSkirt).ToString(); else characterMain.Keys.Add("Skirts", v.GetMod(VehicleMod.SideSkirt).ToString());
        if (characterMain.Keys.Contains("Spoiler")) characterMain.Keys["Spoiler"].Value = v.GetMod(VehicleMod.Spoilers).ToString(); else characterMain.Keys.Add("Spoiler", v.GetMod(VehicleMod.Spoilers).ToString());
        if (characterMain.Keys.Contains("Suspension")) characterMain.Keys["Suspension"].Value = v.GetMod(VehicleMod.Suspension).ToString(); else characterMain.Keys.Add("Suspension", v.GetMod(VehicleMod.Suspension).ToString());
        if (characterMain.Keys.Contains("Transmission")) characterMain.Keys["Transmission"].Value = v.GetMod(VehicleMod.Transmission).ToString(); else characterMain.Keys.Add("Transmission", v.GetMod(VehicleMod.Transmission).ToString());
        if (characterMain.Keys.Contains("Turbo")) characterMain.Keys["Turbo"].Value = v.IsToggleModOn(VehicleToggleMod.Turbo).ToString(); else characterMain.Keys.Add("Turbo", v.IsToggleModOn(VehicleToggleMod.Turbo).ToString());
        if (characterMain.Keys.Contains("WheelType")) characterMain.Keys["WheelType"].Value = v.WheelType.ToString(); else characterMain.Keys.Add("WheelType", v.WheelType.ToString());
        if (characterMain.Keys.Contains("BackWheels")) characterMain.Keys["BackWheels"].Value = v.GetMod(VehicleMod.BackWheels).ToString(); else characterMain.Keys.Add("BackWheels", v.GetMod(VehicleMod.BackWheels).ToString());
        if (characterMain.Keys.Contains("FrontWheels")) characterMain.Keys["FrontWheels"].Value = v.GetMod(VehicleMod.FrontWheels).ToString(); else characterMain.Keys.Add("FrontWheels", v.GetMod(VehicleMod.FrontWheels).ToString());
        // Wheel variation is read through the native for each wheel slot and stored as True or
        // False.
        if (characterMain.Keys.Contains("FrontWheelVariation")) characterMain.Keys["FrontWheelVariation"].Value = Function.Call<bool>(Hash.GET_VEHICLE_MOD_VARIATION, v, (int)VehicleMod.FrontWheels).ToString(); else characterMain.Keys.Add("FrontWheelVariation", Function.Call<bool>(Hash.GET_VEHICLE_MOD_VARIATION, v, (int)VehicleMod.FrontWheels).ToString());
        if (characterMain.Keys.Contains("BackWheelVariation")) characterMain.Keys["BackWheelVariation"].Value = Function.Call<bool>(Hash.GET_VEHICLE_MOD_VARIATION, v, (int)VehicleMod.BackWheels).ToString(); else characterMain.Keys.Add("BackWheelVariation", Function.Call<bool>(Hash.GET_VEHICLE_MOD_VARIATION, v, (int)VehicleMod.BackWheels).ToString());
        if (characterMain.Keys.Contains("WheelColor")) characterMain.Keys["WheelColor"].Value = v.RimColor.ToString(); else characterMain.Keys.Add("WheelColor", v.RimColor.ToString());
        // BulletProofTires stores CanTiresBurst as it is and is assigned back to CanTiresBurst, so
        // the value round-trips whatever the key name suggests.
        if (characterMain.Keys.Contains("BulletProofTires")) characterMain.Keys["BulletProofTires"].Value = v.CanTiresBurst.ToString(); else characterMain.Keys.Add("BulletProofTires", v.CanTiresBurst.ToString());
        if (characterMain.Keys.Contains("TireSmoke")) characterMain.Keys["TireSmoke"].Value = v.IsToggleModOn(VehicleToggleMod.TireSmoke).ToString(); else characterMain.Keys.Add("TireSmoke", v.IsToggleModOn(VehicleToggleMod.TireSmoke).ToString());
        if (characterMain.Keys.Contains("TireSmokeColor")) characterMain.Keys["TireSmokeColor"].Value = v.TireSmokeColor.ToArgb().ToString(); else characterMain.Keys.Add("TireSmokeColor", v.TireSmokeColor.ToArgb().ToString());
        if (characterMain.Keys.Contains("Windows")) characterMain.Keys["Windows"].Value = v.GetMod(VehicleMod.Windows).ToString(); else characterMain.Keys.Add("Windows", v.GetMod(VehicleMod.Windows).ToString());
        if (characterMain.Keys.Contains("WindowTint")) characterMain.Keys["WindowTint"].Value = v.WindowTint.ToString(); else characterMain.Keys.Add("WindowTint", v.WindowTint.ToString());
        if (characterMain.Keys.Contains("Livery")) characterMain.Keys["Livery"].Value = v.Livery.ToString(); else characterMain.Keys.Add("Livery", v.Livery.ToString());
    }

    /// <summary>
    /// Only M, F and T map to a section; any other initial does nothing. If a value fails to parse
    /// after ConfigureNewVehicle has deleted the original, the catch reports it. A new car already
    /// created stays as the save car with only the properties set before the failure.
    /// </summary>
    private void ReadINIAndConfigureVehicle(string characterFirstInitial, Vehicle replace)
    {
        if (!SaveFileExists()) return;
        try
        {
            switch (characterFirstInitial)
            {
                case "M":
                    ConfigureNewVehicle("Michael", replace, mSaveCar);
                    break;
                case "F":
                    ConfigureNewVehicle("Franklin", replace, fSaveCar);
                    break;
                case "T":
                    ConfigureNewVehicle("Trevor", replace, tSaveCar);
                    break;
            }
        }
        catch (Exception ex)
        {
            UI.Notify("TheCharacterVehicleMod.ini could not be read. Did not create vehicle.");
            UI.Notify(ex.Message);
            LogWriter.WriteToLog(ex.Message, true, this, ex);
        }
    }

    /// <summary>
    /// Replaces originalVehicle with a new car built from the character's section and makes it that
    /// character's save car.
    /// </summary>
    private void ConfigureNewVehicle(string sectionName, Vehicle originalVehicle, Vehicle newVehicle)
    {
        // The method exits when a save car that is still a mission entity exists, so it never
        // creates a second car for the same character. A tracked car that lost that flag is
        // released and replaced, as TrySpawnVehicle expects.
        if (CurrentSaveVehicle != null && IsMissionVehicle(CurrentSaveVehicle)) return;

        // Position, rotation and whether the player drives the original are captured before
        // RemoveVehicle deletes it, since none can be read afterwards.
        bool needToAssignDriver = false;
        Vector3 tempPos = originalVehicle.Position;
        Vector3 tempRot = originalVehicle.Rotation;

        file = new IniFile();
        file.Load(MAIN_PATH);
        IniSection characterMain = file.Sections[sectionName];
        if (characterMain != null)
        {
            if (characterMain.Keys.Contains("VehicleHash"))
            {
                if (!string.IsNullOrEmpty(characterMain.Keys["VehicleHash"].Value))
                {
                    if (PlayerPed.CurrentVehicle == originalVehicle)
                        needToAssignDriver = true;

                    // A tracked save car that reaches this point has lost its mission flag; it is
                    // released rather than deleted.
                    ForgetVehicle(CurrentSaveVehicle);
                    RemoveVehicle(originalVehicle);

                    VehicleHash hash = (VehicleHash)(int)(uint)double.Parse(characterMain.Keys["VehicleHash"].Value);
                    Model model = new Model(hash);
                    model.Request();
                    // Script.Yield gives up one frame per check, letting the game finish loading
                    // the model.
                    while (!model.IsLoaded)
                    {
                        Script.Yield();
                    }

                    newVehicle = World.CreateVehicle(model, tempPos);
                    // newVehicle is a parameter copy, so assigning it does not touch the field;
                    // the switch stores the new car in the character's field.
                    switch (sectionName)
                    {
                        case "Michael":
                            mSaveCar = newVehicle;
                            break;
                        case "Franklin":
                            fSaveCar = newVehicle;
                            break;
                        case "Trevor":
                            tSaveCar = newVehicle;
                            break;
                    }
                    newVehicle.Rotation = tempRot;
                    // Health comes from the value saved with the car, so a car saved damaged comes
                    // back with that health.
                    newVehicle.Health = int.Parse(characterMain.Keys["VehicleHealth"].Value);
                    newVehicle.PrimaryColor = (VehicleColor)Enum.Parse(typeof(VehicleColor), characterMain.Keys["PrimaryColor"].Value);
                    newVehicle.SecondaryColor = (VehicleColor)Enum.Parse(typeof(VehicleColor), characterMain.Keys["SecondaryColor"].Value);
                    newVehicle.PearlescentColor = (VehicleColor)Enum.Parse(typeof(VehicleColor), characterMain.Keys["Pearlescent"].Value);
                    newVehicle.TrimColor = (VehicleColor)Enum.Parse(typeof(VehicleColor), characterMain.Keys["TrimColor"].Value);
                    // The restored plate is what RememberUnsavedVehForChar matches later, letting
                    // the rebuilt car be adopted again after its field is lost.
                    newVehicle.NumberPlate = characterMain.Keys["PlateNumber"].Value;
                    // The mod kit is installed before the SetMod calls, which the game needs in
                    // order to apply body mods.
                    newVehicle.InstallModKit();
                    newVehicle.SetMod(VehicleMod.Armor, int.Parse(characterMain.Keys["Armour"].Value), false);
                    newVehicle.SetMod(VehicleMod.Brakes, int.Parse(characterMain.Keys["Brakes"].Value), false);
                    newVehicle.SetMod(VehicleMod.FrontBumper, int.Parse(characterMain.Keys["FrontBumper"].Value), false);
                    newVehicle.SetMod(VehicleMod.RearBumper, int.Parse(characterMain.Keys["RearBumper"].Value), false);
                    newVehicle.SetMod(VehicleMod.Frame, int.Parse(characterMain.Keys["Chasis"].Value), false);
                    newVehicle.SetMod(VehicleMod.Engine, int.Parse(characterMain.Keys["Engine"].Value), false);
                    newVehicle.SetMod(VehicleMod.Fender, int.Parse(characterMain.Keys["Fenders"].Value), false);
                    newVehicle.SetMod(VehicleMod.Exhaust, int.Parse(characterMain.Keys["Exhaust"].Value), false);
                    newVehicle.SetMod(VehicleMod.Grille, int.Parse(characterMain.Keys["Grille"].Value), false);
                    newVehicle.SetMod(VehicleMod.Hood, int.Parse(characterMain.Keys["Hood"].Value), false);
                    newVehicle.SetMod(VehicleMod.Horns, int.Parse(characterMain.Keys["Horn"].Value), false);
                    newVehicle.ToggleMod(VehicleToggleMod.XenonHeadlights, bool.Parse(characterMain.Keys["Xenon"].Value));
                    newVehicle.SetNeonLightsOn(VehicleNeonLight.Back, bool.Parse(characterMain.Keys["NeonBack"].Value));
                    newVehicle.SetNeonLightsOn(VehicleNeonLight.Front, bool.Parse(characterMain.Keys["NeonFront"].Value));
                    newVehicle.SetNeonLightsOn(VehicleNeonLight.Left, bool.Parse(characterMain.Keys["NeonLeft"].Value));
                    newVehicle.SetNeonLightsOn(VehicleNeonLight.Right, bool.Parse(characterMain.Keys["NeonRight"].Value));
                    newVehicle.NeonLightsColor = Color.FromArgb(int.Parse(characterMain.Keys["NeonColor"].Value));
                    newVehicle.SetMod(VehicleMod.PlateHolder, int.Parse(characterMain.Keys["Plate"].Value), false);
                    newVehicle.SetMod(VehicleMod.Roof, int.Parse(characterMain.Keys["Roof"].Value), false);
                    newVehicle.SetMod(VehicleMod.SideSkirt, int.Parse(characterMain.Keys["Skirts"].Value), false);
                    newVehicle.SetMod(VehicleMod.Spoilers, int.Parse(characterMain.Keys["Spoiler"].Value), false);
                    newVehicle.SetMod(VehicleMod.Suspension, int.Parse(characterMain.Keys["Suspension"].Value), false);
                    newVehicle.SetMod(VehicleMod.Transmission, int.Parse(characterMain.Keys["Transmission"].Value), false);
                    newVehicle.ToggleMod(VehicleToggleMod.Turbo, bool.Parse(characterMain.Keys["Turbo"].Value));
                    // WheelType is set before the two wheel mods, whose indices refer to the
                    // current wheel type; the stored variation flags are applied with them.
                    newVehicle.WheelType = (VehicleWheelType)Enum.Parse(typeof(VehicleWheelType), characterMain.Keys["WheelType"].Value);
                    newVehicle.SetMod(VehicleMod.FrontWheels, int.Parse(characterMain.Keys["FrontWheels"].Value), bool.Parse(characterMain.Keys["FrontWheelVariation"].Value));
                    newVehicle.SetMod(VehicleMod.BackWheels, int.Parse(characterMain.Keys["BackWheels"].Value), bool.Parse(characterMain.Keys["BackWheelVariation"].Value));
                    newVehicle.RimColor = (VehicleColor)Enum.Parse(typeof(VehicleColor), characterMain.Keys["WheelColor"].Value);
                    newVehicle.CanTiresBurst = bool.Parse(characterMain.Keys["BulletProofTires"].Value);
                    newVehicle.ToggleMod(VehicleToggleMod.TireSmoke, bool.Parse(characterMain.Keys["TireSmoke"].Value));
                    newVehicle.TireSmokeColor = Color.FromArgb(int.Parse(characterMain.Keys["TireSmokeColor"].Value));
                    newVehicle.SetMod(VehicleMod.Windows, int.Parse(characterMain.Keys["Windows"].Value), false);
                    newVehicle.WindowTint = (VehicleWindowTint)Enum.Parse(typeof(VehicleWindowTint), characterMain.Keys["WindowTint"].Value);
                    newVehicle.Livery = int.Parse(characterMain.Keys["Livery"].Value);

                    // The mission-entity flag makes IsMissionVehicle report true, so
                    // TrySpawnVehicle and the early exit above treat this car as the live save.
                    MarkAsMissionVehicle(newVehicle, false);
                    if (needToAssignDriver)
                    {
                        // The player is put back in the driver's seat only if they were driving
                        // the deleted original.
                        PlayerPed.SetIntoVehicle(newVehicle, VehicleSeat.Driver);
                    }

                    // Each rebuild reloads the trunk from the ini.
                    GetInventory(sectionName);
                }
            }
        }
    }

    private void SaveInventory()
    {
        if (Michael())
        {
            SaveInventoryForChar("Michael");
        }
        else if (Franklin())
        {
            SaveInventoryForChar("Franklin"); 
        }
        else if (Trevor())
        {
            SaveInventoryForChar("Trevor");
        }
    }

    /// <summary>
    /// Empties the character's Weapons section and writes nine keys per trunk weapon in list order,
    /// named Weapon plus the index and a suffix. For two weapons that is Weapon0, Weapon0Ammo and
    /// so on up to Weapon1Flashlight, eighteen keys. Hash and camo are stored as enum names and
    /// components as decimal integers. The in-memory trunk is left as it is.
    /// </summary>
    private void SaveInventoryForChar(string charName)
    {
        file = new IniFile();
        file.Load(MAIN_PATH);

        if (file != null)
        {
            // The section name is the character name followed by Weapons, for example
            // MichaelWeapons, and the section is added when missing.
            IniSection characterWeapons = file.Sections[charName + "Weapons"];
            if (characterWeapons == null) characterWeapons = file.Sections.Add(charName + "Weapons");

            // Because the section is emptied first, the Contains checks below always take the Add
            // path, and no key from a longer earlier list survives.
            while (characterWeapons.Keys.Count > 0)
            {
                characterWeapons.Keys.RemoveAt(0);
            }

            if (characterWeapons != null)
            {
                for (int i = 0; i < CurrentInventory().Inventory.Count; i++)
                {
                    CustomWeapon weapon = CurrentInventory().Inventory[i];

                    string format = "Weapon" + i.ToString();

                    if (!characterWeapons.Keys.Contains(format))
                    {
                        characterWeapons.Keys.Add(format, weapon.Hash.ToString());
                    }

                    if (characterWeapons.Keys.Contains(format + "Ammo"))
                    {
                        characterWeapons.Keys[format + "Ammo"].Value = weapon.Ammo.ToString();
                    }
                    else
                    {
                        characterWeapons.Keys.Add(format + "Ammo", weapon.Ammo.ToString());
                    }

                    if (characterWeapons.Keys.Contains(format + "Camo"))
                    {
                        characterWeapons.Keys[format + "Camo"].Value = weapon.Camo.ToString();
                    }
                    else
                    {
                        characterWeapons.Keys.Add(format + "Camo", weapon.Camo.ToString());
                    }

                    if (characterWeapons.Keys.Contains(format + "Finish"))
                    {
                        characterWeapons.Keys[format + "Finish"].Value = weapon.Finish.ToString();
                    }
                    else
                    {
                        characterWeapons.Keys.Add(format + "Finish", weapon.Finish.ToString());
                    }

                    if (characterWeapons.Keys.Contains(format + "Suppressor"))
                    {
                        characterWeapons.Keys[format + "Suppressor"].Value = weapon.Suppressor.ToString();
                    }
                    else
                    {
                        characterWeapons.Keys.Add(format + "Suppressor", weapon.Suppressor.ToString());
                    }

                    if (characterWeapons.Keys.Contains(format + "Scope"))
                    {
                        characterWeapons.Keys[format + "Scope"].Value = weapon.Scope.ToString();
                    }
                    else
                    {
                        characterWeapons.Keys.Add(format + "Scope", weapon.Scope.ToString());
                    }

                    if (characterWeapons.Keys.Contains(format + "Clip"))
                    {
                        characterWeapons.Keys[format + "Clip"].Value = weapon.Clip.ToString();
                    }
                    else
                    {
                        characterWeapons.Keys.Add(format + "Clip", weapon.Clip.ToString());
                    }

                    if (characterWeapons.Keys.Contains(format + "Grip"))
                    {
                        characterWeapons.Keys[format + "Grip"].Value = weapon.Grip.ToString();
                    }
                    else
                    {
                        characterWeapons.Keys.Add(format + "Grip", weapon.Grip.ToString());
                    }

                    if (characterWeapons.Keys.Contains(format + "Flashlight"))
                    {
                        characterWeapons.Keys[format + "Flashlight"].Value = weapon.Flashlight.ToString();
                    }
                    else
                    {
                        characterWeapons.Keys.Add(format + "Flashlight", weapon.Flashlight.ToString());
                    }
                }

                file.Save(MAIN_PATH);

                switch (charName)
                {
                    case "Michael":
                        UI.Notify("~b~Weapons~w~ saved.");
                        break;
                    case "Franklin":
                        UI.Notify("~g~Weapons~w~ saved.");
                        break;
                    case "Trevor":
                        UI.Notify("~o~Weapons~w~ saved.");
                        break;
                }
            }
        }
        else
        {
            UI.Notify("No ini found.");
        }
    }

    /// <summary>
    /// Saved weapons are appended to the current trunk. A weapon the trunk already holds is skipped,
    /// and one the player is already carrying is skipped and reported, so neither is duplicated.
    /// </summary>
    private void GetInventory(string charName)
    {
        try
        {
            bool playerAlreadyHadWeapon = false;
            file = new IniFile();
            file.Load(MAIN_PATH);

            if (file != null)
            {
                IniSection characterWeapons = file.Sections[charName + "Weapons"];

                if (characterWeapons != null)
                {
                    if (CurrentInventory().Inventory != null)
                    {
                        // The loop runs once per key, not per weapon. With two weapons there are
                        // eighteen keys, so indices 2 to 17 find no WeaponN key and build a
                        // default Unarmed entry with zero ammo.
                        for (int i = 0; i < characterWeapons.Keys.Count; i++)
                        {
                            // These defaults are used for any key that is absent. Each present key
                            // must parse, or the load stops in the catch, and entries added before
                            // the failure stay in the trunk.
                            WeaponHash w_hash = WeaponHash.Unarmed;
                            int w_ammo = 0;
                            CamoType w_camo = 0;
                            uint w_finish = 0u;
                            uint w_suppressor = 0u;
                            uint w_scope = 0u;
                            uint w_clip = 0u;
                            uint w_grip = 0u;
                            uint w_flashlight = 0u;

                            string format = "Weapon" + i.ToString();

                            if (characterWeapons.Keys.Contains(format))
                            {
                                // Weapon and camo values are parsed by enum member name, so
                                // renaming a member makes older saves fail to load.
                                w_hash = (WeaponHash)Enum.Parse(typeof(WeaponHash), characterWeapons.Keys[format].Value);
                            }

                            if (characterWeapons.Keys.Contains(format + "Ammo"))
                            {
                                w_ammo = int.Parse(characterWeapons.Keys[format + "Ammo"].Value);
                            }

                            if (characterWeapons.Keys.Contains(format + "Camo"))
                            {
                                w_camo = (CamoType)Enum.Parse(typeof(CamoType), characterWeapons.Keys[format + "Camo"].Value);
                            }

                            if (characterWeapons.Keys.Contains(format + "Finish"))
                            {
                                w_finish = uint.Parse(characterWeapons.Keys[format + "Finish"].Value);
                            }

                            if (characterWeapons.Keys.Contains(format + "Suppressor"))
                            {
                                w_suppressor = uint.Parse(characterWeapons.Keys[format + "Suppressor"].Value);
                            }

                            if (characterWeapons.Keys.Contains(format + "Scope"))
                            {
                                w_scope = uint.Parse(characterWeapons.Keys[format + "Scope"].Value);
                            }

                            if (characterWeapons.Keys.Contains(format + "Clip"))
                            {
                                w_clip = uint.Parse(characterWeapons.Keys[format + "Clip"].Value);
                            }

                            if (characterWeapons.Keys.Contains(format + "Grip"))
                            {
                                w_grip = uint.Parse(characterWeapons.Keys[format + "Grip"].Value);
                            }

                            if (characterWeapons.Keys.Contains(format + "Flashlight"))
                            {
                                w_flashlight = uint.Parse(characterWeapons.Keys[format + "Flashlight"].Value);
                            }

                            CustomWeapon weapon = new CustomWeapon(w_hash, w_ammo);
                            weapon.Camo = w_camo;
                            weapon.Clip = w_clip;
                            weapon.Finish = w_finish;
                            weapon.Flashlight = w_flashlight;
                            weapon.Grip = w_grip;
                            weapon.Scope = w_scope;
                            weapon.Suppressor = w_suppressor;

                            if (CurrentInventory().Inventory.Exists(stored => stored.Hash == w_hash)) continue;

                            // The second test keeps a default Unarmed entry from raising the
                            // already-carried notice.
                            if (!PlayerPed.Weapons.HasWeapon(w_hash))
                                CurrentInventory().Inventory.Add(weapon);
                            else if (w_hash != WeaponHash.Unarmed)
                                playerAlreadyHadWeapon = true;
                        }
                        // The weapon submenu is rebuilt once after all entries are read.
                        RefreshTrunkWepMenu();

                        // The loaded notice appears on each adoption or rebuild, followed by a
                        // second notice when any saved weapon was already carried.
                        switch (charName)
                        {
                            case "Michael":
                                UI.Notify("~b~Weapons~w~ loaded.");
                                if (playerAlreadyHadWeapon) UI.Notify("Some ~b~weapon(s)~w~ found that were in the player inventory," +
                                    " and will ~r~not~w~ be added to the trunk.");
                                break;
                            case "Franklin":
                                UI.Notify("~g~Weapons~w~ loaded.");
                                if (playerAlreadyHadWeapon) UI.Notify("Some ~g~weapon(s)~w~ found that were in the player inventory," +
                                    " and will ~r~not~w~ be added to the trunk.");
                                break;
                            case "Trevor":
                                UI.Notify("~o~Weapons~w~ loaded.");
                                if (playerAlreadyHadWeapon) UI.Notify("Some ~o~weapon(s)~w~ found that were in the player inventory," +
                                    " and will ~r~not~w~ be added to the trunk.");
                                break;
                        }
                    }
                }
            }
            else
            {
                UI.Notify("No ini found.");
            }
        }
        catch (Exception ex)
        {
            UI.Notify("Ini could not be read.");
            UI.Notify(ex.Message);
            LogWriter.WriteToLog(ex.Message, true, this, ex);
        }
    }

    /// <summary>
    /// Marks the car as no longer needed and takes it as a mission entity of this script. It then
    /// passes the handle by address to DELETE_VEHICLE, which is why the method is unsafe.
    /// </summary>
    private unsafe void RemoveVehicle(Vehicle v)
    {
        v.MarkAsNoLongerNeeded();
        int handle = v.Handle;
        Function.Call(Hash.SET_ENTITY_AS_MISSION_ENTITY, handle, false, true);
        Function.Call(Hash.DELETE_VEHICLE, &handle);
    }

    /// <summary>
    /// Returns early when the car already has a blip, so calling it every tick does not stack
    /// blips; the colour is set through the native using the caller's number.
    /// </summary>
    private void CreateVehicleBlip(Vehicle vehicle, int blipColor)
    {
        if (vehicle.CurrentBlip != null && vehicle.CurrentBlip.Exists()) return;
        Blip blip = vehicle.AddBlip();
        blip.Sprite = BlipSprite.PersonalVehicleCar;
        Function.Call(Hash.SET_BLIP_COLOUR, blip, blipColor);
        blip.Name = "Personal Vehicle";
    }

    private int GetHashKey(string value)
    {
        return Function.Call<int>(Hash.GET_HASH_KEY, value);
    }

    private int PlayerHash()
    {
        return PlayerPed.Model.Hash;
    }

    /// <summary>
    /// Returns true when the interior id at the player's position equals any of the five listed
    /// values; the native is called once per comparison until one matches.
    /// </summary>
    private bool InLosSantosCustoms()
    {
        if (Function.Call<int>(Hash.GET_INTERIOR_AT_COORDS, PlayerPed.Position.X, PlayerPed.Position.Y, PlayerPed.Position.Z) == 39938 ||
            Function.Call<int>(Hash.GET_INTERIOR_AT_COORDS, PlayerPed.Position.X, PlayerPed.Position.Y, PlayerPed.Position.Z) == 93442 ||
            Function.Call<int>(Hash.GET_INTERIOR_AT_COORDS, PlayerPed.Position.X, PlayerPed.Position.Y, PlayerPed.Position.Z) == 37890 ||
            Function.Call<int>(Hash.GET_INTERIOR_AT_COORDS, PlayerPed.Position.X, PlayerPed.Position.Y, PlayerPed.Position.Z) == 9474 ||
            Function.Call<int>(Hash.GET_INTERIOR_AT_COORDS, PlayerPed.Position.X, PlayerPed.Position.Y, PlayerPed.Position.Z) == 115714)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Save cars carry this flag through MarkAsMissionVehicle, so for them true means the car is
    /// still the live save; ForgetVehicle clears it.
    /// </summary>
    private bool IsMissionVehicle(Vehicle v)
    {
        return Function.Call<bool>(Hash.IS_ENTITY_A_MISSION_ENTITY, v);
    }

    private void MarkAsMissionVehicle(Vehicle v, bool byThisScript)
    {
        Function.Call(Hash.SET_ENTITY_AS_MISSION_ENTITY, v.Handle, true, byThisScript);
    }

    /// <summary>
    /// Compares against all three save fields, not only the current character's.
    /// </summary>
    private bool IsSaveVehicle(Vehicle v)
    {
        return v == mSaveCar || v == tSaveCar || v == fSaveCar;
    }

    /// <summary>
    /// Blanks every key in the character's section, which leaves VehicleHash empty so it reads as
    /// no save car. It then releases the tracked car and clears its field; the Weapons section is
    /// untouched. Without a file, nothing happens and no notice is shown.
    /// </summary>
    private void ClearSaveInINI(string charName)
    {
        try
        {
            if (SaveFileExists())
            {
                file = new IniFile();
                file.Load(MAIN_PATH);
                IniSection characterMain = file.Sections[charName];
                if (characterMain != null)
                {
                    foreach (IniKey key in characterMain.Keys)
                    {
                        key.Value = "";
                    }
                    if (CurrentSaveVehicle != null)
                    {
                        ForgetVehicle(CurrentSaveVehicle);
                        // The released car is no longer tracked, so the tick does not give it a
                        // blip again.
                        if (Michael()) mSaveCar = null; else if (Franklin()) fSaveCar = null; else tSaveCar = null;
                    }
                    file.Save(MAIN_PATH);

                    switch (charName)
                    {
                        case "Michael":
                            UI.Notify("~b~Save~w~ cleared!");
                            break;
                        case "Franklin":
                            UI.Notify("~g~Save~w~ cleared!");
                            break;
                        case "Trevor":
                            UI.Notify("~o~Save~w~ cleared!");
                            break;
                    }
                }
                else
                {
                    switch (charName)
                    {
                        case "Michael":
                            UI.Notify("No ~b~save~w~ found!");
                            break;
                        case "Franklin":
                            UI.Notify("No ~g~save~w~ found!");
                            break;
                        case "Trevor":
                            UI.Notify("No ~o~save~w~ found!");
                            break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            UI.Notify("An error has occured.");
            UI.Notify(ex.Message);
            LogWriter.WriteToLog(ex.Message, true, this, ex);
        }
    }

    /// <summary>
    /// Each character test compares the player model hash with GET_HASH_KEY of the character's
    /// model name, calling both natives every time.
    /// </summary>
    private bool Michael()
    {
        return PlayerHash() == GetHashKey("PLAYER_ZERO");
    }

    private bool Franklin()
    {
        return PlayerHash() == GetHashKey("PLAYER_ONE");
    }

    private bool Trevor()
    {
        return PlayerHash() == GetHashKey("PLAYER_TWO");
    }

    /// <summary>
    /// Checks for the ini in the application base directory, while loads and saves use the relative
    /// MAIN_PATH; most callers return early when this is false.
    /// </summary>
    private bool SaveFileExists()
    {
        return File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\TheCharacterVehicleMod.ini");
    }

    /// <summary>
    /// For every BlipSprite value, walks the game's blip list for that sprite with the first and
    /// next info natives until no blip exists, collecting a wrapper for each id.
    /// </summary>
    private Blip[] GetActiveBlips()
    {
        List<Blip> blips = new List<Blip>();
        foreach (BlipSprite i in Enum.GetValues(typeof(BlipSprite)))
        {
            int blipID = Function.Call<int>(Hash.GET_FIRST_BLIP_INFO_ID, (int)i);
            while (Function.Call<bool>(Hash.DOES_BLIP_EXIST, blipID))
            {
                blips.Add(new Blip(blipID));
                blipID = Function.Call<int>(Hash.GET_NEXT_BLIP_INFO_ID, (int)i);
            }
        }
        return blips.ToArray();
    }

    /// <summary>
    /// The three help natives are called in order: begin with the STRING format, add the text, then
    /// end to display it.
    /// </summary>
    private void FloatingHelpText(string text)
    {
        Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP, "STRING");
        Function.Call(Hash._ADD_TEXT_COMPONENT_SCALEFORM, text);
        Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_HELP, 0, 1, 1, -1);
    }

    /// <summary>
    /// Clears every help message on screen, not only the trunk prompt.
    /// </summary>
    private void RemoveHelpText()
    {
        Function.Call(Hash.CLEAR_ALL_HELP_MESSAGES);
    }

    /// <summary>
    /// Disables the four movement controls for this frame only, so CheckForTrunks calls it on every
    /// frame the trunk is open.
    /// </summary>
    private void DisableMoveControls()
    {
        var disabledMoveControls = new List<GTA.Control>
        {
            GTA.Control.MoveDown,
            GTA.Control.MoveUp,
            GTA.Control.MoveRight,
            GTA.Control.MoveLeft,
        };

        foreach (GTA.Control control in disabledMoveControls)
        {
            Game.DisableControlThisFrame(2, control);
        }
    }

    /// <summary>
    /// The world position of the car's boot bone, looked up by name, serves as the trunk point for
    /// distance checks.
    /// </summary>
    private Vector3 TrunkPosition(Vehicle vehicle)
    {
        int trunkIndex = Function.Call<int>(Hash.GET_ENTITY_BONE_INDEX_BY_NAME, vehicle.Handle, "boot");
        return Function.Call<Vector3>(Hash.GET_WORLD_POSITION_OF_ENTITY_BONE, vehicle.Handle, trunkIndex);
    }

    /// <summary>
    /// Tests every WeaponComponent member against the player's weapon and sorts hits into slots by
    /// the listed values; a later match overwrites an earlier one in the same slot. Clip and finish
    /// come from the ClipHash and VarModHash members in the same way, and the tint index is cast
    /// straight to CamoType. Components outside the listed values are not recorded.
    /// </summary>
    private void GetWeaponComponents(CustomWeapon weapon)
    {
        foreach (uint component in Enum.GetValues(typeof(WeaponComponent)))
        {
            // The weapon hash is cast to uint for the native, matching the type of the component
            // values.
            bool hasComponent = Function.Call<bool>(Hash.HAS_PED_GOT_WEAPON_COMPONENT, PlayerPed.Handle, (uint)weapon.Hash, component);
            if (hasComponent)
            {
                if (component == 2205435306u || component == 2805810788u || component == 3271853210u || component == 1709866683u || 
                    component == 3859329886u)
                {
                    weapon.Suppressor = component;
                }

                if (component == 3527687644u || component == 471997210u || component == 2637152041u || component == 1019656791u || 
                    component == 3159677559u || component == 2698550338u || component == 2855028148u || component == 1006677997u)
                {
                    weapon.Scope = component;
                }

                if (component == 202788691u)
                {
                    if(weapon.Grip != component)
                        weapon.Grip = component;
                }

                if (component == 3719772431u || component == 3315797997u || component == 2076495324u || component == 899381934u)
                {
                    weapon.Flashlight = component;
                }
            }
        }

        foreach (uint component in Enum.GetValues(typeof(ClipHash)))
        {
            bool hasComponent = Function.Call<bool>(Hash.HAS_PED_GOT_WEAPON_COMPONENT, PlayerPed.Handle, (uint)weapon.Hash, component);
            if (hasComponent)
            {
                weapon.Clip = component;
            }
        }

        foreach (uint component in Enum.GetValues(typeof(VarModHash)))
        {
            bool hasComponent = Function.Call<bool>(Hash.HAS_PED_GOT_WEAPON_COMPONENT, PlayerPed.Handle, (uint)weapon.Hash, component);
            if (hasComponent)
            {
                weapon.Finish = component;
            }
        }

        weapon.Camo = (CamoType)Function.Call<int>(Hash.GET_PED_WEAPON_TINT_INDEX, PlayerPed.Handle, weapon.Hash.GetHashCode());
    }

    /// <summary>
    /// Applies the six stored slot values, each only if the native reports that the weapon takes
    /// that component and the player does not already have it. Tint and then ammo follow;
    /// SET_PED_AMMO replaces the zero ammo the weapon was given with.
    /// </summary>
    private void SetWeaponComponents(CustomWeapon weapon)
    {
        List<uint> comps = new List<uint>();
        comps.Add(weapon.Finish);
        comps.Add(weapon.Suppressor);
        comps.Add(weapon.Scope);
        comps.Add(weapon.Grip);
        comps.Add(weapon.Clip);
        comps.Add(weapon.Flashlight);
        
        foreach (uint comp in comps)
        {
            bool validComp = Function.Call<bool>(Hash.DOES_WEAPON_TAKE_WEAPON_COMPONENT, (uint)weapon.Hash, comp);
            if (validComp)
            {
                bool hasComp = Function.Call<bool>(Hash.HAS_PED_GOT_WEAPON_COMPONENT, PlayerPed.Handle, (uint)weapon.Hash, comp);
                if (!hasComp)
                {
                    Function.Call(Hash.GIVE_WEAPON_COMPONENT_TO_PED, PlayerPed.Handle, (uint)weapon.Hash, comp);
                }
            }
        }

        // Tint is applied from the stored CamoType number, the reverse of the cast in
        // GetWeaponComponents.
        Function.Call(Hash.SET_PED_WEAPON_TINT_INDEX, PlayerPed.Handle, (uint)weapon.Hash, (int)weapon.Camo);

        Function.Call(Hash.SET_PED_AMMO, PlayerPed.Handle, weapon.Hash.GetHashCode(), weapon.Ammo);
    }

    /// <summary>
    /// Removes every item after index 0, the None placeholder, then adds one item per trunk weapon,
    /// named by its hash; the FindIndex check skips a name already present.
    /// </summary>
    private void RefreshTrunkWepMenu()
    {
        while (trunkWeaponMenu.MenuItems.Count > 1)
        {
            trunkWeaponMenu.RemoveItemAt(1);
        }

        if (CurrentInventory().Inventory.Count > 0)
        {
            List<UIMenuItem> menuItems = trunkWeaponMenu.MenuItems;
            List<CustomWeapon> inv = CurrentInventory().Inventory;
            for (int i = 0; i < inv.Count; i++)
            {
                CustomWeapon weapon = inv[i];
                int index = menuItems.FindIndex(item => item.Text == weapon.Hash.ToString());
                if (index < 0)
                {
                    // Description lines use tabs and newlines. Ammo of zero or less reads None,
                    // and the attachment lines appear only when IsArtillary is true; otherwise a
                    // single fallback line is used.
                    string information = "~r~STAT~w~\t\t~r~DATA~w~\nAmmo:\t\t" + ((weapon.Ammo > 0) ? weapon.Ammo.ToString() : "None") + "\n" +
                                         "Finish:\t\t" + ((weapon.HasFinish) ? GetGXTEntry(weapon, weapon.Finish) : "None") + "\n" +
                                        ((weapon.IsArtillary()) ? ("Suppressor:\t" + ((weapon.HasSuppressor) ? "Yes" : "None") + "\n" +
                                                                   "Scope:\t\t" + ((weapon.HasScope) ? "Yes" : "None") + "\n" +
                                                                   "Custom Clip:\t" + ((weapon.HasCustomClip) ? "Yes" : "None") + "\n" +
                                                                   "Grip:\t\t\t" + ((weapon.HasGrip) ? "Yes" : "None") + "\n" +
                                                                   "Flashlight:\t" + ((weapon.HasFlashlight) ? "Yes" : "None")) : 
                                                                   "No other information.");

                    // FormatDescriptions is switched off before adding, so the description is
                    // shown as built rather than reformatted by the menu.
                    trunkWeaponMenu.FormatDescriptions = false;
                    UIMenuItem newItem = new UIMenuItem(weapon.Hash.ToString(), information);
                    trunkWeaponMenu.AddItem(newItem);
                }
            }
        }
        trunkWeaponMenu.RefreshIndex();
    }

    /// <summary>
    /// Finish lines show the game's display name for the component, looked up by weapon and
    /// component hash.
    /// </summary>
    private string GetGXTEntry(CustomWeapon weapon, uint component)
    {
        return Game.GetGXTEntry(Weapon.GetComponentDisplayNameFromHash(weapon.Hash, (WeaponComponent)component));
    }

    /// <summary>
    /// Null for any player model other than the three; callers read Inventory from the result
    /// directly.
    /// </summary>
    private TrunkInventory CurrentInventory()
    {
        TrunkInventory inv = null;
        if (Michael()) inv = mInv;
        else if (Franklin()) inv = fInv;
        else if (Trevor()) inv = tInv;
        return inv;
    }

    /// <summary>
    /// These are the same three models VehicleTick watches. unchecked lets a VehicleHash constant
    /// above int.MaxValue be cast to int in a constant expression, which the comparison with the
    /// int model hash needs.
    /// </summary>
    private bool IsStoryVehicle(Vehicle v)
    {
        bool isStoryVehicle = false;
        if (v.Model.Hash == unchecked((int)VehicleHash.Tailgater) ||
            v.Model.Hash == (int)VehicleHash.Buffalo2 ||
            v.Model.Hash == unchecked((int)VehicleHash.Bodhi2))
        {
            isStoryVehicle = true;
        }
        return isStoryVehicle;
    }

    /// <summary>
    /// Returns a reach only when the player is behind the car, meaning the angle between the
    /// car-to-player offset and the car's backward vector is at most 50 degrees. Directly behind
    /// gives 0 degrees and a reach of 2.5, or 3.0 for SUVs. Standing beside gives about 90 degrees
    /// and a reach of 0, which no distance is below.
    /// </summary>
    private float RequiredDistance(Vehicle v)
    {
        float requiredDist = 0f;
        // between points from the car to the player; comparing it with the negated forward vector
        // measures how far the player is from straight behind.
        Vector3 between = PlayerPed.Position - v.Position;
        float betweenAngle = Vector3.Angle(between, -v.ForwardVector);

        if(betweenAngle <= 50f)
        {
            if(v.ClassType == VehicleClass.SUVs)
            {
                requiredDist = 3.0f;
            }
            else
            {
                requiredDist = 2.5f;
            }
        }

        return requiredDist;
    }

    /// <summary>
    /// Called by raw hash; OnTick skips menus and vehicle work while this is true.
    /// </summary>
    private bool IsInMission
    {
        get { return Function.Call<bool>((Hash)0xA33CDCCDA663159E); }
    }

    /// <summary>
    /// Called by raw hash; OnTick hides all menus and OnKeyUp keeps the main menu shut while this
    /// is true.
    /// </summary>
    private bool IsPlayerSwitching
    {
        get { return Function.Call<bool>((Hash)0xD9D2CFFF49FAB35F); }
    }

    /// <summary>
    /// Relative to the process working directory, not to the script assembly.
    /// </summary>
    private const string MAIN_PATH = ".\\scripts\\TheCharacterVehicleMod.ini";

    /// <summary>
    /// Shared, and replaced by each method that loads the ini; WriteSection and WriteNewSection
    /// work on whatever their caller loaded last.
    /// </summary>
    private IniFile file;
}
