/*
 * Produces gold for each mining action: a fixed base, a bonus on every bonusInterval-th call and a
 * random jackpot. The amount is returned together with which extras applied, in an immutable
 * MiningResult.
 */
using UnityEngine;

public readonly struct MiningResult
{
    public MiningResult(int gold, bool isBonus, bool isJackpot)
    {
        Gold = gold;
        IsBonus = isBonus;
        IsJackpot = isJackpot;
    }

    public int Gold { get; }

    public bool IsBonus { get; }

    public bool IsJackpot { get; }
}

public class MiningManager : MonoBehaviour
{
    [SerializeField]
    private int baseGold = 10;

    [SerializeField]
    private int bonusInterval = 10;

    [SerializeField]
    private int bonusGold = 100;

    [SerializeField]
    [Range(0, 100)]
    private int jackpotChance = 3;

    [SerializeField]
    private int jackpotGold = 500;

    public int MiningCount { get; private set; }

    public int BaseGold => baseGold;

    public int BonusInterval => bonusInterval;

    public int BonusGold => bonusGold;

    public int JackpotChance => jackpotChance;

    public int JackpotGold => jackpotGold;

    public MiningResult Mine()
    {
        // The count rises first, so with interval 10 the 10th, 20th and later calls are bonuses.
        // An interval of 0 or less disables bonuses.
        MiningCount++;

        int earnedGold = baseGold;
        bool isBonus = bonusInterval > 0 && MiningCount % bonusInterval == 0;
        // The integer form of Random.Range excludes the upper bound and draws 1..100, so
        // jackpotChance works as a percentage: 3 means 3 in 100, 0 never and 100 always.
        bool isJackpot = Random.Range(1, 101) <= jackpotChance;

        if (isBonus)
        {
            earnedGold += bonusGold;
        }

        // Both extras can stack: with defaults a call can yield 10 + 100 + 500 = 610.
        if (isJackpot)
        {
            earnedGold += jackpotGold;
        }

        return new MiningResult(earnedGold, isBonus, isJackpot);
    }
}
