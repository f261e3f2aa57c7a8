namespace CalendarAPI
{
    /// <summary>
    /// The user's rights on a Google calendar (its access level).
    /// </summary>
    public enum CalendarAccessLevel
    {
        NONE,
        FREEBUSY,
        READ,
        EDITOR,
        OWNER,
        ROOT,
        CAN_EDIT,
        CAN_OWN
    }
}
