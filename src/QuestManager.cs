/*
 * Holds a fixed table of three delivery quests, each with a minimum weapon level, a gold reward
 * and a reputation reward. It checks whether a weapon qualifies for a quest and accumulates
 * reputation.
 */
using UnityEngine;

public readonly struct QuestData
{
    public QuestData(string title, int requiredLevel, int goldReward, int reputationReward)
    {
        Title = title;
        RequiredLevel = requiredLevel;
        GoldReward = goldReward;
        ReputationReward = reputationReward;
    }

    public string Title { get; }

    public int RequiredLevel { get; }

    public int GoldReward { get; }

    public int ReputationReward { get; }
}

public class QuestManager : MonoBehaviour
{
    /// <summary>
    /// The table is static, so every QuestManager shares it.
    /// </summary>
    private static readonly QuestData[] Quests =
    {
        new QuestData("초보 모험가 납품", 0, 600, 1),
        new QuestData("마을 경비대 납품", 5, 2500, 2),
        new QuestData("기사단 정식 의뢰", 10, 9000, 3)
    };

    public int Reputation { get; private set; }

    public int QuestCount => Quests.Length;

    public QuestData GetQuest(int index)
    {
        // Indices out of range are clamped rather than rejected: -1 reads quest 0 and 5 reads
        // quest 2.
        int safeIndex = Mathf.Clamp(index, 0, Quests.Length - 1);
        return Quests[safeIndex];
    }

    public bool CanSubmit(int index, Weapon weapon)
    {
        // Unlike GetQuest, this check refuses an invalid index and a null weapon.
        if (weapon == null || index < 0 || index >= Quests.Length)
        {
            return false;
        }

        return weapon.Level >= Quests[index].RequiredLevel;
    }

    public void AddReputation(int amount)
    {
        // Negative amounts add nothing.
        Reputation += Mathf.Max(0, amount);
    }
}
