// Replacement for the NativeUI menu library: only the members that the mod calls. A menu is printed
// on standard output instead of drawn, and is worked with the Up, Down, Enter and Back keys.
using GTA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace NativeUI
{
    public class UIMenuItem
    {
        public UIMenuItem(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public delegate void ItemSelectEvent(UIMenu sender, UIMenuItem selectedItem, int index);

    public class UIMenu
    {
        private readonly string title;
        private readonly string subtitle;
        private readonly List<UIMenuItem> items = new List<UIMenuItem>();
        private int selection;
        private bool shown;

        public UIMenu(string title, string subtitle)
        {
            this.title = title;
            this.subtitle = subtitle;
        }

        public bool Visible { get; set; }
        public event ItemSelectEvent OnItemSelect;

        public void AddItem(UIMenuItem item)
        {
            items.Add(item);
        }

        /// <summary>
        /// Prints the menu when it opens or its highlight moves, and acts on the key pressed in this frame.
        /// </summary>
        internal void Process()
        {
            if (Visible && shown)
            {
                if (Game.IsKeyPressed(Keys.Back))
                {
                    Visible = false;
                    Console.WriteLine("[menu] " + title + " closed");
                }
                else if (Game.IsKeyPressed(Keys.Enter))
                {
                    OnItemSelect?.Invoke(this, items[selection], selection);
                }
                else if (Game.IsKeyPressed(Keys.Up) || Game.IsKeyPressed(Keys.Down))
                {
                    selection = (selection + (Game.IsKeyPressed(Keys.Up) ? items.Count - 1 : 1)) % items.Count;
                    shown = false;
                }
            }
            if (Visible && !shown)
            {
                Console.WriteLine("[menu] " + title + " - " + subtitle);
                Console.WriteLine(string.Join(Environment.NewLine, items.Select((item, i) => (i == selection ? "  > " : "    ") + item.Text)));
            }
            shown = Visible;
        }
    }

    public class MenuPool
    {
        private readonly List<UIMenu> menus = new List<UIMenu>();

        public void Add(UIMenu menu)
        {
            menus.Add(menu);
        }

        public void ProcessMenus()
        {
            foreach (var menu in menus)
            {
                menu.Process();
            }
        }

        public bool IsAnyMenuOpen()
        {
            return menus.Any(menu => menu.Visible);
        }
    }
}
