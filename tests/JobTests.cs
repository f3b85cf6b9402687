/*
 * Drives a whole GameScene through its rendered text screen, checking every player action end to
 * end. Each test builds a fresh scene in the constructor, presses buttons by name through Play or
 * Click, advances simulated time with Run, then matches lines of the Render output and the
 * ResourceManager gold. Click returns false when a button is missing or switched off, so several
 * tests use it to prove that a button is disabled. Tests run one at a time because the Random seed
 * and the Console output they redirect are process-wide.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Uses the scene's starting gold of 10000 as the base for every gold sum below.
/// </summary>
public class JobTests
{
    private readonly GameScene scene;

    public JobTests()
    {
        // A fixed seed makes the random upgrade, jackpot and destruction rolls repeat from run to
        // run, so the loops below finish the same way each time.
        UnityEngine.Random.InitState(7);
        scene = new GameScene();
        // Advances one second so that startup runs and the first screen is drawn before any test
        // reads it.
        scene.Run(1f);
    }

    private string Screen => scene.Render();

    /// <summary>
    /// Fails with the current screen attached if the button is absent or disabled, then lets a full
    /// second pass so any timed feedback has finished before the next check.
    /// </summary>
    private void Play(string command)
    {
        Assert.True(scene.Click(command), command + " did not reach its button:\n" + Screen);
        scene.Run(1f);
    }

    [Fact]
    public void StartAddsTheMissingManagersAndShowsGoldAndHints()
    {
        Assert.NotNull(scene.GameManager.GetComponent<BuildingManager>());
        Assert.NotNull(scene.GameManager.QuestManager);
        Assert.StartsWith("==== Panel_Upgrade ====\nGold: 10000\n", Screen);
        Assert.Contains("무기를 구매해서 강화를 시작하세요.", Screen);
        Assert.Contains("[Button_Quest] Quest: on", Screen);

        Play("Button_Mining");

        Assert.Contains("SPACE를 눌러 광산에서 광맥을 캐 골드를 모으세요.", Screen);
    }

    [Fact]
    public void BuyingPaysThePriceOrSaysTheGoldIsShort()
    {
        Play("Button_Buy");

        Assert.Contains("Gold: 9500\nWeapon: +0 녹슨 검\nInventory: 1/1", Screen);
        Assert.Contains("+0 녹슨 검 구매 완료.", Screen);
        Assert.EndsWith("Weapon visual: shown", Screen);

        // Buying leaves 9500, and spending 9100 drops the gold to 400, which is below the 500
        // price, so the buy is rejected and the button turns off.
        scene.Resources.TrySpendGold(9100);
        scene.GameManager.BuyWeapon();

        Assert.Contains("골드가 부족합니다.", Screen);
        Assert.Contains("[Button_Buy] Buy: off", Screen);
        Assert.False(scene.Click("Button_Buy"));
        Assert.Contains("Gold: 400\nWeapon: +0 녹슨 검\nInventory: 1/1", Screen);
    }

    [Fact]
    public void EnhancingPaysThenSucceedsFailsOrDestroys()
    {
        // Sound clips are checked through what the scene writes to the console, so stdout is
        // captured before any action.
        StringWriter speaker = new StringWriter();
        Console.SetOut(speaker);
        // Extra gold keeps the loop from stopping on a cost shortage before a destruction happens.
        scene.Resources.AddGold(100000);
        Play("Button_Buy");
        bool hasSucceeded = false;
        bool hasFailed = false;
        int bestLevel = 0;

        while (!Screen.Contains("파괴."))
        {
            Weapon weapon = scene.GameManager.CurrentWeapon;
            int level = weapon.Level;
            int gold = scene.Resources.Gold;
            int cost = scene.GameManager.GetUpgradeCost(level);
            Assert.True(scene.Click("Button_Enhance"), Screen);
            // At 0.3 seconds the enhancement is still in progress: the result is not shown yet,
            // the button is locked, and the cost has already been taken.
            scene.Run(0.3f);

            Assert.Contains("강화중...", Screen);
            Assert.Contains("[Button_Enhance] Enhance: off", Screen);
            Assert.Equal(gold - cost, scene.Resources.Gold);

            // Another 0.45 seconds brings the result, while the weapon visual is still scaled for
            // the success or failure feedback.
            scene.Run(0.45f);
            Vector3 feedbackScale = scene.WeaponVisual.transform.localScale;
            if (Screen.Contains("성공."))
            {
                Assert.Equal(level + 1, weapon.Level);
                bestLevel = Math.Max(bestLevel, weapon.Level);
                hasSucceeded = true;
                Assert.NotEqual(Vector3.one, feedbackScale);
            }
            else if (Screen.Contains("실패."))
            {
                Assert.Equal(level, weapon.Level);
                hasFailed = true;
                Assert.NotEqual(Vector3.one, feedbackScale);
            }

            // Half a second more lets the feedback finish, so the scale must be back to one before
            // the next attempt.
            scene.Run(0.5f);
            Assert.Equal(Vector3.one, scene.WeaponVisual.transform.localScale);
        }

        Assert.True(hasSucceeded && hasFailed);
        // After destruction the inventory is empty, and the stats line keeps the best level
        // reached, no sale, and one destruction.
        Assert.Contains($"Weapon: 없음\nInventory: 0\nBuy: 500G\nRate: -\nBest +{bestLevel} / Best Sale 0G / Destroyed 1", Screen);
        Assert.EndsWith("Weapon visual: hidden", Screen);
        Assert.Contains("♪ upgradeStartClip", speaker.ToString());
        Assert.Contains("♪ upgradeSuccessClip", speaker.ToString());
        Assert.Contains("♪ upgradeFailClip", speaker.ToString());
        Assert.Contains("♪ upgradeDestroyedClip", speaker.ToString());
    }

    [Fact]
    public void EnhancingWithoutAWeaponOrEnoughGoldSaysSo()
    {
        Assert.False(scene.Click("Button_Enhance"));
        scene.GameManager.UpgradeWeapon();
        Assert.Contains("강화할 무기가 없습니다.", Screen);

        Play("Button_Buy");
        // Spending all but 50 leaves less than the 100 needed to enhance a +0 weapon.
        scene.Resources.TrySpendGold(scene.Resources.Gold - 50);
        scene.GameManager.UpgradeWeapon();

        Assert.Contains("강화 비용이 부족합니다.", Screen);
        Assert.Contains("Gold: 50\nWeapon: +0 녹슨 검", Screen);
        Assert.Contains("[Button_Enhance] Enhance: off", Screen);
    }

    [Fact]
    public void ProtectionCostsFiveTimesAndKeepsTheWeaponUpToMaxLevel()
    {
        // 1000000 + 10000 − 500 for the weapon = 1009500; the protected enhancement at +0 costs
        // 100 × 5 = 500, which leaves 1009000.
        scene.Resources.AddGold(1000000);
        Play("Button_Buy");
        Play("Button_Protect");

        Assert.Contains("파괴 방지 켜짐.", Screen);
        Assert.Contains("Protected Upgrade: 500G / Sell: 250G", Screen);
        Assert.Contains("[Button_Protect] Protect: on, pressed", Screen);

        Play("Button_Enhance");
        Assert.Equal(1009000, scene.Resources.Gold);
        bool wasProtected = false;
        // Keeps enhancing until the button turns off, which the assertions below expect at +10,
        // the maximum. Protection means no attempt destroys the weapon on the way.
        while (scene.Click("Button_Enhance"))
        {
            scene.Run(1f);
            wasProtected |= Screen.Contains("파괴 방지! ");
        }

        Assert.True(wasProtected);
        Assert.Contains("Weapon: +10 녹슨 검", Screen);
        Assert.Contains("Max Level\nBest +10 / Best Sale 0G / Destroyed 0", Screen);
        scene.GameManager.UpgradeWeapon();
        Assert.Contains("이미 최대 강화입니다.", Screen);

        Play("Button_Protect");
        Assert.Contains("파괴 방지 꺼짐.", Screen);
        Assert.DoesNotContain("pressed", Screen);
    }

    [Fact]
    public void SellingPaysTheSalePriceWithTheShopBonus()
    {
        Play("Button_Buy");
        // A +0 weapon bought for 500 sells for half of that: 250.
        Play("Button_Sell");

        Assert.Contains("Gold: 9750\nWeapon: 없음", Screen);
        Assert.Contains("Best Sale 250G", Screen);
        Assert.Contains("+0 녹슨 검 판매. +250G", Screen);

        // Shop Lv.1 costs 1000 and adds 5% to sales: 250 × 1.05 = 262.5, shown as 262. The gold
        // goes 9750 − 1000 − 500 + 262 = 8512.
        Play("Button_Building");
        Play("Button_Shop");
        Play("Button_Upgrade");
        Play("Button_Buy");
        Play("Button_Sell");

        Assert.Contains("Gold: 8512", Screen);
        Assert.Contains("Best Sale 262G", Screen);
        Assert.False(scene.Click("Button_Sell"));
        scene.GameManager.SellWeapon();
        Assert.Contains("판매할 무기가 없습니다.", Screen);
    }

    [Fact]
    public void BrowsingWrapsRoundFromTwoWeapons()
    {
        Play("Button_Buy");
        // With a single weapon there is nothing to move to, so both arrows are off.
        Assert.Contains("[Button_Previous] <: off\n[Button_Next] >: off", Screen);

        Play("Button_Buy");
        Assert.Contains("Inventory: 2/2", Screen);
        Assert.Contains("[Button_Previous] <: on\n[Button_Next] >: on", Screen);

        // Two weapons are held and the newest is selected, so Next wraps to the first, and
        // Previous wraps back to the second.
        Play("Button_Next");
        Assert.Contains("Inventory: 1/2", Screen);
        Assert.Contains("다음 무기를 선택했습니다.", Screen);
        Play("Button_Previous");
        Assert.Contains("Inventory: 2/2", Screen);
        Assert.Contains("이전 무기를 선택했습니다.", Screen);
    }

    [Fact]
    public void MiningPaysByButtonAndBySpaceOnlyOnTheMiningPanel()
    {
        // Space pressed while the upgrade panel is open must not pay anything.
        scene.PressSpace();
        scene.Run(1f);
        Assert.Contains("Gold: 10000", Screen);

        Play("Button_Mining");
        bool hasJackpot = false;
        // Runs at least ten rounds so that the tenth-round bonus is seen, and then keeps going, up
        // to round 300, until a jackpot has turned up.
        for (int count = 1; count <= 10 || (!hasJackpot && count <= 300); count++)
        {
            int gold = scene.Resources.Gold;
            // Even rounds mine with the Space key and odd rounds with the button, so both inputs
            // add to the same mining count.
            if (count % 2 == 0)
            {
                scene.PressSpace();
                scene.Run(1f);
            }
            else
            {
                Play("Button_Mine");
            }

            bool isJackpot = Screen.Contains("대박 광맥 발견!");
            hasJackpot |= isJackpot;
            // The base gain is 10, the tenth round adds 100, and a jackpot adds 500. For example,
            // round 10 with a jackpot gains 610.
            Assert.Equal(10 + (count % 10 == 0 ? 100 : 0) + (isJackpot ? 500 : 0), scene.Resources.Gold - gold);
            Assert.Contains($"Mining: {count}\n", Screen);
            Assert.Contains($"+{scene.Resources.Gold - gold}G", Screen);
        }

        Assert.True(hasJackpot);
    }

    [Fact]
    public void BuildingsCostGoldRaiseTheirEffectsAndStopAtMaxLevel()
    {
        Play("Button_Building");
        Play("Button_Forge");
        Play("Button_Mine_Upgrade");
        Play("Button_Shop");

        // Each first-level building costs 1000, so three of them leave 10000 − 3000 = 7000, and
        // the next level of each costs 4000.
        Assert.Contains("Gold: 7000\nForge Lv.1 / Cost -3% / Next 4000G\nMine Lv.1 / Reward +10% / Next 4000G\nShop Lv.1 / Sale +5% / Next 4000G\n상점 Lv.1 업그레이드 완료.", Screen);
        Play("Button_Mining");
        // Mine Lv.1 adds 10% to every reward: 10 → 11, 100 → 110, 500 → 550.
        Assert.Contains("+11G / 10회마다 +110G\nJackpot 3%: +550G", Screen);
        Play("Button_Upgrade");
        Play("Button_Buy");
        // Forge Lv.1 takes 3% off: 100 × 0.97 = 97.
        Assert.Contains("Upgrade: 97G / Sell: 262G", Screen);

        // With 100 gold left, the 4000 forge upgrade fails and the forge button turns off.
        scene.Resources.TrySpendGold(scene.Resources.Gold - 100);
        scene.GameManager.UpgradeForgeBuilding();
        Play("Button_Building");
        Assert.Contains("대장간 업그레이드 비용이 부족합니다. (4000G)", Screen);
        Assert.Contains("[Button_Forge] Forge: off", Screen);

        scene.Resources.AddGold(1000000);
        scene.GameManager.UpgradeForgeBuilding();
        // After the upgrade above brings the forge to Lv.2, eight clicks take it from 3 up to 10,
        // which gives 10 × 3% = 30%.
        for (int level = 3; level <= 10; level++)
        {
            Play("Button_Forge");
        }

        Assert.Contains("Forge Lv.10 / Cost -30% / Next Max", Screen);
        Assert.Contains("[Button_Forge] Forge: off", Screen);
        scene.GameManager.UpgradeForgeBuilding();
        Assert.Contains("대장간은 이미 최대 레벨입니다.", Screen);
    }

    [Fact]
    public void QuestsTakeTheWeaponWhenItsLevelIsHighEnough()
    {
        Play("Button_Buy");
        Play("Button_Quest");

        // Only the first quest accepts a +0 weapon.
        Assert.Contains("[Button_Quest_0] Quest 1: on\n[Button_Quest_1] Quest 2: off\n[Button_Quest_2] Quest 3: off", Screen);
        scene.GameManager.SubmitQuest(1);
        Assert.Contains("+5 이상 무기가 필요합니다.", Screen);

        Play("Button_Quest_0");
        // 10000 − 500 for the weapon + 600 from the quest = 10100.
        Assert.Contains("Gold: 10100\n명성: 1", Screen);
        Assert.Contains("초보 모험가 납품 완료. +0 녹슨 검 납품 +600G / 명성 +1", Screen);
        Assert.EndsWith("Weapon visual: hidden", Screen);
        scene.GameManager.SubmitQuest(0);
        Assert.Contains("납품할 무기가 없습니다.", Screen);

        // The new weapon costs 500 and leaves 9600. Ten level increases make it +10 for the third
        // quest, and its 9000 reward gives 18600, with fame at 1 + 3 = 4.
        scene.GameManager.BuyWeapon();
        for (int level = 0; level < 10; level++)
        {
            scene.GameManager.CurrentWeapon.IncreaseLevel();
        }

        // Only one weapon is held, so selecting the next one wraps back to it.
        scene.GameManager.SelectNextWeapon();
        Play("Button_Quest_2");
        Assert.Contains("Gold: 18600\n명성: 4", Screen);
        Assert.Contains("기사단 정식 의뢰 완료. +10 녹슨 검 납품 +9000G / 명성 +3", Screen);
    }

    [Fact]
    public void PanelButtonsSlideTheChosenPanelIntoView()
    {
        (string Button, string Label, string Panel)[] steps =
        {
            ("Button_Mining", "Mining", "Panel_Mining"),
            ("Button_Quest", "Quest", "Quest"),
            ("Button_Building", "Building", "Panel_Building"),
            ("Button_Upgrade", "Upgrade", "Panel_Upgrade")
        };

        // Each panel's own button turns off while that panel is shown, so clicking it again must
        // fail.
        foreach ((string button, string label, string panel) in steps)
        {
            Play(button);
            Assert.StartsWith($"==== {panel} ====\n", Screen);
            Assert.Contains($"[{button}] {label}: off", Screen);
            Assert.False(scene.Click(button));
        }
    }

    [Fact]
    public void TheScreenKeepsPricesAndButtonsCurrent()
    {
        Assert.Contains("Buy: 500G\nRate: -", Screen);
        Play("Button_Buy");
        Assert.Contains("Upgrade: 100G / Sell: 250G\nSuccess 95% / Fail 5% / Destroy 0%", Screen);

        // With 120 gold, a protected enhancement costs 500, which turns Enhance off. Without
        // protection it costs 100, which turns it back on.
        scene.Resources.TrySpendGold(scene.Resources.Gold - 120);
        Play("Button_Protect");
        Assert.Contains("[Button_Buy] Buy: off\n[Button_Enhance] Enhance: off\n[Button_Sell] Sell: on", Screen);
        Play("Button_Protect");
        Assert.Contains("[Button_Buy] Buy: off\n[Button_Enhance] Enhance: on", Screen);

        // While the enhancement is running, Sell and Protect are locked too. After it ends, 120 −
        // 100 = 20 remains and Protect is available again.
        Assert.True(scene.Click("Button_Enhance"));
        scene.Run(0.3f);
        Assert.Contains("[Button_Sell] Sell: off", Screen);
        Assert.Contains("[Button_Protect] Protect: off", Screen);
        scene.Run(1f);
        Assert.Contains("Gold: 20", Screen);
        Assert.Contains("[Button_Protect] Protect: on", Screen);
    }
}
