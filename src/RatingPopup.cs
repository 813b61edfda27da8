/*
 * Popup whose OK button closes it, opens SDK rating, and records it.
 */
using UnityEngine;

public class RatingPopup : UIBaseScreen
{  
    public void OkClicked()
    {
        UIScreenController.Instance.ClosePopup();
        RiseSdk.Instance.Rate();
        GameDataInfo.Instance.hasRated = true;
    }
}
