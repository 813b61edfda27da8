using System;
using System.Collections.Generic;

/// <summary>
/// The player's data, in memory. The arrays are indexed by AttributeType or PropType.
/// </summary>
public class GameDataInfo
{
    private static readonly GameDataInfo _instance = new GameDataInfo();

    public static GameDataInfo Instance
    {
        get { return _instance; }
    }

    public int[] attributeTokens = new int[3];
    public int currentShowCharacter;
    public Dictionary<int, int[]> characterAttributeTiers = new Dictionary<int, int[]>();
    public int coins;
    public int[] propLevels = new int[3];
    public int UpgradeCharacterAttributeCount;
    public bool hasRated;

    /// <summary>
    /// The shown character's attribute tiers; a character never upgraded is at tier 0.
    /// </summary>
    public int[] TiersOfCurrentShowCharacter
    {
        get
        {
            if (!characterAttributeTiers.ContainsKey(currentShowCharacter))
            {
                characterAttributeTiers[currentShowCharacter] = new int[3];
            }
            return characterAttributeTiers[currentShowCharacter];
        }
    }

    public int GetTiersOfCurrentShowCharacter(AttributeType type)
    {
        return TiersOfCurrentShowCharacter[(int)type];
    }

    public int GetAttributeTokenAmount(AttributeType type)
    {
        return attributeTokens[(int)type];
    }

    public PropType ConvertAttributeTypeToPropType(AttributeType type)
    {
        return (PropType)Enum.Parse(typeof(PropType), type.ToString());
    }
}
