// Stand-in for the NGUI widgets the game's scripts set: what a label and a sprite show.
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text;
}

public class UISprite : MonoBehaviour
{
    public string spriteName;
}
