/*
 * Turns a weapon level into an upgrade cost and a success/fail/destroy split in whole percent,
 * then rolls one result against that split.
 */
using UnityEngine;

public enum UpgradeResult
{
    Success,
    Fail,
    Destroyed
}

public readonly struct UpgradeRate
{
    public UpgradeRate(int success, int fail, int destroyed)
    {
        Success = success;
        Fail = fail;
        Destroyed = destroyed;
    }

    public int Success { get; }

    public int Fail { get; }

    public int Destroyed { get; }
}

public class UpgradeManager : MonoBehaviour
{
    [SerializeField]
    private int maxLevel = 10;

    [SerializeField]
    private int baseUpgradeCost = 100;

    [SerializeField]
    private int upgradeCostPerLevel = 100;

    [SerializeField]
    [Range(0, 100)]
    private int baseSuccessRate = 95;

    [SerializeField]
    private int successDropPerLevel = 8;

    [SerializeField]
    private int destroyStartLevel = 3;

    [SerializeField]
    private int destroyRatePerLevel = 3;

    public int MaxLevel => maxLevel;

    public int GetUpgradeCost(int level)
    {
        return baseUpgradeCost + level * upgradeCostPerLevel;
    }

    public UpgradeRate GetRate(int level)
    {
        // With the default values, success falls by 8 per level, and destroy risk starts at level
        // 3 and only takes what success leaves, so the three shares always sum to 100. For
        // example, level 5 gives 55 success, (5 - 3 + 1) × 3 = 9 destroyed and 36 fail.
        int success = Mathf.Clamp(baseSuccessRate - level * successDropPerLevel, 0, 100);
        int destroyed = level < destroyStartLevel
            ? 0
            : Mathf.Clamp((level - destroyStartLevel + 1) * destroyRatePerLevel, 0, 100 - success);

        return new UpgradeRate(success, 100 - success - destroyed, destroyed);
    }

    public UpgradeResult TryUpgrade(int level)
    {
        UpgradeRate rate = GetRate(level);
        // The roll is 1 to 100 inclusive, since the upper bound is exclusive. The lowest Success
        // values succeed, the top Destroyed values destroy and the middle fails, so at level 5
        // rolls 92 to 100 destroy.
        int roll = Random.Range(1, 101);

        if (roll <= rate.Success)
        {
            return UpgradeResult.Success;
        }

        if (roll > 100 - rate.Destroyed)
        {
            return UpgradeResult.Destroyed;
        }

        return UpgradeResult.Fail;
    }
}
