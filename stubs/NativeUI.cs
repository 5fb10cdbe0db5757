// A stand-in for NativeUI, drawn to the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GTA;

namespace NativeUI;

public class UIMenu
{
    private readonly List<UIMenuItem> _items = new List<UIMenuItem>();
    private readonly string _heading;
    private string _banner, _drawn;
    private bool _visible;
    internal int Index;

    public UIMenu(string title, string subtitle) => _heading = title + "\n" + subtitle;

    // A menu is drawn anew when it opens.
    public bool Visible
    {
        get => _visible;
        set
        {
            _drawn = value ? _drawn : null;
            _visible = value;
        }
    }

    public void SetBannerType(string path) => _banner = path;

    public void AddItem(UIMenuItem item) => _items.Add(item);

    internal void Process()
    {
        if (!Visible)
            return;

        if (Game.IsKeyPressed(Keys.Back))
            Visible = false;
        else if (Game.IsKeyPressed(Keys.Up))
            Index = (Index + _items.Count - 1) % _items.Count;
        else if (Game.IsKeyPressed(Keys.Down))
            Index = (Index + 1) % _items.Count;
        else if (Game.IsKeyPressed(Keys.Enter) && _items[Index].Enabled)
            _items[Index].Activate(this);

        string text = $"[{Path.GetFileName(_banner)}] {_heading}\n"
            + string.Concat(_items.Select((item, i) => (i == Index ? "> " : "  ") + item + "\n")) + _items[Index].Description;

        // Prints only when the menu text changes, unlike NativeUI, which draws an open menu on
        // screen every frame.
        if (Visible && text != _drawn)
            Console.WriteLine(_drawn = text);
    }
}

public class MenuPool
{
    private readonly List<UIMenu> _menus = new List<UIMenu>();

    public void Add(UIMenu menu) => _menus.Add(menu);

    public void ProcessMenus() => _menus.ForEach(menu => menu.Process());

    public bool IsAnyMenuOpen() => _menus.Exists(menu => menu.Visible);

    public void CloseAllMenus() => _menus.ForEach(menu => menu.Visible = false);

    public void RefreshIndex() => _menus.ForEach(menu => menu.Index = 0);
}

public class UIMenuItem
{
    private BadgeStyle _leftBadge;
    internal readonly string Description;

    public UIMenuItem(string text, string description = "")
    {
        Text = text;
        Description = description;
    }

    public enum BadgeStyle
    {
        None, Mask
    }

    public string Text;
    public bool Enabled = true;

    public event Action<UIMenu, UIMenuItem> Activated;

    public void SetLeftBadge(BadgeStyle badge) => _leftBadge = badge;

    internal virtual void Activate(UIMenu menu) => Activated?.Invoke(menu, this);

    public override string ToString() => Text + (_leftBadge > 0 ? $" <{_leftBadge}>" : "") + (Enabled ? "" : " (disabled)");
}

public class UIMenuCheckboxItem : UIMenuItem
{
    public UIMenuCheckboxItem(string text, bool check, string description) : base(text, description) => Checked = check;

    public bool Checked;

    public event Action<UIMenuCheckboxItem, bool> CheckboxEvent;

    internal override void Activate(UIMenu menu) => CheckboxEvent?.Invoke(this, Checked = !Checked);

    public override string ToString() => (Checked ? "[x] " : "[ ] ") + base.ToString();
}

public static class Sprite
{
    // A banner is drawn from a file.
    public static string WriteFileFromResources(Assembly assembly, string fullResourceName)
    {
        string path = Path.GetTempPath() + fullResourceName;

        using (Stream file = File.Create(path))
            assembly.GetManifestResourceStream(fullResourceName).CopyTo(file);

        return path;
    }
}
