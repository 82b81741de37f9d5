// Stand-in for the NativeUI menu library: menus driven by the frontend controls, shown as text on
// standard output at the end of each frame in which they were processed. Not the real library.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using GTA;

namespace NativeUI
{
    public delegate void ItemSelectEvent(UIMenu sender, UIMenuItem selectedItem, int index);
    public delegate void ItemCheckboxEvent(UIMenu sender, UIMenuCheckboxItem checkboxItem, bool Checked);

    public class MenuPool
    {
        readonly List<UIMenu> menus = new List<UIMenu>();
        bool processed;
        string shown = "";

        public MenuPool() { Host.FrameEnd += Draw; }

        public void Add(UIMenu menu) => menus.Add(menu);

        /// <summary>Adds an item with this text to parent, bound to a new child menu, and returns the child.</summary>
        public UIMenu AddSubMenu(UIMenu parent, string text, string description)
        {
            var item = new UIMenuItem(text, description);
            var child = new UIMenu(parent.Title, text) { ParentMenu = parent };
            parent.AddItem(item);
            parent.Children[item] = child;
            Add(child);
            return child;
        }

        public void RefreshIndex() { foreach (UIMenu menu in menus) menu.RefreshIndex(); }

        public bool IsAnyMenuOpen() => menus.Any(m => m.Visible);

        public void ProcessMenus()
        {
            processed = true;
            menus.FirstOrDefault(m => m.Visible)?.ProcessControls();
        }

        /// <summary>
        /// Unlike NativeUI, which draws the open menu on screen every frame, this prints the first
        /// visible menu only in frames where ProcessMenus ran, and only when its text differs from
        /// the last print. So a menu that stays the same prints once, and "Menu closed." is printed
        /// once when no menu is visible.
        /// </summary>
        void Draw()
        {
            if (!processed) return;
            processed = false;
            string text = menus.FirstOrDefault(m => m.Visible)?.ToString() ?? "";
            if (text == shown) return;
            Console.WriteLine(text == "" ? "Menu closed." : text);
            shown = text;
        }
    }

    public class UIResText
    {
        public string Caption { get; set; }
    }

    public class Sprite
    {
        /// <summary>
        /// Position and size are dropped here, so this sprite only names a texture. NativeUI draws
        /// the texture at that position and size.
        /// </summary>
        public Sprite(string textureDict, string textureName, Point position, Size size)
        {
            TextureDict = textureDict;
            TextureName = textureName;
        }

        public string TextureDict { get; }
        public string TextureName { get; }
    }

    public class UIMenuItem
    {
        public UIMenuItem(string text) : this(text, "") { }
        public UIMenuItem(string text, string description) { Text = text; Description = description; }

        public string Text { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class UIMenuCheckboxItem : UIMenuItem
    {
        public UIMenuCheckboxItem(string text, bool check, string description) : base(text, description) { Checked = check; }

        public bool Checked { get; set; }
    }

    public class UIMenu
    {
        internal readonly Dictionary<UIMenuItem, UIMenu> Children = new Dictionary<UIMenuItem, UIMenu>();
        internal UIMenu ParentMenu;
        Sprite banner;
        int index;

        public UIMenu(string title, string subtitle)
        {
            Title = title;
            Subtitle = new UIResText { Caption = subtitle };
        }

        public string Title { get; }
        public UIResText Subtitle { get; }
        public bool Visible { get; set; }
        public List<UIMenuItem> MenuItems { get; } = new List<UIMenuItem>();
        public bool FormatDescriptions { get; set; } = true;

        public event ItemSelectEvent OnItemSelect;
        public event ItemCheckboxEvent OnCheckboxChange;

        public void AddItem(UIMenuItem item) => MenuItems.Add(item);
        public void RemoveItemAt(int index) => MenuItems.RemoveAt(index);
        public void RefreshIndex() { index = 0; }
        public void SetBannerType(Sprite spriteBanner) { banner = spriteBanner; }

        internal void ProcessControls()
        {
            int count = MenuItems.Count;
            if (Game.IsControlJustPressed(0, GTA.Control.FrontendCancel))
            {
                Visible = false;
                if (ParentMenu != null) ParentMenu.Visible = true;
            }
            else if (count == 0) return;
            else if (Game.IsControlJustPressed(0, GTA.Control.FrontendUp)) index = (Math.Min(index, count - 1) + count - 1) % count;
            else if (Game.IsControlJustPressed(0, GTA.Control.FrontendDown)) index = (Math.Min(index, count - 1) + 1) % count;
            else if (Game.IsControlJustPressed(0, GTA.Control.FrontendAccept))
            {
                int selected = Math.Min(index, count - 1);
                UIMenuItem item = MenuItems[selected];
                if (!item.Enabled) return;
                if (item is UIMenuCheckboxItem checkbox)
                {
                    checkbox.Checked = !checkbox.Checked;
                    OnCheckboxChange?.Invoke(this, checkbox, checkbox.Checked);
                    return;
                }
                OnItemSelect?.Invoke(this, item, selected);
                if (Children.TryGetValue(item, out UIMenu child))
                {
                    Visible = false;
                    child.Visible = true;
                }
            }
        }

        public override string ToString()
        {
            var text = new StringBuilder("Menu: " + Subtitle.Caption + (banner != null ? " [banner " + banner.TextureName + "]" : ""));
            int selected = Math.Min(index, MenuItems.Count - 1);
            for (int i = 0; i < MenuItems.Count; i++)
            {
                UIMenuItem item = MenuItems[i];
                text.Append(Environment.NewLine + (i == selected ? " > " : "   ") +
                    (item is UIMenuCheckboxItem box ? (box.Checked ? "[x] " : "[ ] ") : "") + item.Text +
                    (item.Enabled ? "" : " (disabled)") + (Children.ContainsKey(item) ? " >>" : ""));
            }
            if (selected >= 0 && !string.IsNullOrEmpty(MenuItems[selected].Description))
                text.Append(Environment.NewLine + "   Description: " + MenuItems[selected].Description.Replace("\n", Environment.NewLine + "      "));
            return text.ToString();
        }
    }
}
