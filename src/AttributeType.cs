/// <summary>
/// The three upgradable attributes of a character.
/// </summary>
public enum AttributeType
{
    Speed,
    Power,
    Stamina
}
