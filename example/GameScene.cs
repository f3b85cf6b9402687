/*
 * Builds a headless game screen and drives it from outside. The constructor creates the manager
 * object and a canvas of tabs, texts and three stacked panels, and hands each widget to UIManager
 * by writing its private fields. Run steps the host in 30 fps frames. Click presses a named button
 * only if it is enabled and in view, and Render prints what is in view. A panel counts as shown
 * only while its anchored position lies within half a panel of the origin.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class GameScene
{
    /// <summary>
    /// This is the size of the visible area. Panels are stacked one PanelHeight apart, and
    /// IsPanelInView measures against half of these values.
    /// </summary>
    private const float PanelWidth = 900f;
    private const float PanelHeight = 1600f;
    private const float FrameTime = 1f / 30f;

    private readonly UIManager uiManager;
    private readonly Transform canvas;
    private readonly Transform panels;

    public GameScene()
    {
        // Clears objects, routines and tweens left by an earlier scene, so they are not stepped
        // alongside this one.
        Host.Reset();

        GameObject game = new GameObject("GameManager");
        // The object stays inactive while components are added, so none of them gets Awake until
        // the clips and UI fields below are set. SetActive(true) at the end wakes them.
        game.SetActive(false);
        GameManager = game.AddComponent<GameManager>();
        Resources = game.AddComponent<ResourceManager>();
        game.AddComponent<UpgradeManager>();
        game.AddComponent<MiningManager>();
        game.AddComponent<WeaponInventory>();
        uiManager = game.AddComponent<UIManager>();
        game.AddComponent<AudioSource>();

        WeaponVisual = new GameObject("WeaponVisual");
        WeaponVisual.SetActive(false);
        WeaponVisual.transform.SetParent(game.transform);
        WeaponVisual.AddComponent<WeaponVisualController>();

        foreach (string clip in new[] { "upgradeStartClip", "upgradeSuccessClip", "upgradeFailClip", "upgradeDestroyedClip", "destroyProtectedClip" })
        {
            Set(GameManager, clip, new AudioClip { name = clip });
        }

        GameObject canvasObject = new GameObject("Canvas", typeof(RectTransform));
        canvasObject.SetActive(false);
        canvas = canvasObject.transform;
        AddText(canvas, "Text_Gold", "goldText");

        // The tab row sits at y = 800, the top edge of the view. It is not under Panels, so
        // IsInView always counts its buttons as in view.
        RectTransform tabs = AddRect(canvas, "Tabs", new Vector2(0f, PanelHeight / 2f), new Vector2(PanelWidth, 80f));
        AddButton(tabs, "Button_Upgrade", "Upgrade", "upgradePanelButton", -318f);
        AddButton(tabs, "Button_Mining", "Mining", "miningPanelButton", -106f);
        AddButton(tabs, "Button_Building", "Building", "buildingPanelButton", 106f);

        panels = AddRect(canvas, "Panels", default, new Vector2(PanelWidth, PanelHeight));

        // Panels are placed at y = -index × 1600: upgrade at 0, mining at -1600 and building at
        // -3200. At start only the upgrade panel has |y| < 800 and is in view.
        Transform upgradePanel = AddPanel("Panel_Upgrade", 0, "upgradePanel");
        AddText(upgradePanel, "Text_Weapon", "weaponText");
        AddText(upgradePanel, "Text_Inventory", "inventoryText");
        AddText(upgradePanel, "Text_Price", "priceText");
        AddText(upgradePanel, "Text_Rate", "rateText");
        AddText(upgradePanel, "Text_Record", "recordText");
        AddText(upgradePanel, "Text_Upgrade_Log", "upgradeLogText");
        AddButton(upgradePanel, "Button_Buy", "Buy", "buyButton").onClick.AddListener(GameManager.BuyWeapon);
        AddButton(upgradePanel, "Button_Enhance", "Enhance", "upgradeButton").onClick.AddListener(GameManager.UpgradeWeapon);
        AddButton(upgradePanel, "Button_Sell", "Sell", "sellButton").onClick.AddListener(GameManager.SellWeapon);
        AddButton(upgradePanel, "Button_Previous", "<", "previousWeaponButton");
        AddButton(upgradePanel, "Button_Next", ">", "nextWeaponButton");
        AddButton(upgradePanel, "Button_Protect", "Protect", "destroyProtectionButton");

        Transform miningPanel = AddPanel("Panel_Mining", 1, "miningPanel");
        AddText(miningPanel, "Text_Mining", "miningText");
        AddText(miningPanel, "Text_Mine_Log", "mineLogText");
        AddButton(miningPanel, "Button_Mine", "Mine", "mineButton");

        Transform buildingPanel = AddPanel("Panel_Building", 2, "buildingPanel");
        AddText(buildingPanel, "Text_Building", "buildingText");
        AddText(buildingPanel, "Text_Building_Log", "buildingLogText");
        AddButton(buildingPanel, "Button_Forge", "Forge", "forgeUpgradeButton");
        AddButton(buildingPanel, "Button_Mine_Upgrade", "Mine", "mineUpgradeButton");
        AddButton(buildingPanel, "Button_Shop", "Shop", "shopUpgradeButton");

        canvasObject.SetActive(true);
        game.SetActive(true);
    }

    public GameManager GameManager { get; }

    public ResourceManager Resources { get; }

    public GameObject WeaponVisual { get; }

    public static void Set(object target, string field, object value)
    {
        // Only non-public instance fields declared on the target's own type are found. A name that
        // matches none makes GetField return null, and the call then throws
        // NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    public void Run(float seconds)
    {
        // The frame count is seconds × 30, rounded. For example, 1 s gives 30 frames, and anything
        // under 1/60 s gives none.
        for (int frame = Mathf.RoundToInt(seconds / FrameTime); frame > 0; frame--)
        {
            Host.RunFrame(FrameTime);
        }
    }

    public void PressSpace()
    {
        Keyboard.current.spaceKey.Press();
    }

    public bool Click(string name)
    {
        // Only buttons on active objects that are in a shown panel, or outside all panels, can be
        // found. With duplicate names, the first in hierarchy order wins.
        Button button = VisibleButtons().FirstOrDefault(candidate => candidate.name == name);
        if (button == null || !button.interactable)
        {
            return false;
        }

        button.onClick.Invoke();
        return true;
    }

    public string Render()
    {
        StringBuilder screen = new StringBuilder();
        string[] shownPanels = Enumerable.Range(0, panels.childCount)
            .Select(index => (RectTransform)panels.GetChild(index))
            .Where(IsPanelInView)
            .Select(panel => panel.name)
            .ToArray();
        screen.AppendLine("==== " + string.Join(" + ", shownPanels) + " ====");

        // Skips empty texts, button captions (printed with their buttons below) and texts inside
        // panels that are out of view.
        foreach (TMP_Text text in canvas.GetComponentsInChildren<TMP_Text>(false).Where(text => text.text.Length > 0 && text.GetComponentInParent<Button>() == null && IsInView(text)))
        {
            screen.AppendLine(text.text);
        }

        foreach (Button button in VisibleButtons())
        {
            // A button reads as pressed when its normal colour has been set equal to its pressed
            // colour. The default block, white against 0.78 grey, does not.
            bool isPressed = button.colors.normalColor == button.colors.pressedColor;
            string label = button.GetComponentInChildren<TMP_Text>(true).text;
            screen.AppendLine($"[{button.name}] {label}: {(button.interactable ? "on" : "off")}{(isPressed ? ", pressed" : "")}");
        }

        screen.Append("Weapon visual: " + (WeaponVisual.activeSelf ? "shown" : "hidden"));
        return screen.ToString();
    }

    private Button[] VisibleButtons()
    {
        return canvas.GetComponentsInChildren<Button>(false).Where(IsInView).ToArray();
    }

    private bool IsInView(Component component)
    {
        Transform panel = component.transform;
        // Climbs to the ancestor that is a direct child of Panels. If it reaches the root instead,
        // the component sits outside every panel and is treated as always in view.
        while (panel != null && panel.parent != panels)
        {
            panel = panel.parent;
        }

        return panel == null || IsPanelInView((RectTransform)panel);
    }

    private static bool IsPanelInView(RectTransform panel)
    {
        return Math.Abs(panel.anchoredPosition.x) < PanelWidth / 2f && Math.Abs(panel.anchoredPosition.y) < PanelHeight / 2f;
    }

    private Transform AddPanel(string name, int index, string field)
    {
        RectTransform panel = AddRect(panels, name, new Vector2(0f, -index * PanelHeight), new Vector2(PanelWidth, PanelHeight));
        Set(uiManager, field, panel);
        return panel;
    }

    private TMP_Text AddText(Transform parent, string name, string field)
    {
        TMP_Text text = AddRect(parent, name).gameObject.AddComponent<TMP_Text>();
        Set(uiManager, field, text);
        return text;
    }

    private Button AddButton(Transform parent, string name, string label, string field, float x = 0f)
    {
        Button button = AddRect(parent, name, new Vector2(x, 0f), new Vector2(200f, 80f)).gameObject.AddComponent<Button>();
        AddRect(button.transform, "Label").gameObject.AddComponent<TMP_Text>().text = label;
        Set(uiManager, field, button);
        return button;
    }

    private static RectTransform AddRect(Transform parent, string name, Vector2 position = default, Vector2 size = default)
    {
        RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent);
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        return rect;
    }
}
