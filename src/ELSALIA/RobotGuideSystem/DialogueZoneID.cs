namespace ELSALIA.RobotGuideSystem
{
    /// <summary>
    /// Identifies a robot dialogue zone; serialised in DialogueData assets and DialogueZone
    /// components. None means no zone; Welcome is the greeting, which may always replay.
    /// </summary>
    public enum DialogueZoneID
    {
        None = 0,
        Welcome = 1,
        Zone1 = 2,
        Zone2 = 3
    }
}
