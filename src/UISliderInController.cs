/*
 * Instance is set when Awake runs and is null before that; OnNetErrorPickedUp activates the notice
 * object assigned from outside.
 */
using UnityEngine;

/// <summary>
/// Shows the in-game notices.
/// </summary>
public class UISliderInController : MonoBehaviour
{
    public static UISliderInController Instance { get; private set; }

    public GameObject netErrorNotice;

    void Awake()
    {
        Instance = this;
    }

    public void OnNetErrorPickedUp()
    {
        netErrorNotice.SetActive(true);
    }
}
