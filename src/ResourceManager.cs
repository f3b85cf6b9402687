/*
 * Holds the player's gold, starting from startGold in Awake, and lets a spend through only when
 * the balance covers it.
 */
using UnityEngine;

public class ResourceManager : MonoBehaviour
{
    [SerializeField]
    private int startGold = 10000;

    public int Gold { get; private set; }

    private void Awake()
    {
        Gold = startGold;
    }

    public void AddGold(int amount)
    {
        // Negative amounts are ignored.
        Gold += Mathf.Max(0, amount);
    }

    public bool CanSpendGold(int amount)
    {
        // Equality passes, so the whole balance can be spent down to 0.
        return Gold >= amount;
    }

    public bool TrySpendGold(int amount)
    {
        if (!CanSpendGold(amount))
        {
            return false;
        }

        Gold -= amount;
        return true;
    }
}
