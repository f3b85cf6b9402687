/*
 * Tracks the levels of the forge, mine and shop buildings and turns each level into a multiplier.
 * Other code applies these to weapon upgrade costs, mining gold and sale prices. Building upgrades
 * are paid through ResourceManager, at a cost that grows with the square of the next level.
 */
using UnityEngine;

public enum BuildingType
{
    Forge,
    Mine,
    Shop
}

public class BuildingManager : MonoBehaviour
{
    [SerializeField]
    private int maxLevel = 10;

    [SerializeField]
    private int baseUpgradeCost = 1000;

    [SerializeField]
    private float forgeDiscountPerLevel = 0.03f;

    [SerializeField]
    private float mineBonusPerLevel = 0.10f;

    [SerializeField]
    private float shopBonusPerLevel = 0.05f;

    public int ForgeLevel { get; private set; }

    public int MineLevel { get; private set; }

    public int ShopLevel { get; private set; }

    public int MaxLevel => maxLevel;

    /// <summary>
    /// Each forge level cuts the cost multiplier by forgeDiscountPerLevel, with a floor of 0.5.
    /// With defaults, level 10 gives 1 - 0.3 = 0.7, so the floor only takes effect if maxLevel is
    /// raised past 16.
    /// </summary>
    public float ForgeCostMultiplier => Mathf.Max(0.5f, 1f - ForgeLevel * forgeDiscountPerLevel);

    public float MineRewardMultiplier => 1f + MineLevel * mineBonusPerLevel;

    public float ShopSaleMultiplier => 1f + ShopLevel * shopBonusPerLevel;

    public int GetLevel(BuildingType type)
    {
        // Enum values not listed fall back to level 0.
        return type switch
        {
            BuildingType.Forge => ForgeLevel,
            BuildingType.Mine => MineLevel,
            BuildingType.Shop => ShopLevel,
            _ => 0
        };
    }

    public int GetUpgradeCost(BuildingType type)
    {
        // The next level is clamped into 1..maxLevel. With base 1000, a level-2 building costs
        // 1000 * 3 * 3 = 9000, and a maxed building quotes the cost of maxLevel rather than
        // maxLevel + 1.
        int nextLevel = Mathf.Clamp(GetLevel(type) + 1, 1, maxLevel);
        return baseUpgradeCost * nextLevel * nextLevel;
    }

    public bool IsMaxLevel(BuildingType type)
    {
        return GetLevel(type) >= maxLevel;
    }

    public bool TryUpgrade(BuildingType type, ResourceManager resourceManager)
    {
        // A missing resource manager or a maxed building is refused before any gold is touched.
        if (resourceManager == null || IsMaxLevel(type))
        {
            return false;
        }

        // Gold is spent before the level is raised, and a failed spend leaves both gold and level
        // unchanged.
        if (!resourceManager.TrySpendGold(GetUpgradeCost(type)))
        {
            return false;
        }

        switch (type)
        {
            case BuildingType.Forge:
                ForgeLevel++;
                break;
            case BuildingType.Mine:
                MineLevel++;
                break;
            case BuildingType.Shop:
                ShopLevel++;
                break;
        }

        return true;
    }
}
