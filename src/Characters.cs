public class Characters
{
    /// <summary>
    /// One attribute of a character: its type, the highest tier and the icon its button shows.
    /// </summary>
    public class CharacterAttribute
    {
        public AttributeType type;
        public int max;
        public string iconInBtnIcon;
    }
}
