using System;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Prirotra.Shared;

/// <summary>
/// One row of an InventoryWindow, as the mod's fill function describes it.
/// </summary>
internal class WindowEntry
{
    public Sprite Icon;
    public string Name;
    public string Description;
    public EntryState State;
}

/// <summary>
/// A button in the game's inventory that opens a window: a title over a scrolling list of rows.
/// Both are made anew for each InventoryGui, since a new world brings a new one.
/// </summary>
internal class InventoryWindow
{
    private const float RowHeight = 48f;
    private const float TextLeft = 52f; // Right of the icon.

    private static readonly Vector2 TopLeft = new Vector2(0f, 1f);
    private static readonly Vector2 Middle = new Vector2(0.5f, 0.5f);
    // A missing entry's icon is faint, so what is found stands out.
    private static readonly Color Dimmed = new Color(1f, 1f, 1f, 0.3f);

    private readonly string _modName;
    private readonly string _title;
    private readonly string _tooltip;
    private readonly Func<Sprite> _icon;
    private readonly Func<List<WindowEntry>, string> _fill;

    private GameObject _window;
    private Text _titleText;
    private RectTransform _rows;

    public InventoryWindow(string modName, string title, string tooltip, Func<Sprite> icon,
                           Func<List<WindowEntry>, string> fill)
    {
        _modName = modName;
        _title = title;
        _tooltip = tooltip;
        _icon = icon;
        _fill = fill;
    }

    public void Create(InventoryGui gui, ManualLogSource log)
    {
        // Whatever an earlier GUI had went with it.
        _window = null;
        RectTransform root = gui.m_inventoryRoot;
        if (root == null)
        {
            log.LogError("The inventory has no root; the " + _title + " window is not added.");
            return;
        }

        RectTransform button = NewRect(_modName, root, Vector2.one, Vector2.one, new Vector2(-8f, -8f), new Vector2(40f, 40f));
        button.gameObject.AddComponent<Image>().sprite = _icon();
        button.gameObject.AddComponent<Button>().onClick.AddListener(Toggle);
        button.gameObject.AddComponent<UITooltip>().m_text = _tooltip;

        RectTransform window = NewRect(_modName + "Window", root, Middle, Middle, Vector2.zero, new Vector2(440f, 560f));
        _window = window.gameObject;
        _window.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.85f);
        _titleText = NewText(NewRect("Title", window, TopLeft, Vector2.one, new Vector2(0f, -8f), new Vector2(0f, 32f)), 24, _title);
        _titleText.alignment = TextAnchor.UpperCenter;

        RectTransform viewport = NewRect("Viewport", window, Vector2.zero, Vector2.one, new Vector2(-8f, -48f), new Vector2(-16f, -56f));
        viewport.gameObject.AddComponent<RectMask2D>();
        _rows = NewRect("Rows", viewport, TopLeft, Vector2.one, Vector2.zero, Vector2.zero);
        ScrollRect scroll = _window.AddComponent<ScrollRect>();
        scroll.viewport = viewport;
        scroll.content = _rows;
        scroll.horizontal = false;

        _window.SetActive(false);
    }

    public void Close()
    {
        if (_window != null)
            _window.SetActive(false);
    }

    /// <summary>Closes the window on Escape, and says whether it did.</summary>
    public bool HandleEscape()
    {
        if (_window == null || !_window.activeSelf || !Input.GetKeyDown(KeyCode.Escape))
            return false;

        Close();
        return true;
    }

    private void Toggle()
    {
        if (_window.activeSelf)
            Close();
        else
            Open();
    }

    private void Open()
    {
        // Made anew each time, so the rows show the world as it is now.
        foreach (Transform row in _rows)
            Object.Destroy(row.gameObject);

        var entries = new List<WindowEntry>();
        _titleText.text = _fill(entries);
        for (int i = 0; i < entries.Count; i++)
            AddRow(entries[i], i);

        _rows.sizeDelta = new Vector2(0f, entries.Count * RowHeight);
        _window.SetActive(true);
    }

    private void AddRow(WindowEntry entry, int index)
    {
        RectTransform row = NewRect("Row", _rows, TopLeft, Vector2.one, new Vector2(0f, -index * RowHeight), new Vector2(0f, RowHeight));

        // A hidden entry gives away nothing but that it is there.
        bool hidden = entry.State == EntryState.Hidden;
        if (!hidden)
        {
            Image icon = NewRect("Icon", row, TopLeft, TopLeft, new Vector2(4f, -4f), new Vector2(40f, 40f)).gameObject.AddComponent<Image>();
            icon.sprite = entry.Icon;
            icon.color = entry.State == EntryState.Missing ? Dimmed : Color.white;
        }

        NewText(NewRect("Name", row, TopLeft, Vector2.one, new Vector2(0f, -2f), new Vector2(-TextLeft, 22f)), 16, hidden ? "?" : entry.Name);
        if (!hidden)
            NewText(NewRect("Description", row, Vector2.zero, Vector2.one, new Vector2(0f, -24f), new Vector2(-TextLeft, -24f)), 12, entry.Description);
    }

    // Anchored between two points of its parent, its pivot on the upper one, then moved and sized.
    private static RectTransform NewRect(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax,
                                         Vector2 position, Vector2 size)
    {
        var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent, false);
        rect.anchorMin = anchorMin;
        rect.anchorMax = anchorMax;
        rect.pivot = anchorMax;
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        return rect;
    }

    private static Text NewText(RectTransform rect, int fontSize, string text)
    {
        Text label = rect.gameObject.AddComponent<Text>();
        label.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        label.fontSize = fontSize;
        label.color = Color.white; // Over the dark backdrop.
        label.text = text;
        return label;
    }
}
