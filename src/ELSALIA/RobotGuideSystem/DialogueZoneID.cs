namespace ELSALIA.RobotGuideSystem
{
    /// <summary>
    /// Identifies a robot dialogue zone; serialised in DialogueData assets and DialogueZone
    /// components. None means no zone.
    /// </summary>
    public enum DialogueZoneID
    {
        None = 0,
        Welcome = 1
    }
}
