/// <summary>
/// Props, one of the same name for each AttributeType.
/// </summary>
public enum PropType
{
    Speed,
    Power,
    Stamina
}
