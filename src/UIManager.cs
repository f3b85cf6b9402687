/*
 * Drives the game's screen: it keeps four panels (upgrade, mining, building, quest) stacked
 * vertically and slides them with DOTween so one fills the view, and it repaints every label and
 * button state from the managers each time Refresh is called. Awake first creates the quest panel
 * and its tab button by cloning the building ones when they are not assigned. It then records
 * every panel's starting position, which all later slides offset from. Refresh is the per-update
 * entry point: it binds button listeners to the GameManager it receives, rewrites texts, plays
 * punch or pulse feedback, and enables only the actions that current gold and state allow. The
 * space key mines only while the mining panel is shown and a GameManager has been bound by
 * Refresh.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Each panel's numeric value is also its slot in the vertical stack, because
    /// GetPanelTargetPosition multiplies the panel height by it, so renumbering these values moves
    /// the panels.
    /// </summary>
    private enum PanelState
    {
        Upgrade = 0,
        Mining = 1,
        Building = 2,
        Quest = 3
    }

    [Header("Panels")]
    [SerializeField] private RectTransform upgradePanel;
    [SerializeField] private RectTransform miningPanel;
    [SerializeField] private RectTransform buildingPanel;
    [SerializeField] private RectTransform questPanel;
    [SerializeField] private Button upgradePanelButton;
    [SerializeField] private Button miningPanelButton;
    [SerializeField] private Button buildingPanelButton;
    [SerializeField] private Button questPanelButton;
    [SerializeField] private float panelTransitionDuration = 0.35f;
    [SerializeField] private Ease panelTransitionEase = Ease.OutCubic;

    [Header("Upgrade UI")]
    [SerializeField] private TMP_Text goldText;
    [SerializeField] private TMP_Text weaponText;
    [SerializeField] private TMP_Text priceText;
    [SerializeField] private TMP_Text rateText;
    [SerializeField] private TMP_Text recordText;
    [SerializeField] private TMP_Text upgradeLogText;
    [SerializeField] private TMP_Text inventoryText;
    [SerializeField] private Button buyButton;
    [SerializeField] private Button upgradeButton;
    [SerializeField] private Button sellButton;
    [SerializeField] private Button previousWeaponButton;
    [SerializeField] private Button nextWeaponButton;
    [SerializeField] private Button destroyProtectionButton;

    [Header("Mining UI")]
    [SerializeField] private TMP_Text miningText;
    [SerializeField] private TMP_Text mineLogText;
    [SerializeField] private Button mineButton;
    /// <summary>
    /// Relative punch added to scale on a normal mine; jackpotPunchScale replaces it when the log
    /// message carries the jackpot marker text.
    /// </summary>
    [SerializeField] private float minePunchScale = 0.12f;
    [SerializeField] private float jackpotPunchScale = 0.25f;

    [Header("Building UI")]
    [SerializeField] private TMP_Text buildingText;
    [SerializeField] private TMP_Text buildingLogText;
    [SerializeField] private Button forgeUpgradeButton;
    [SerializeField] private Button mineUpgradeButton;
    [SerializeField] private Button shopUpgradeButton;

    [Header("Quest UI")]
    [SerializeField] private TMP_Text questText;
    [SerializeField] private TMP_Text questLogText;
    [SerializeField] private Button questSubmitButton0;
    [SerializeField] private Button questSubmitButton1;
    [SerializeField] private Button questSubmitButton2;

    [Header("Feedback")]
    [SerializeField] private float pulseScale = 1.08f;
    [SerializeField] private float pulseDuration = 0.25f;
    [SerializeField] private float punchScale = 0.18f;

    /// <summary>
    /// Starts as Upgrade, the enum's zero value, so the upgrade panel counts as already shown and
    /// the first ShowUpgradePanel call does nothing.
    /// </summary>
    private PanelState currentPanel;

    /// <summary>
    /// -1 means no mining count has been seen yet, which lets PlayMiningTween skip the animation on
    /// the first Refresh.
    /// </summary>
    private int lastMiningCount = -1;
    /// <summary>
    /// Upgrade state from the previous PlayLogTween call, shared across all log types; it keeps the
    /// looping pulse from restarting on every Refresh during one upgrade.
    /// </summary>
    private bool wasUpgrading;
    /// <summary>
    /// Live tweens are kept so the next animation on the same target can kill the old one first,
    /// and so OnDestroy can stop them all.
    /// </summary>
    private Tween upgradeLogTween;
    private Tween mineLogTween;
    private Tween buildingLogTween;
    private Tween questLogTween;
    private Tween panelTween;
    /// <summary>
    /// Anchored positions captured in Awake; every slide target is computed from these, not from
    /// where the panels currently are.
    /// </summary>
    private Vector2 upgradePanelPosition;
    private Vector2 miningPanelPosition;
    private Vector2 buildingPanelPosition;
    private Vector2 questPanelPosition;
    /// <summary>
    /// GameManager whose Mine method is attached to the mine button; it also gates the space-key
    /// shortcut in Update.
    /// </summary>
    private GameManager boundGameManager;
    private Tween miningTextTween;
    private Tween mineButtonTween;
    /// <summary>
    /// Untouched copy of the protection button's colors, taken on first bind, so toggling can
    /// switch to pressed colors and back without drift.
    /// </summary>
    private ColorBlock destroyProtectionButtonColors;
    private bool hasDestroyProtectionButtonColors;

    /// <summary>
    /// Order matters: the quest panel must exist before positions are cached, and the quest tab
    /// button must exist before listeners are bound, or cloned quest UI would neither slide nor
    /// respond.
    /// </summary>
    private void Awake()
    {
        EnsureQuestUI();
        CachePanelPositions();
        BindPanelButtons();
        UpdatePanelButtonState();
    }

    /// <summary>
    /// Builds missing quest UI from the building UI, so a scene without quest UI still gets a
    /// fourth panel and tab.
    /// </summary>
    private void EnsureQuestUI()
    {
        if (questPanel == null && buildingPanel != null)
        {
            questPanel = Instantiate(buildingPanel, buildingPanel.parent);
            questPanel.name = "Quest";
            // Placing the clone one panel height below the building panel puts it in the next slot
            // of the stack, matching Quest = 3 after Building = 2.
            questPanel.anchoredPosition = buildingPanel.anchoredPosition - GetPanelOffset();
            ConfigureQuestPanelFromClone();
        }

        if (questPanelButton == null && buildingPanelButton != null)
        {
            questPanelButton = Instantiate(buildingPanelButton, buildingPanelButton.transform.parent);
            questPanelButton.name = "Button_Quest";
            // Drops the runtime listeners copied with the clone so the tab does not open the
            // building panel; ShowQuestPanel is attached afterwards by BindPanelButtons.
            questPanelButton.onClick.RemoveAllListeners();

            RectTransform questButtonRect = questPanelButton.GetComponent<RectTransform>();
            RectTransform buildingButtonRect = buildingPanelButton.GetComponent<RectTransform>();
            if (questButtonRect != null && buildingButtonRect != null)
            {
                // Puts the tab to the right of the building tab with a 12-unit gap; for example, a
                // 160-wide building tab at x 200 gives the quest tab x 372.
                questButtonRect.anchoredPosition = buildingButtonRect.anchoredPosition + new Vector2(buildingButtonRect.rect.width + 12f, 0f);
            }

            SetButtonLabel(questPanelButton, "Quest");
        }
    }

    /// <summary>
    /// Remaps the cloned building panel's children onto quest fields; the text fields are filled
    /// only while they are still unassigned.
    /// </summary>
    private void ConfigureQuestPanelFromClone()
    {
        if (questPanel == null)
        {
            return;
        }

        // Passing true includes inactive children, so hidden texts count too; texts inside buttons
        // are skipped because they are button labels.
        TMP_Text[] textTargets = questPanel.GetComponentsInChildren<TMP_Text>(true);
        for (int i = 0; i < textTargets.Length; i++)
        {
            if (textTargets[i].GetComponentInParent<Button>() != null)
            {
                continue;
            }

            // The first free-standing text becomes the quest text and the second the quest log; if
            // questText was already set, the first text goes to the log instead.
            if (questText == null)
            {
                questText = textTargets[i];
                questText.name = "Text_Quest";
            }
            else if (questLogText == null)
            {
                questLogText = textTargets[i];
                questLogText.name = "Text_Quest_Log";
                break;
            }
        }

        // Buttons are taken in hierarchy order, so the first three buttons of the clone become the
        // submit buttons for quests 0, 1 and 2; with fewer buttons, the remaining fields keep
        // their previous values. Copied listeners are cleared here and BindQuestButtons adds the
        // quest handlers on Refresh.
        Button[] buttons = questPanel.GetComponentsInChildren<Button>(true);
        if (buttons.Length > 0)
        {
            questSubmitButton0 = buttons[0];
            questSubmitButton0.name = "Button_Quest_0";
            questSubmitButton0.onClick.RemoveAllListeners();
            SetButtonLabel(questSubmitButton0, "Quest 1");
        }

        if (buttons.Length > 1)
        {
            questSubmitButton1 = buttons[1];
            questSubmitButton1.name = "Button_Quest_1";
            questSubmitButton1.onClick.RemoveAllListeners();
            SetButtonLabel(questSubmitButton1, "Quest 2");
        }

        if (buttons.Length > 2)
        {
            questSubmitButton2 = buttons[2];
            questSubmitButton2.name = "Button_Quest_2";
            questSubmitButton2.onClick.RemoveAllListeners();
            SetButtonLabel(questSubmitButton2, "Quest 3");
        }
    }

    /// <summary>
    /// Writes to the first TMP_Text under the button, including inactive ones; a button with no
    /// text child is left unchanged.
    /// </summary>
    private static void SetButtonLabel(Button button, string text)
    {
        if (button == null)
        {
            return;
        }

        TMP_Text label = button.GetComponentInChildren<TMP_Text>(true);
        if (label != null)
        {
            label.text = text;
        }
    }

    /// <summary>
    /// Space-key shortcut for mining; boundGameManager stays null until the first Refresh, and with
    /// no keyboard present the check fails, so the key does nothing in those cases.
    /// </summary>
    private void Update()
    {
        if (currentPanel != PanelState.Mining || boundGameManager == null)
        {
            return;
        }

        if (Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame)
        {
            boundGameManager.Mine();
        }
    }

    /// <summary>
    /// Repaints the whole UI from the given managers, writing message into the log text chosen by
    /// logType. Binding comes first so that the buttons act on this gameManager before their
    /// interactable flags are set below.
    /// </summary>
    public void Refresh(GameManager gameManager, ResourceManager resourceManager, UpgradeManager upgradeManager, MiningManager miningManager, BuildingManager buildingManager, QuestManager questManager, string message, GameManager.LogType logType)
    {
        Weapon weapon = gameManager.CurrentWeapon;

        // Each Bind method removes a handler before adding it (or, for mining, compares against
        // the bound manager), so repeated Refresh calls leave one listener per handler instead of
        // stacking them.
        BindMineButton(gameManager);
        BindBuildingButtons(gameManager);
        BindQuestButtons(gameManager);
        BindInventoryButtons(gameManager);
        // Also captures the protection button's original colors, which
        // UpdateDestroyProtectionButton below needs before it does anything.
        BindDestroyProtectionButton(gameManager);

        SetText(goldText, $"Gold: {resourceManager.Gold}");
        SetText(weaponText, weapon == null ? "Weapon: 없음" : "Weapon: " + weapon.DisplayName);
        SetInventoryText(gameManager.WeaponInventory);
        SetText(recordText, $"Best +{gameManager.BestEnhanceLevel} / Best Sale {gameManager.BestSalePrice}G / Destroyed {gameManager.DestroyedCount}");
        SetMiningText(gameManager, miningManager);
        SetBuildingText(buildingManager);
        SetQuestText(questManager);

        // Runs before the log update and inspects message to choose the jackpot or normal punch
        // size.
        PlayMiningTween(miningManager, message);
        SetLogText(message, logType);
        PlayLogTween(gameManager.IsUpgrading, logType);

        // There are three price states: with no weapon it shows the buy price; with a max-level
        // weapon it shows only the sale price; otherwise it shows the upgrade cost (labelled as
        // protected when protection is on), the sale price and that level's odds.
        if (weapon == null)
        {
            SetText(priceText, $"Buy: {gameManager.WeaponPrice}G");
            SetText(rateText, "Rate: -");
        }
        else if (weapon.Level >= upgradeManager.MaxLevel)
        {
            SetText(priceText, $"Sell: {gameManager.GetSalePrice(weapon)}G");
            SetText(rateText, "Max Level");
        }
        else
        {
            UpgradeRate rate = upgradeManager.GetRate(weapon.Level);
            string upgradeLabel = gameManager.IsDestroyProtectionEnabled ? "Protected Upgrade" : "Upgrade";
            SetText(priceText, $"{upgradeLabel}: {gameManager.GetUpgradeCost(weapon.Level)}G / Sell: {gameManager.GetSalePrice(weapon)}G");
            SetText(rateText, $"Success {rate.Success}% / Fail {rate.Fail}% / Destroy {rate.Destroyed}%");
        }

        if (buyButton != null)
        {
            // Every gameplay action is disabled while an upgrade is in progress; buying also needs
            // enough gold for WeaponPrice.
            buyButton.interactable = !gameManager.IsUpgrading && resourceManager.CanSpendGold(gameManager.WeaponPrice);
        }

        if (upgradeButton != null)
        {
            // The null check on weapon comes before weapon.Level, so a missing weapon disables the
            // button instead of throwing.
            upgradeButton.interactable = !gameManager.IsUpgrading && weapon != null && weapon.Level < upgradeManager.MaxLevel && resourceManager.CanSpendGold(gameManager.GetUpgradeCost(weapon.Level));
        }

        if (destroyProtectionButton != null)
        {
            destroyProtectionButton.interactable = !gameManager.IsUpgrading;
            UpdateDestroyProtectionButton(gameManager.IsDestroyProtectionEnabled);
        }

        if (sellButton != null)
        {
            sellButton.interactable = !gameManager.IsUpgrading && weapon != null;
        }

        if (mineButton != null)
        {
            mineButton.interactable = !gameManager.IsUpgrading && miningManager != null;
        }

        SetBuildingButtonsInteractable(resourceManager, buildingManager);
        SetQuestButtonsInteractable(gameManager, questManager);

        // Cycling weapons needs at least two entries; with 0 or 1 weapons, both arrows are
        // disabled.
        bool canSelectInventory = !gameManager.IsUpgrading && gameManager.WeaponInventory != null && gameManager.WeaponInventory.Count > 1;
        if (previousWeaponButton != null)
        {
            previousWeaponButton.interactable = canSelectInventory;
        }
        if (nextWeaponButton != null)
        {
            nextWeaponButton.interactable = canSelectInventory;
        }
    }

    private static void SetText(TMP_Text target, string text)
    {
        if (target != null)
        {
            target.text = text;
        }
    }

    /// <summary>
    /// Each base amount passes through gameManager.GetMiningGold, so the shown payouts are what
    /// that method returns rather than the raw MiningManager values.
    /// </summary>
    private void SetMiningText(GameManager gameManager, MiningManager miningManager)
    {
        if (miningText == null)
        {
            return;
        }

        if (miningManager == null)
        {
            miningText.text = "Mine: -";
            return;
        }

        int normalGold = gameManager.GetMiningGold(miningManager.BaseGold);
        int bonusGold = gameManager.GetMiningGold(miningManager.BonusGold);
        int jackpotGold = gameManager.GetMiningGold(miningManager.JackpotGold);

        miningText.text =
            $"Mining: {miningManager.MiningCount}\n" +
            $"+{normalGold}G / {miningManager.BonusInterval}회마다 +{bonusGold}G\n" +
            $"Jackpot {miningManager.JackpotChance}%: +{jackpotGold}G";
    }

    private void SetBuildingText(BuildingManager buildingManager)
    {
        if (buildingText == null)
        {
            return;
        }

        if (buildingManager == null)
        {
            buildingText.text = "Buildings: -";
            return;
        }

        // Multipliers are shown as whole percentages: a forge cost multiplier of 0.85 gives -15%
        // and a mine reward multiplier of 1.2 gives +20%, with RoundToInt absorbing float error
        // such as 19.9999.
        buildingText.text =
            $"Forge Lv.{buildingManager.ForgeLevel} / Cost -{Mathf.RoundToInt((1f - buildingManager.ForgeCostMultiplier) * 100f)}% / Next {GetBuildingCostText(buildingManager, BuildingType.Forge)}\n" +
            $"Mine Lv.{buildingManager.MineLevel} / Reward +{Mathf.RoundToInt((buildingManager.MineRewardMultiplier - 1f) * 100f)}% / Next {GetBuildingCostText(buildingManager, BuildingType.Mine)}\n" +
            $"Shop Lv.{buildingManager.ShopLevel} / Sale +{Mathf.RoundToInt((buildingManager.ShopSaleMultiplier - 1f) * 100f)}% / Next {GetBuildingCostText(buildingManager, BuildingType.Shop)}";
    }

    /// <summary>
    /// A building at max level shows Max instead of a cost.
    /// </summary>
    private static string GetBuildingCostText(BuildingManager buildingManager, BuildingType type)
    {
        return buildingManager.IsMaxLevel(type) ? "Max" : $"{buildingManager.GetUpgradeCost(type)}G";
    }

    private void SetQuestText(QuestManager questManager)
    {
        if (questText == null)
        {
            return;
        }

        if (questManager == null)
        {
            questText.text = "의뢰: -";
            return;
        }

        // The reputation line comes first, then quests 0 to 2, numbered from 1 for display.
        questText.text =
            $"명성: {questManager.Reputation}\n" +
            GetQuestLine(questManager, 0) + "\n" +
            GetQuestLine(questManager, 1) + "\n" +
            GetQuestLine(questManager, 2);
    }

    /// <summary>
    /// The line lists the title, the minimum weapon level, the gold reward and the reputation
    /// reward for the quest at index.
    /// </summary>
    private static string GetQuestLine(QuestManager questManager, int index)
    {
        QuestData quest = questManager.GetQuest(index);
        return $"{index + 1}. {quest.Title} / +{quest.RequiredLevel} 이상 / {quest.GoldReward}G / 명성 +{quest.ReputationReward}";
    }

    private void SetInventoryText(WeaponInventory inventory)
    {
        if (inventoryText == null)
        {
            return;
        }

        if (inventory == null || inventory.Count == 0)
        {
            inventoryText.text = "Inventory: 0";
            return;
        }

        // SelectedIndex is zero-based, so the first of three weapons reads 1/3.
        inventoryText.text = $"Inventory: {inventory.SelectedIndex + 1}/{inventory.Count}";
    }

    private void SetLogText(string message, GameManager.LogType logType)
    {
        SetText(GetLogText(logType), message);
    }

    /// <summary>
    /// While upgrading, a looping scale pulse runs on the log text and persists across Refreshes;
    /// any other refresh replaces it with a short punch. Each tween is killed and the scale reset
    /// to one first, so effects never stack or leave the text enlarged.
    /// </summary>
    private void PlayLogTween(bool isUpgrading, GameManager.LogType logType)
    {
        TMP_Text targetText = GetLogText(logType);
        Tween targetTween = GetLogTween(logType);
        if (targetText == null)
        {
            return;
        }

        if (isUpgrading)
        {
            // The text is already pulsing from an earlier Refresh in this upgrade, so that tween
            // keeps running untouched.
            if (wasUpgrading)
            {
                return;
            }

            targetTween?.Kill();
            targetText.transform.localScale = Vector3.one;
            // A loop count of -1 makes it yoyo between 1 and pulseScale indefinitely until killed.
            targetTween = targetText.transform
                .DOScale(pulseScale, pulseDuration)
                .SetLoops(-1, LoopType.Yoyo)
                .SetEase(Ease.InOutSine);
        }
        else
        {
            targetTween?.Kill();
            targetText.transform.localScale = Vector3.one;
            // Punch of punchScale over 0.25 s with vibrato 8 and elasticity 0.8, settling back at
            // the original scale.
            targetTween = targetText.transform
                .DOPunchScale(Vector3.one * punchScale, 0.25f, 8, 0.8f)
                .SetEase(Ease.OutQuad);
        }

        // The new tween was assigned to a local variable, so it must be written back to the
        // matching field to be killable later.
        SetLogTween(logType, targetTween);
        wasUpgrading = isUpgrading;
    }

    /// <summary>
    /// Maps each log type to its panel's text; any type not listed, including upgrade logs, uses
    /// upgradeLogText. The three switch helpers must stay in sync.
    /// </summary>
    private TMP_Text GetLogText(GameManager.LogType logType)
    {
        switch (logType)
        {
            case GameManager.LogType.Mine:
                return mineLogText;
            case GameManager.LogType.Building:
                return buildingLogText;
            case GameManager.LogType.Quest:
                return questLogText;
            default:
                return upgradeLogText;
        }
    }

    private Tween GetLogTween(GameManager.LogType logType)
    {
        switch (logType)
        {
            case GameManager.LogType.Mine:
                return mineLogTween;
            case GameManager.LogType.Building:
                return buildingLogTween;
            case GameManager.LogType.Quest:
                return questLogTween;
            default:
                return upgradeLogTween;
        }
    }

    private void SetLogTween(GameManager.LogType logType, Tween tween)
    {
        switch (logType)
        {
            case GameManager.LogType.Mine:
                mineLogTween = tween;
                break;
            case GameManager.LogType.Building:
                buildingLogTween = tween;
                break;
            case GameManager.LogType.Quest:
                questLogTween = tween;
                break;
            default:
                upgradeLogTween = tween;
                break;
        }
    }

    /// <summary>
    /// Punches the mining text and button once per change in MiningCount; the first call only
    /// records the count, so the initial Refresh does not animate.
    /// </summary>
    private void PlayMiningTween(MiningManager miningManager, string message)
    {
        if (miningManager == null)
        {
            return;
        }

        if (lastMiningCount < 0)
        {
            lastMiningCount = miningManager.MiningCount;
            return;
        }

        if (lastMiningCount == miningManager.MiningCount)
        {
            return;
        }

        lastMiningCount = miningManager.MiningCount;
        // Jackpot detection is a substring match on message, so the punch size depends on the
        // exact wording of the incoming log.
        float miningPunchScale = message.Contains("대박") ? jackpotPunchScale : minePunchScale;

        if (miningText != null)
        {
            miningTextTween?.Kill();
            miningText.transform.localScale = Vector3.one;
            miningTextTween = miningText.transform
                .DOPunchScale(Vector3.one * miningPunchScale, 0.25f, 8, 0.8f)
                .SetEase(Ease.OutQuad);
        }

        if (mineButton != null)
        {
            mineButtonTween?.Kill();
            mineButton.transform.localScale = Vector3.one;
            // The button punch is shorter and softer (0.18 s, vibrato 6, elasticity 0.7) than the
            // text punch.
            mineButtonTween = mineButton.transform
                .DOPunchScale(Vector3.one * miningPunchScale, 0.18f, 6, 0.7f)
                .SetEase(Ease.OutQuad);
        }
    }

    /// <summary>
    /// Public entry points; the tab buttons are wired to them in BindPanelButtons.
    /// </summary>
    public void ShowUpgradePanel()
    {
        ShowPanel(PanelState.Upgrade);
    }

    public void ShowMiningPanel()
    {
        ShowPanel(PanelState.Mining);
    }

    public void ShowBuildingPanel()
    {
        ShowPanel(PanelState.Building);
    }

    public void ShowQuestPanel()
    {
        ShowPanel(PanelState.Quest);
    }

    /// <summary>
    /// Slides all panels together so that the target's slot lands where the upgrade panel started.
    /// The upgrade and mining panels are required; the other two are optional. Reselecting the
    /// current panel is ignored.
    /// </summary>
    private void ShowPanel(PanelState targetPanel)
    {
        if (targetPanel == currentPanel || upgradePanel == null || miningPanel == null)
        {
            return;
        }

        // currentPanel changes before the slide finishes, so the space-key check and the tab
        // states switch immediately.
        currentPanel = targetPanel;
        // Killing the running slide lets a quick second click start from wherever the panels are
        // now.
        panelTween?.Kill();

        Vector2 upgradeTarget = GetPanelTargetPosition(PanelState.Upgrade, targetPanel, upgradePanelPosition);
        Vector2 miningTarget = GetPanelTargetPosition(PanelState.Mining, targetPanel, miningPanelPosition);

        // Join runs all the slides in parallel over the same duration.
        Sequence sequence = DOTween.Sequence()
            .Join(upgradePanel.DOAnchorPos(upgradeTarget, panelTransitionDuration).SetEase(panelTransitionEase))
            .Join(miningPanel.DOAnchorPos(miningTarget, panelTransitionDuration).SetEase(panelTransitionEase));

        if (buildingPanel != null)
        {
            Vector2 buildingTarget = GetPanelTargetPosition(PanelState.Building, targetPanel, buildingPanelPosition);
            sequence.Join(buildingPanel.DOAnchorPos(buildingTarget, panelTransitionDuration).SetEase(panelTransitionEase));
        }

        if (questPanel != null)
        {
            Vector2 questTarget = GetPanelTargetPosition(PanelState.Quest, targetPanel, questPanelPosition);
            sequence.Join(questPanel.DOAnchorPos(questTarget, panelTransitionDuration).SetEase(panelTransitionEase));
        }

        panelTween = sequence;
        UpdatePanelButtonState();
    }

    private void SetPanelInstant(PanelState targetPanel)
    {
        if (upgradePanel == null || miningPanel == null)
        {
            return;
        }

        currentPanel = targetPanel;
        upgradePanel.anchoredPosition = GetPanelTargetPosition(PanelState.Upgrade, targetPanel, upgradePanelPosition);
        miningPanel.anchoredPosition = GetPanelTargetPosition(PanelState.Mining, targetPanel, miningPanelPosition);
        if (buildingPanel != null)
        {
            buildingPanel.anchoredPosition = GetPanelTargetPosition(PanelState.Building, targetPanel, buildingPanelPosition);
        }
        if (questPanel != null)
        {
            questPanel.anchoredPosition = GetPanelTargetPosition(PanelState.Quest, targetPanel, questPanelPosition);
        }
        UpdatePanelButtonState();
    }

    /// <summary>
    /// Must run after EnsureQuestUI so a cloned quest panel's position is captured; a panel that is
    /// still null keeps a zero position.
    /// </summary>
    private void CachePanelPositions()
    {
        if (upgradePanel != null)
        {
            upgradePanelPosition = upgradePanel.anchoredPosition;
        }

        if (miningPanel != null)
        {
            miningPanelPosition = miningPanel.anchoredPosition;
        }

        if (buildingPanel != null)
        {
            buildingPanelPosition = buildingPanel.anchoredPosition;
        }

        if (questPanel != null)
        {
            questPanelPosition = questPanel.anchoredPosition;
        }
    }

    /// <summary>
    /// Every panel moves up by the panel height times the target's enum value, so the panel stacked
    /// that many heights below the top slot ends at the upgrade panel's base spot. For example,
    /// with height 800 and target Building (2), a panel based at (0, -1600) goes to (0, 0) and the
    /// upgrade panel to (0, 1600).
    /// </summary>
    private Vector2 GetPanelTargetPosition(PanelState panel, PanelState targetPanel, Vector2 basePosition)
    {
        Vector2 panelOffset = GetPanelOffset();
        return basePosition + panelOffset * ((int)targetPanel);
    }

    /// <summary>
    /// The stack step is the height of the upgrade panel, or of the mining panel when the upgrade
    /// panel is missing, with Screen.height as the fallback when neither exists; it is read on each
    /// call, so changes to the rect height are picked up.
    /// </summary>
    private Vector2 GetPanelOffset()
    {
        RectTransform referencePanel = upgradePanel != null ? upgradePanel : miningPanel;
        float panelHeight = referencePanel != null ? referencePanel.rect.height : Screen.height;
        return new Vector2(0f, panelHeight);
    }

    /// <summary>
    /// Runs once from Awake; these listeners are never removed.
    /// </summary>
    private void BindPanelButtons()
    {
        if (upgradePanelButton != null)
        {
            upgradePanelButton.onClick.AddListener(ShowUpgradePanel);
        }

        if (miningPanelButton != null)
        {
            miningPanelButton.onClick.AddListener(ShowMiningPanel);
        }

        if (buildingPanelButton != null)
        {
            buildingPanelButton.onClick.AddListener(ShowBuildingPanel);
        }

        if (questPanelButton != null)
        {
            questPanelButton.onClick.AddListener(ShowQuestPanel);
        }
    }

    /// <summary>
    /// Moves the mine handler to a different GameManager and removes the old one so a click never
    /// mines twice; calling again with the same manager does nothing.
    /// </summary>
    private void BindMineButton(GameManager gameManager)
    {
        if (mineButton == null || boundGameManager == gameManager)
        {
            return;
        }

        if (boundGameManager != null)
        {
            mineButton.onClick.RemoveListener(boundGameManager.Mine);
        }

        boundGameManager = gameManager;
        mineButton.onClick.AddListener(boundGameManager.Mine);
    }

    /// <summary>
    /// Remove-then-add keeps exactly one copy of each handler across repeated Refresh calls.
    /// </summary>
    private void BindBuildingButtons(GameManager gameManager)
    {
        if (forgeUpgradeButton != null)
        {
            forgeUpgradeButton.onClick.RemoveListener(gameManager.UpgradeForgeBuilding);
            forgeUpgradeButton.onClick.AddListener(gameManager.UpgradeForgeBuilding);
        }

        if (mineUpgradeButton != null)
        {
            mineUpgradeButton.onClick.RemoveListener(gameManager.UpgradeMineBuilding);
            mineUpgradeButton.onClick.AddListener(gameManager.UpgradeMineBuilding);
        }

        if (shopUpgradeButton != null)
        {
            shopUpgradeButton.onClick.RemoveListener(gameManager.UpgradeShopBuilding);
            shopUpgradeButton.onClick.AddListener(gameManager.UpgradeShopBuilding);
        }
    }

    private void BindQuestButtons(GameManager gameManager)
    {
        if (questSubmitButton0 != null)
        {
            questSubmitButton0.onClick.RemoveListener(gameManager.SubmitQuest0);
            questSubmitButton0.onClick.AddListener(gameManager.SubmitQuest0);
        }

        if (questSubmitButton1 != null)
        {
            questSubmitButton1.onClick.RemoveListener(gameManager.SubmitQuest1);
            questSubmitButton1.onClick.AddListener(gameManager.SubmitQuest1);
        }

        if (questSubmitButton2 != null)
        {
            questSubmitButton2.onClick.RemoveListener(gameManager.SubmitQuest2);
            questSubmitButton2.onClick.AddListener(gameManager.SubmitQuest2);
        }
    }

    private void SetBuildingButtonsInteractable(ResourceManager resourceManager, BuildingManager buildingManager)
    {
        SetBuildingButtonInteractable(forgeUpgradeButton, resourceManager, buildingManager, BuildingType.Forge);
        SetBuildingButtonInteractable(mineUpgradeButton, resourceManager, buildingManager, BuildingType.Mine);
        SetBuildingButtonInteractable(shopUpgradeButton, resourceManager, buildingManager, BuildingType.Shop);
    }

    /// <summary>
    /// The button is enabled only when the building is below max level and its next cost is
    /// affordable.
    /// </summary>
    private static void SetBuildingButtonInteractable(Button button, ResourceManager resourceManager, BuildingManager buildingManager, BuildingType type)
    {
        if (button == null)
        {
            return;
        }

        button.interactable = resourceManager != null && buildingManager != null && !buildingManager.IsMaxLevel(type) && resourceManager.CanSpendGold(buildingManager.GetUpgradeCost(type));
    }

    private void SetQuestButtonsInteractable(GameManager gameManager, QuestManager questManager)
    {
        SetQuestButtonInteractable(questSubmitButton0, gameManager, questManager, 0);
        SetQuestButtonInteractable(questSubmitButton1, gameManager, questManager, 1);
        SetQuestButtonInteractable(questSubmitButton2, gameManager, questManager, 2);
    }

    /// <summary>
    /// Disabled during an upgrade; otherwise QuestManager decides whether the current weapon, which
    /// may be null, qualifies for quest index.
    /// </summary>
    private static void SetQuestButtonInteractable(Button button, GameManager gameManager, QuestManager questManager, int index)
    {
        if (button == null)
        {
            return;
        }

        button.interactable = gameManager != null && questManager != null && !gameManager.IsUpgrading && questManager.CanSubmit(index, gameManager.CurrentWeapon);
    }

    private void BindInventoryButtons(GameManager gameManager)
    {
        if (previousWeaponButton != null)
        {
            previousWeaponButton.onClick.RemoveListener(gameManager.SelectPreviousWeapon);
            previousWeaponButton.onClick.AddListener(gameManager.SelectPreviousWeapon);
        }

        if (nextWeaponButton != null)
        {
            nextWeaponButton.onClick.RemoveListener(gameManager.SelectNextWeapon);
            nextWeaponButton.onClick.AddListener(gameManager.SelectNextWeapon);
        }
    }

    /// <summary>
    /// The colors are cached only on the first call, before any pressed-look override is applied,
    /// so the originals are what later get restored.
    /// </summary>
    private void BindDestroyProtectionButton(GameManager gameManager)
    {
        if (destroyProtectionButton == null)
        {
            return;
        }

        if (!hasDestroyProtectionButtonColors)
        {
            destroyProtectionButtonColors = destroyProtectionButton.colors;
            hasDestroyProtectionButtonColors = true;
        }

        destroyProtectionButton.onClick.RemoveListener(gameManager.ToggleDestroyProtection);
        destroyProtectionButton.onClick.AddListener(gameManager.ToggleDestroyProtection);
    }

    /// <summary>
    /// Enabled protection makes the normal, highlighted and selected colors use the pressed color
    /// so the button looks held down; disabled protection restores the cached block. Nothing
    /// happens before the colors have been cached.
    /// </summary>
    private void UpdateDestroyProtectionButton(bool isEnabled)
    {
        if (destroyProtectionButton == null || !hasDestroyProtectionButtonColors)
        {
            return;
        }

        ColorBlock colors = destroyProtectionButtonColors;
        if (isEnabled)
        {
            colors.normalColor = destroyProtectionButtonColors.pressedColor;
            colors.highlightedColor = destroyProtectionButtonColors.pressedColor;
            colors.selectedColor = destroyProtectionButtonColors.pressedColor;
        }
        destroyProtectionButton.colors = colors;
    }

    /// <summary>
    /// The tab of the panel being shown is disabled so it cannot be reselected.
    /// </summary>
    private void UpdatePanelButtonState()
    {
        if (upgradePanelButton != null)
        {
            upgradePanelButton.interactable = currentPanel != PanelState.Upgrade;
        }

        if (miningPanelButton != null)
        {
            miningPanelButton.interactable = currentPanel != PanelState.Mining;
        }

        if (buildingPanelButton != null)
        {
            buildingPanelButton.interactable = currentPanel != PanelState.Building;
        }

        if (questPanelButton != null)
        {
            questPanelButton.interactable = currentPanel != PanelState.Quest;
        }
    }

    /// <summary>
    /// Stops every stored tween so none keeps running after this component is gone.
    /// </summary>
    private void OnDestroy()
    {
        upgradeLogTween?.Kill();
        mineLogTween?.Kill();
        buildingLogTween?.Kill();
        questLogTween?.Kill();
        panelTween?.Kill();
        miningTextTween?.Kill();
        mineButtonTween?.Kill();
    }
}
