using UnityEngine;

/// <summary>
/// A screen or popup; it is open while its GameObject is active.
/// </summary>
public class UIBaseScreen : MonoBehaviour
{
}
