/*
 * Checks the rules of single managers and the weapon, away from the full scene. Most tests build
 * components alone on new GameObjects, adjust private tuning fields by name through GameScene.Set,
 * and check return values and properties rather than screen text. The cost test is the exception:
 * it builds a GameScene so that the GameManager combines the forge discount with protection.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RuleTests
{
    /// <summary>
    /// Puts the component on a new GameObject named after its type, so each manager is created
    /// without the rest of the scene.
    /// </summary>
    private static T Add<T>() where T : Component
    {
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }

    [Fact]
    public void BuildingUpgradesNeedGoldAndTheForgeDiscountStopsAtHalf()
    {
        BuildingManager buildings = Add<BuildingManager>();
        ResourceManager resources = Add<ResourceManager>();
        // A 20% discount per level lets the cap be reached after three forge levels.
        GameScene.Set(buildings, "forgeDiscountPerLevel", 0.2f);

        // Without a ResourceManager nothing can be paid, so the upgrade is refused.
        Assert.False(buildings.TryUpgrade(BuildingType.Forge, null));
        Assert.True(buildings.TryUpgrade(BuildingType.Forge, resources));
        Assert.True(buildings.TryUpgrade(BuildingType.Forge, resources));
        // 10000 − 1000 − 4000 leaves 5000, which is not enough for the third level, and that
        // failure changes nothing.
        Assert.False(buildings.TryUpgrade(BuildingType.Forge, resources));
        Assert.Equal(5000, resources.Gold);
        Assert.Equal(2, buildings.ForgeLevel);
        // Two levels at 20% each: 1 − 0.4 = 0.6.
        Assert.Equal(0.6f, buildings.ForgeCostMultiplier, 3);

        resources.AddGold(9000);
        Assert.True(buildings.TryUpgrade(BuildingType.Forge, resources));
        // Three levels would give 1 − 0.6 = 0.4, but the multiplier stops at 0.5.
        Assert.Equal(0.5f, buildings.ForgeCostMultiplier);
        Assert.Equal(0, buildings.MineLevel);
    }

    [Fact]
    public void QuestsCheckTheLevelAndTheIndex()
    {
        QuestManager quests = Add<QuestManager>();
        Weapon weapon = new Weapon("검", 500);
        for (int level = 0; level < 5; level++)
        {
            weapon.IncreaseLevel();
        }

        // A +5 weapon meets the second quest but not the third.
        Assert.True(quests.CanSubmit(1, weapon));
        Assert.False(quests.CanSubmit(2, weapon));
        // Negative and past-the-end indexes are refused, and so is a missing weapon.
        Assert.False(quests.CanSubmit(-1, weapon));
        Assert.False(quests.CanSubmit(quests.QuestCount, weapon));
        Assert.False(quests.CanSubmit(0, null));
        // GetQuest clamps the index, so −1 returns the first quest and 9 returns the last.
        Assert.Equal("초보 모험가 납품", quests.GetQuest(-1).Title);
        Assert.Equal("기사단 정식 의뢰", quests.GetQuest(9).Title);

        // Reputation does not go below zero.
        quests.AddReputation(-3);
        Assert.Equal(0, quests.Reputation);
    }

    [Fact]
    public void GoldCannotBeOverspentOrAddedNegative()
    {
        ResourceManager resources = Add<ResourceManager>();

        Assert.False(resources.TrySpendGold(10001));
        resources.AddGold(-500);
        Assert.Equal(10000, resources.Gold);
        Assert.True(resources.TrySpendGold(10000));
        Assert.Equal(0, resources.Gold);
    }

    [Fact]
    public void EnhanceCostTakesTheForgeDiscountAndProtectionButNeverFallsBelowOne()
    {
        GameScene scene = new GameScene();
        UpgradeManager upgrades = scene.GameManager.GetComponent<UpgradeManager>();
        BuildingManager buildings = scene.GameManager.GetComponent<BuildingManager>();
        // A 50% discount per level, with one forge level bought from the scene's gold, halves the
        // enhancement cost.
        GameScene.Set(buildings, "forgeDiscountPerLevel", 0.5f);
        buildings.TryUpgrade(BuildingType.Forge, scene.Resources);

        // The level-1 cost comes out at 100 after the halving.
        Assert.Equal(100, scene.GameManager.GetUpgradeCost(1));
        scene.GameManager.ToggleDestroyProtection();
        // Protection multiplies the discounted cost by five: 100 × 5 = 500.
        Assert.Equal(500, scene.GameManager.GetUpgradeCost(1));
        GameScene.Set(upgrades, "baseUpgradeCost", 1);
        // A base cost of 1 halved to 0.5 would fall below one gold, so the cost stays at 1.
        Assert.Equal(1, scene.GameManager.GetUpgradeCost(0));
    }

    [Fact]
    public void RatesAddUpSuccessFallsAndLowLevelsAreNeverDestroyed()
    {
        UpgradeManager upgrades = Add<UpgradeManager>();
        Assert.True(upgrades.MaxLevel >= 10);

        for (int level = 0; level < upgrades.MaxLevel; level++)
        {
            UpgradeRate rate = upgrades.GetRate(level);
            // Success, fail and destroyed are whole percentages that together make 100.
            Assert.Equal(100, rate.Success + rate.Fail + rate.Destroyed);
            // Levels 0 to 2 have no chance of destruction, and every higher level below the
            // maximum has some.
            Assert.Equal(level < 3, rate.Destroyed == 0);
            if (level > 0)
            {
                Assert.True(rate.Success < upgrades.GetRate(level - 1).Success);
                Assert.True(upgrades.GetUpgradeCost(level) > upgrades.GetUpgradeCost(level - 1));
            }
        }
    }

    [Fact]
    public void TryUpgradeRollsEachResultAtItsRate()
    {
        UpgradeManager upgrades = Add<UpgradeManager>();
        UnityEngine.Random.InitState(3);
        // 10000 rolls at level 9 should give about rate × 100 of each result. The ±300 window
        // allows three percentage points of drift.
        UpgradeResult[] results = Enumerable.Range(0, 10000).Select(_ => upgrades.TryUpgrade(9)).ToArray();
        UpgradeRate rate = upgrades.GetRate(9);

        Assert.InRange(results.Count(result => result == UpgradeResult.Success), rate.Success * 100 - 300, rate.Success * 100 + 300);
        Assert.InRange(results.Count(result => result == UpgradeResult.Destroyed), rate.Destroyed * 100 - 300, rate.Destroyed * 100 + 300);
        // Level 0 has a 0% chance of destruction, so none of 1000 rolls may destroy.
        Assert.DoesNotContain(UpgradeResult.Destroyed, Enumerable.Range(0, 1000).Select(_ => upgrades.TryUpgrade(0)));
    }

    [Fact]
    public void InventoryWrapsAndKeepsTheSelectionOnAWeaponThatExists()
    {
        WeaponInventory inventory = Add<WeaponInventory>();
        Weapon first = new Weapon("1", 500);
        Weapon second = new Weapon("2", 500);
        Weapon third = new Weapon("3", 500);
        Assert.Null(inventory.SelectedWeapon);

        inventory.AddWeapon(first);
        inventory.AddWeapon(second);
        inventory.AddWeapon(third);
        // Adding a weapon selects it, so the last one added is selected. Moving past either end
        // wraps around.
        Assert.Same(third, inventory.SelectedWeapon);
        inventory.SelectNext();
        Assert.Same(first, inventory.SelectedWeapon);
        inventory.SelectPrevious();
        Assert.Same(third, inventory.SelectedWeapon);

        // Removing the selected weapon at index 2 moves the selection to the weapon before it.
        inventory.RemoveWeapon(third);
        Assert.Same(second, inventory.SelectedWeapon);
        // Removing a weapon in front of the selection moves the index down so that it still points
        // at the same weapon, now at index 0.
        inventory.RemoveWeapon(first);
        Assert.Same(second, inventory.SelectedWeapon);
        Assert.Equal(0, inventory.SelectedIndex);
        inventory.RemoveWeapon(second);
        Assert.Null(inventory.SelectedWeapon);
        Assert.Equal(0, inventory.Count);
    }

    [Fact]
    public void SalePriceRisesWithTheLevel()
    {
        Weapon weapon = new Weapon("녹슨 검", 500);
        // A +0 weapon sells for half its price of 500, which is 250. Each level adds another 250,
        // so +2 sells for 750.
        Assert.Equal(250, weapon.GetSalePrice());

        weapon.IncreaseLevel();
        weapon.IncreaseLevel();

        Assert.Equal(750, weapon.GetSalePrice());
        Assert.Equal("+2 녹슨 검", weapon.DisplayName);
    }
}
