/*
 * Records one stored weapon: its hash, ammo, tint, and the component hash chosen for each
 * attachment slot, where zero means the slot is empty. The Has properties turn those raw values
 * into yes or no answers for the trunk menu text, and IsArtillary decides whether attachment lines
 * are shown at all. Values are filled from the player or the ini and applied back to the player by
 * the mod class.
 */
using GTA.Native;

/// <summary>
/// Members are cast directly to and from the game's weapon tint index, and their names are what the
/// ini stores, so both the numbers and the names must stay as they are.
/// </summary>
public enum CamoType
{
    GreenCamo   = 0,
    GoldCamo    = 1,
    PinkCamo    = 2,
    ArmyCamo    = 3,
    LSPDCamo    = 4,
    OrangeCamo  = 5,
    PlatinumCamo = 6,
}

public class CustomWeapon
{
    private WeaponHash hash;
    private int ammo;
    private CamoType camo;

    private uint suppressor;
    private uint scope;
    private uint clip;
    private uint grip;
    private uint flashlight;

    private uint finish;

    /// <summary>
    /// Attachment slots start at zero, meaning none; camo is not set and so keeps its default,
    /// GreenCamo.
    /// </summary>
    public CustomWeapon(WeaponHash hash, int ammo)
    {
        this.hash = hash;
        this.ammo = ammo;

        this.suppressor = 0u;
        this.scope = 0u;
        this.clip = 0u;
        this.grip = 0u;
        this.flashlight = 0u;

        this.finish = 0u;
    }

    public WeaponHash Hash
    {
        get { return this.hash; }
        set { this.hash = value; }
    }

    public int Ammo
    {
        get { return this.ammo; }
        set { this.ammo = value; }
    }

    public bool HasSuppressor
    {
        get { return this.suppressor != 0u; }
    }

    public bool HasScope
    {
        get { return this.scope != 0u; }
    }

    /// <summary>
    /// Zero and each of the listed values count as no custom clip, so only a clip value outside
    /// that set makes the menu say Yes.
    /// </summary>
    public bool HasCustomClip
    {
        get
        {
            return this.clip != 0u &&
                   this.clip != 914347275u &&
                   this.clip != 2405145857u &&
                   this.clip != 4211583680u &&
                   this.clip != 1490031544u &&
                   this.clip != 1490031537u &&
                   this.clip != 2427389903u &&
                   this.clip != 2427389904u &&
                   this.clip != 0xF2AEC60Au;
        }
    }

    public bool HasGrip
    {
        get { return this.grip != 0u; }
    }

    public bool HasFlashlight
    {
        get { return this.flashlight != 0u; }
    }

    public bool HasFinish
    {
        get { return this.finish != 0u; }
    }

    public CamoType Camo
    {
        get { return this.camo; }
        set { this.camo = value; }
    }

    public uint Suppressor
    {
        get { return this.suppressor; }
        set { this.suppressor = value; }
    }

    public uint Scope
    {
        get { return this.scope; }
        set { this.scope = value; }
    }

    public uint Clip
    {
        get { return this.clip; }
        set { this.clip = value; }
    }

    public uint Grip
    {
        get { return this.grip; }
        set { this.grip = value; }
    }

    public uint Flashlight
    {
        get { return this.flashlight; }
        set { this.flashlight = value; }
    }

    public uint Finish
    {
        get { return this.finish; }
        set { this.finish = value; }
    }

    /// <summary>
    /// Returns false for each of the sixteen listed hashes and true for every other hash, Unarmed
    /// included.
    /// </summary>
    public bool IsArtillary()
    {
        return !(this.Hash == WeaponHash.Dagger || 
                this.Hash == WeaponHash.Bat || 
                this.Hash == WeaponHash.Bottle ||
                this.Hash == WeaponHash.Crowbar || 
                this.Hash == WeaponHash.GolfClub || 
                this.Hash == WeaponHash.Hammer ||
                this.Hash == WeaponHash.Hatchet ||
                this.Hash == WeaponHash.KnuckleDuster ||
                this.Hash == WeaponHash.Knife || 
                this.Hash == WeaponHash.Machete ||
                this.Hash == WeaponHash.SwitchBlade ||
                this.Hash == WeaponHash.Nightstick ||
                this.Hash == WeaponHash.Wrench ||
                this.Hash == WeaponHash.BattleAxe || 
                this.Hash == WeaponHash.PoolCue || 
                this.Hash == WeaponHash.StoneHatchet);
    }
}
