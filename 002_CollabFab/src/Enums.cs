/*
 * Enumerations for a unit's instance kind, reachability, build status and priority, plus message
 * kinds and currency codes. Each member has an explicit integer value, so reordering the members
 * does not change the number a member stands for.
 */
namespace CollabFab
{
    public enum InstanceType
    {
        /// <summary>
        /// Unset (-1) is what Unit's placement constructors assign, which leaves 0 for a real
        /// value.
        /// </summary>
        Unset = -1,
        Test = 0,
        Development = 1,
        Production = 2,
        BaseUnit = 3
    };

    public enum MessageType
    {
        /// <summary>
        /// Unlike the other enums, MessageType has no Unset member; 0 is None, which is also what
        /// an uninitialized MessageType field holds.
        /// </summary>
        None = 0,
        AddUnits = 1,
        UpdateUnits = 2,
        RemoveUnits = 3,
        GetAllUnits = 4,
        GetUnit = 5,
        PreviewUnits = 6,
        CuroboCall = 7,
        CuroboResponse = 8,
        CuroboModifiable = 9,
        CuroboSimBroadcast = 10,
        InputUpdate = 11,
        Gripper = 12,
        ShrinkWrapRequest = 13,
        SyncRobotAxes = 14,
        RestoreUnits = 15,
        Telemetry = 16
    }

    public enum Currency
    {
        Unset = -1,
        USD = 0,
        EUR = 1,
        GBP = 2,
        JPY = 3,
        AUD = 4,
        CAD = 5,
        CHF = 6,
        CNY = 7,
        SEK = 8,
        NZD = 9
    };

    public enum Reachability
    {
        Unset = -1,
        Unreachable = 0,
        Reachable = 1,
        Untested = 2
    };

    public enum Status
    {
        Unset = -1,
        Designed = 0,
        Built = 1,
        Inspected = 2,
        Confirmed = 3
    }

    public enum Priority
    {
        Unset = -1,
        Low = 0,
        Medium = 1,
        High = 2,
        Critical = 3
    }
}
