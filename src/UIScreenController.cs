/// <summary>
/// Opens and closes the popup.
/// </summary>
public class UIScreenController
{
    private static readonly UIScreenController _instance = new UIScreenController();

    public static UIScreenController Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Only one popup is remembered: ShowPopup replaces it without hiding the earlier one, and
    /// ClosePopup hides only the last one shown.
    /// </summary>
    private UIBaseScreen popup;

    public void ShowPopup(UIBaseScreen screen)
    {
        popup = screen;
        popup.gameObject.SetActive(true);
    }

    public void ClosePopup()
    {
        if (popup != null)
        {
            popup.gameObject.SetActive(false);
            // Clearing it makes a second ClosePopup do nothing.
            popup = null;
        }
    }
}
