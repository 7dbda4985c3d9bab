/*
 * Named values that items.xml attributes are parsed into and that the search compares against.
 * Parsed text must match a member name exactly, and Breed, Professions and Faction are compared by
 * member name with requirement values.
 */
using System;

namespace AOUtils.Libraries
{
    public enum Breed
    {
        Solitus,
        Opifex,
        Nanomage,
        Atrox
    }

    public enum Professions
    {
        Adventurer,
        Agent,
        Bureaucrat,
        Doctor,
        Enforcer,
        Engineer,
        Fixer,
        Keeper,
        MartialArtist,
        MetaPhysicist,
        NanoTechnician,
        Shade,
        Soldier,
        Trader
    }

    public enum Faction
    {
        Neutral,
        Clan,
        Omni
    }

    public enum EquipmentPage
    {
        Weapons,
        Clothing,
        ImplantPsychic,
        ImplantDeck
    }

    /// <summary>
    /// Every slot an item may be worn in. Clothing and implants share names such as Head: the
    /// item's EquipmentPage picks the grid.
    /// </summary>
    [Flags]
    public enum Slot : long
    {
        /// <summary>
        /// Each member is its own bit, and Waist at bit 32 lies past the range of int, which is why
        /// the base type is long.
        /// </summary>
        Neck = 1L << 0,
        Head = 1L << 1,
        Back = 1L << 2,
        RightShoulder = 1L << 3,
        Chest = 1L << 4,
        LeftShoulder = 1L << 5,
        RightArm = 1L << 6,
        Hands = 1L << 7,
        LeftArm = 1L << 8,
        RightWrist = 1L << 9,
        Legs = 1L << 10,
        LeftWrist = 1L << 11,
        RightFinger = 1L << 12,
        Feet = 1L << 13,
        LeftFinger = 1L << 14,
        Hud1 = 1L << 15,
        Hud2 = 1L << 16,
        Hud3 = 1L << 17,
        Util1 = 1L << 18,
        Util2 = 1L << 19,
        Util3 = 1L << 20,
        RightHand = 1L << 21,
        LeftHand = 1L << 22,
        Deck = 1L << 23,
        Deck1 = 1L << 24,
        Deck2 = 1L << 25,
        Deck3 = 1L << 26,
        Deck4 = 1L << 27,
        Deck5 = 1L << 28,
        Deck6 = 1L << 29,
        Eyes = 1L << 30,
        Ears = 1L << 31,
        Waist = 1L << 32
    }

    public enum WeaponType : long
    {
        None = 0,
        Melee = 17768479,
        Ranged = 27511991885376
    }

    public enum FunctionType
    {
        Modify
    }

    public enum TargetType
    {
        Character,
        Self
    }

    public enum Operator
    {
        /// <summary>
        /// ItemSearcher compares the character's value against the requirement's, so LessThan holds
        /// when the character's value is lower; any member after LessThan is treated as
        /// GreaterThan.
        /// </summary>
        Equal,
        NotEqual,
        LessThan,
        GreaterThan
    }

    /// <summary>
    /// How a requirement joins the next one.
    /// </summary>
    public enum ChildOperator
    {
        /// <summary>
        /// And is 0, so a requirement with no childop attribute joins the next one by And.
        /// </summary>
        And,
        Or
    }
}
