/// <summary>
/// Holds a name, a price and a level that only rises. DisplayName reads "+N name", and the weapon
/// sells for price × (level + 1) / 2, so price 150 at +2 sells for 225.
/// </summary>
public class Weapon
{
    private readonly string weaponName;
    private readonly int purchasePrice;

    public Weapon(string weaponName, int purchasePrice)
    {
        this.weaponName = weaponName;
        this.purchasePrice = purchasePrice;
    }

    public int Level { get; private set; }

    public string DisplayName => $"+{Level} {weaponName}";

    public void IncreaseLevel()
    {
        Level++;
    }

    public int GetSalePrice()
    {
        return purchasePrice * (Level + 1) / 2;
    }
}
