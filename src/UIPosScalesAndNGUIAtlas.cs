/// <summary>
/// Sprite names of the NGUI atlas.
/// </summary>
public class UIPosScalesAndNGUIAtlas
{
    /// <summary>
    /// There is one instance, made with the class and returned by every Instance call, so a change
    /// to its names is seen by all callers.
    /// </summary>
    private static readonly UIPosScalesAndNGUIAtlas _instance = new UIPosScalesAndNGUIAtlas();

    public static UIPosScalesAndNGUIAtlas Instance
    {
        get { return _instance; }
    }

    public string attributeUpgradeBuyBtnEnoughSpriteName = "btn_upgrade_enough";
    public string attributeUpgradeBuyBtnNormalSpriteName = "btn_upgrade_normal";
}
