/*
 * Runs the weapon forging loop: buying, upgrading, selling and selecting weapons, mining gold,
 * upgrading buildings and delivering weapons to quests. Each action goes through the matching
 * manager and ends in a UI refresh with a log message. Gold moves through ResourceManager, and
 * building multipliers adjust upgrade costs, sale prices and mining income. A weapon upgrade is
 * paid up front and resolved by a coroutine after a delay. While it runs, IsUpgrading blocks the
 * weapon, mining and quest actions.
 */
using System.Collections;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    [SerializeField]
    private ResourceManager resourceManager;

    [SerializeField]
    private UpgradeManager upgradeManager;

    [SerializeField]
    private MiningManager miningManager;

    [SerializeField]
    private BuildingManager buildingManager;

    [SerializeField]
    private QuestManager questManager;

    [SerializeField]
    private WeaponInventory weaponInventory;

    [SerializeField]
    private UIManager uiManager;

    [Header("Weapon Visual")]
    [SerializeField]
    private WeaponVisualController weaponVisualController;

    [SerializeField]
    private string weaponName = "녹슨 검";

    [SerializeField]
    private int weaponPrice = 500;

    [SerializeField]
    private float upgradeDelay = 0.7f;

    [Header("Upgrade Sounds")]
    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private AudioClip upgradeStartClip;

    [SerializeField]
    private AudioClip upgradeSuccessClip;

    [SerializeField]
    private AudioClip upgradeFailClip;

    [SerializeField]
    private AudioClip upgradeDestroyedClip;

    [SerializeField]
    private AudioClip destroyProtectedClip;

    [SerializeField]
    private int destroyProtectionCostMultiplier = 5;

    /// <summary>
    /// Null when no inventory is assigned; otherwise the inventory's selected weapon, which every
    /// weapon action works on.
    /// </summary>
    public Weapon CurrentWeapon => weaponInventory == null
        ? null
        : weaponInventory.SelectedWeapon;

    public WeaponInventory WeaponInventory => weaponInventory;

    public int BestEnhanceLevel { get; private set; }

    public int BestSalePrice { get; private set; }

    public int DestroyedCount { get; private set; }

    public int BoughtCount { get; private set; }

    public int WeaponPrice => weaponPrice;

    public QuestManager QuestManager => questManager;

    public bool IsDestroyProtectionEnabled { get; private set; }

    public bool IsUpgrading { get; private set; }

    public enum LogType
    {
        Upgrade,
        Mine,
        Building,
        Quest
    }

    /// <summary>
    /// Missing references are looked up on this same GameObject. Only BuildingManager and
    /// QuestManager are created when absent, so the other references may stay null.
    /// </summary>
    private void Awake()
    {
        if (resourceManager == null)
        {
            resourceManager = GetComponent<ResourceManager>();
        }

        if (upgradeManager == null)
        {
            upgradeManager = GetComponent<UpgradeManager>();
        }

        if (miningManager == null)
        {
            miningManager = GetComponent<MiningManager>();
        }

        if (buildingManager == null)
        {
            buildingManager = GetComponent<BuildingManager>();
        }

        if (buildingManager == null)
        {
            buildingManager = gameObject.AddComponent<BuildingManager>();
        }

        if (questManager == null)
        {
            questManager = GetComponent<QuestManager>();
        }

        if (questManager == null)
        {
            questManager = gameObject.AddComponent<QuestManager>();
        }

        if (weaponInventory == null)
        {
            weaponInventory = GetComponent<WeaponInventory>();
        }

        if (uiManager == null)
        {
            uiManager = GetComponent<UIManager>();
        }

        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        if (weaponVisualController == null)
        {
            // The search includes inactive children, so a disabled visual object is still found.
            weaponVisualController = GetComponentInChildren<WeaponVisualController>(true);
        }
    }

    private void Start()
    {
        // Runs after Awake has filled in the references. The two calls seed the upgrade log and
        // the mine log separately.
        RefreshWeaponVisual();
        RefreshUI("무기를 구매해서 강화를 시작하세요.", LogType.Upgrade);
        RefreshUI("SPACE를 눌러 광산에서 광맥을 캐 골드를 모으세요.", LogType.Mine);
    }

    public void BuyWeapon()
    {
        if (IsUpgrading)
        {
            return;
        }

        // Gold is checked and spent before the weapon is created, so a shortfall changes nothing
        // but the log.
        if (!resourceManager.TrySpendGold(weaponPrice))
        {
            RefreshUI("골드가 부족합니다.", LogType.Upgrade);
            return;
        }

        Weapon boughtWeapon = new Weapon(weaponName, weaponPrice);

        weaponInventory.AddWeapon(boughtWeapon);
        BoughtCount++;
        RefreshWeaponVisual();
        RefreshUI(boughtWeapon.DisplayName + " 구매 완료.", LogType.Upgrade);
    }

    public void UpgradeWeapon()
    {
        if (IsUpgrading)
        {
            return;
        }

        if (CurrentWeapon == null)
        {
            RefreshUI("강화할 무기가 없습니다.", LogType.Upgrade);
            return;
        }

        if (CurrentWeapon.Level >= upgradeManager.MaxLevel)
        {
            RefreshUI("이미 최대 강화입니다.", LogType.Upgrade);
            return;
        }

        // The cost for the current level is charged here, before the coroutine rolls the outcome,
        // so the gold is spent whatever the result.
        int upgradeCost = GetUpgradeCost(CurrentWeapon.Level);

        if (!resourceManager.TrySpendGold(upgradeCost))
        {
            RefreshUI("강화 비용이 부족합니다.", LogType.Upgrade);
            return;
        }

        // StartCoroutine runs UpgradeRoutine up to its first yield at once. IsUpgrading is
        // therefore already true when this returns, and a second press is ignored.
        StartCoroutine(UpgradeRoutine());
    }

    private IEnumerator UpgradeRoutine()
    {
        IsUpgrading = true;
        PlaySound(upgradeStartClip);
        RefreshUI("강화중...", LogType.Upgrade);

        yield return new WaitForSeconds(upgradeDelay);

        // The weapon is read again after the delay. The null case still clears IsUpgrading so the
        // other actions are not left blocked.
        Weapon targetWeapon = CurrentWeapon;

        if (targetWeapon == null)
        {
            IsUpgrading = false;
            RefreshUI("강화할 무기가 없습니다.", LogType.Upgrade);
            yield break;
        }

        // Each branch below clears IsUpgrading before its sound and message, so the UI refresh
        // already sees the upgrade as finished.
        UpgradeResult result = upgradeManager.TryUpgrade(targetWeapon.Level);

        if (result == UpgradeResult.Success)
        {
            targetWeapon.IncreaseLevel();
            // BestEnhanceLevel keeps the highest level any weapon has reached; it stays 7 if a
            // later weapon only reaches 5.
            BestEnhanceLevel = Mathf.Max(BestEnhanceLevel, targetWeapon.Level);
            IsUpgrading = false;
            PlaySound(upgradeSuccessClip);
            weaponVisualController?.PlaySuccess();
            RefreshUI("강화! " + targetWeapon.DisplayName + " 성공.", LogType.Upgrade);
        }
        else if (result == UpgradeResult.Destroyed)
        {
            // The flag is read after the delay, so toggling protection during the wait decides the
            // outcome. A protected weapon keeps its current level.
            if (IsDestroyProtectionEnabled)
            {
                IsUpgrading = false;
                PlaySound(destroyProtectedClip);
                weaponVisualController?.PlayProtected();
                RefreshUI("파괴 방지! " + targetWeapon.DisplayName + " 보호됨.", LogType.Upgrade);
                yield break;
            }

            // The name is taken before the weapon leaves the inventory. The visual is refreshed
            // afterward to show whatever weapon is then selected.
            string destroyedName = targetWeapon.DisplayName;
            weaponVisualController?.PlayDestroyed();

            weaponInventory.RemoveWeapon(targetWeapon);
            DestroyedCount++;
            IsUpgrading = false;
            RefreshWeaponVisual();
            PlaySound(upgradeDestroyedClip);
            RefreshUI("강화... " + destroyedName + " 파괴.", LogType.Upgrade);
        }
        else
        {
            IsUpgrading = false;
            PlaySound(upgradeFailClip);
            weaponVisualController?.PlayFail();
            RefreshUI("강화. " + targetWeapon.DisplayName + " 실패.", LogType.Upgrade);
        }
    }

    public void SellWeapon()
    {
        if (IsUpgrading)
        {
            return;
        }

        if (CurrentWeapon == null)
        {
            RefreshUI("판매할 무기가 없습니다.", LogType.Upgrade);
            return;
        }

        Weapon soldWeapon = CurrentWeapon;
        // Price and name are captured before removal. BestSalePrice keeps the highest single sale.
        int salePrice = GetSalePrice(soldWeapon);
        string soldName = soldWeapon.DisplayName;

        resourceManager.AddGold(salePrice);
        BestSalePrice = Mathf.Max(BestSalePrice, salePrice);
        weaponInventory.RemoveWeapon(soldWeapon);
        RefreshWeaponVisual();
        RefreshUI(string.Format("{0} 판매. +{1}G", soldName, salePrice), LogType.Upgrade);
    }

    public void SelectNextWeapon()
    {
        if (IsUpgrading || weaponInventory == null)
        {
            return;
        }

        weaponInventory.SelectNext();
        RefreshWeaponVisual();
        RefreshUI("다음 무기를 선택했습니다.", LogType.Upgrade);
    }

    public void SelectPreviousWeapon()
    {
        if (IsUpgrading || weaponInventory == null)
        {
            return;
        }

        weaponInventory.SelectPrevious();
        RefreshWeaponVisual();
        RefreshUI("이전 무기를 선택했습니다.", LogType.Upgrade);
    }

    public void Mine()
    {
        if (IsUpgrading)
        {
            return;
        }

        if (miningManager == null)
        {
            RefreshUI("광산이 준비되지 않았습니다.", LogType.Mine);
            return;
        }

        // Mined gold goes through the mine building multiplier before being added. The jackpot
        // message is checked first, so a jackpot on a bonus strike is reported as a jackpot.
        MiningResult miningResult = miningManager.Mine();
        int earnedGold = GetMiningGold(miningResult.Gold);

        resourceManager.AddGold(earnedGold);

        if (miningResult.IsJackpot)
        {
            RefreshUI(string.Format("대박 광맥 발견! +{0}G", earnedGold), LogType.Mine);
        }
        else if (miningResult.IsBonus)
        {
            RefreshUI(string.Format("쓸만한 광맥 발견! +{0}G", earnedGold), LogType.Mine);
        }
        else
        {
            RefreshUI(string.Format("광질 완료. +{0}G", earnedGold), LogType.Mine);
        }
    }

    /// <summary>
    /// A base cost of 1000 at forge level 1 (multiplier 0.97) becomes 970. With destroy protection
    /// and a multiplier of 5 it becomes 4850. The protection multiplier is raised to at least 1,
    /// and the result to at least 1 gold.
    /// </summary>
    public int GetUpgradeCost(int level)
    {
        int baseCost = upgradeManager.GetUpgradeCost(level);

        if (buildingManager != null)
        {
            baseCost = Mathf.RoundToInt(baseCost * buildingManager.ForgeCostMultiplier);
        }

        if (!IsDestroyProtectionEnabled)
        {
            return Mathf.Max(1, baseCost);
        }

        return Mathf.Max(1, baseCost * Mathf.Max(1, destroyProtectionCostMultiplier));
    }

    public int GetSalePrice(Weapon weapon)
    {
        if (weapon == null)
        {
            return 0;
        }

        // A base price of 800 at shop level 2 (multiplier 1.1) sells for 880. A null weapon is
        // worth 0, and any other weapon at least 1.
        int baseSalePrice = weapon.GetSalePrice();

        if (buildingManager != null)
        {
            baseSalePrice = Mathf.RoundToInt(baseSalePrice * buildingManager.ShopSaleMultiplier);
        }

        return Mathf.Max(1, baseSalePrice);
    }

    public int GetMiningGold(int baseGold)
    {
        // Without a building manager the base gold is returned unchanged. Otherwise 10 gold at
        // mine level 3 becomes 13, never below 0.
        if (buildingManager == null)
        {
            return baseGold;
        }

        return Mathf.Max(0, Mathf.RoundToInt(baseGold * buildingManager.MineRewardMultiplier));
    }

    public void UpgradeForgeBuilding()
    {
        UpgradeBuilding(BuildingType.Forge, "대장간");
    }

    public void UpgradeMineBuilding()
    {
        UpgradeBuilding(BuildingType.Mine, "광산");
    }

    public void UpgradeShopBuilding()
    {
        UpgradeBuilding(BuildingType.Shop, "상점");
    }

    public void SubmitQuest(int questIndex)
    {
        if (IsUpgrading)
        {
            return;
        }

        if (questManager == null)
        {
            RefreshUI("의뢰 게시판이 준비되지 않았습니다.", LogType.Quest);
            return;
        }

        if (CurrentWeapon == null)
        {
            RefreshUI("납품할 무기가 없습니다.", LogType.Quest);
            return;
        }

        // GetQuest clamps the index, while CanSubmit rejects an index out of range, so this lookup
        // always yields a quest for the message.
        QuestData quest = questManager.GetQuest(questIndex);

        if (!questManager.CanSubmit(questIndex, CurrentWeapon))
        {
            RefreshUI(string.Format("+{0} 이상 무기가 필요합니다.", quest.RequiredLevel), LogType.Quest);
            return;
        }

        string submittedName = CurrentWeapon.DisplayName;

        // The delivered weapon is consumed, and the gold and reputation come from the quest table.
        weaponInventory.RemoveWeapon(CurrentWeapon);
        resourceManager.AddGold(quest.GoldReward);
        questManager.AddReputation(quest.ReputationReward);
        RefreshWeaponVisual();
        RefreshUI(string.Format("{0} 완료. {1} 납품 +{2}G / 명성 +{3}", quest.Title, submittedName, quest.GoldReward, quest.ReputationReward), LogType.Quest);
    }

    /// <summary>
    /// Parameterless wrappers that fix the quest index.
    /// </summary>
    public void SubmitQuest0()
    {
        SubmitQuest(0);
    }

    public void SubmitQuest1()
    {
        SubmitQuest(1);
    }

    public void SubmitQuest2()
    {
        SubmitQuest(2);
    }

    /// <summary>
    /// Building upgrades are not gated by IsUpgrading, so they can run during a weapon upgrade.
    /// </summary>
    private void UpgradeBuilding(BuildingType type, string displayName)
    {
        if (buildingManager == null)
        {
            RefreshUI("건물 시스템이 준비되지 않았습니다.", LogType.Building);
            return;
        }

        if (buildingManager.IsMaxLevel(type))
        {
            RefreshUI(displayName + "은 이미 최대 레벨입니다.", LogType.Building);
            return;
        }

        // The cost is read before TryUpgrade raises the level, so the failure message quotes the
        // price that was actually asked.
        int cost = buildingManager.GetUpgradeCost(type);

        // The null and max-level cases were handled above, so a false here means the gold could
        // not be spent or there is no resource manager.
        if (!buildingManager.TryUpgrade(type, resourceManager))
        {
            RefreshUI(string.Format("{0} 업그레이드 비용이 부족합니다. ({1}G)", displayName, cost), LogType.Building);
            return;
        }

        RefreshUI(string.Format("{0} Lv.{1} 업그레이드 완료.", displayName, buildingManager.GetLevel(type)), LogType.Building);
    }

    public void SetDestroyProtectionEnabled(bool isEnabled)
    {
        // Setting the same value again does nothing, so no duplicate log entry is posted.
        if (IsDestroyProtectionEnabled == isEnabled)
        {
            return;
        }

        IsDestroyProtectionEnabled = isEnabled;
        RefreshUI(isEnabled ? "파괴 방지 켜짐." : "파괴 방지 꺼짐.", LogType.Upgrade);
    }

    public void ToggleDestroyProtection()
    {
        SetDestroyProtectionEnabled(!IsDestroyProtectionEnabled);
    }

    /// <summary>
    /// Passes this object and every manager so the UI can read current state alongside the message.
    /// Does nothing without a UIManager.
    /// </summary>
    private void RefreshUI(string message, LogType logType)
    {
        if (uiManager != null)
        {
            uiManager.Refresh(
                this,
                resourceManager,
                upgradeManager,
                miningManager,
                buildingManager,
                questManager,
                message,
                logType
            );
        }
    }

    private void RefreshWeaponVisual()
    {
        if (weaponVisualController != null)
        {
            weaponVisualController.SetWeapon(CurrentWeapon);
        }
    }

    private void PlaySound(AudioClip clip)
    {
        if (audioSource == null || clip == null)
        {
            return;
        }

        // PlayOneShot lets clips overlap. A missing source or clip is skipped silently.
        audioSource.PlayOneShot(clip);
    }
}
