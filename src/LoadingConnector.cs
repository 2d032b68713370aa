using UnityEngine;

/// <summary>
/// Marks the loading indicator of a list that waits for cloud data; WindowHelper.LoadingData
/// shows these while the data is on its way and hides them when it arrived.
/// </summary>
public class LoadingConnector : MonoBehaviour
{
}
