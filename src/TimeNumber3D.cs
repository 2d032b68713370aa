using UnityEngine;

/// <summary>
/// The countdown shown on a timed (riddle) stage of the 3D map. MapController.RefreshRiddleStage
/// returns it for the stage it refreshed; this game's map has none.
/// </summary>
public class TimeNumber3D : MonoBehaviour
{
}
