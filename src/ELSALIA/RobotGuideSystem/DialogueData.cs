/*
 * Serializable asset that pairs a zone ID with an ordered list of localized dialogue lines;
 * DialogueZone only hands it on when this ZoneID equals its own.
 */
using UnityEngine;

using I2.Loc;

namespace ELSALIA.RobotGuideSystem
{
    [CreateAssetMenu(fileName = "New Dialogue", menuName = "ELSALIA/RobotGuide/Dialogue Data", order = 1)]
    public class DialogueData : ScriptableObject
    {
        [Tooltip("Zone ID this dialogue belongs to")]
        [SerializeField] private DialogueZoneID zoneID;
        
        [Tooltip("List of I2 Localization string keys to display in sequence")]
        [SerializeField] private System.Collections.Generic.List<LocalizedString> dialogueKeys = new System.Collections.Generic.List<LocalizedString>();
        
        public DialogueZoneID ZoneID => zoneID;
        /// <summary>
        /// Returns the serialized list itself, so changes made through it change the asset's data.
        /// </summary>
        public System.Collections.Generic.List<LocalizedString> DialogueKeys => dialogueKeys;
    }
}
