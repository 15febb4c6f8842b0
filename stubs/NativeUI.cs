// Stand-in for the NativeUI menu library: menus kept in memory and worked from the keys the game
// host reports (Up/Down move the highlight, Enter selects, Back closes). Drawing is a print: the
// menu when it opens, the highlighted item when it moves.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GTA;

namespace NativeUI
{
	public delegate void IndexChangedEvent(UIMenu sender, int newIndex);
	public delegate void ItemSelectEvent(UIMenu sender, UIMenuItem selectedItem, int index);

	public class UIMenuItem
	{
		private readonly string text;
		private readonly string description;

		public UIMenuItem(string text, string description)
		{
			this.text = text;
			this.description = description;
		}

		public override string ToString() => description == "" ? text : text + " [" + description + "]";
	}

	public class UIMenu
	{
		private readonly List<UIMenuItem> items = new List<UIMenuItem>();
		private readonly string title;
		private readonly string subtitle;
		private bool visible;
		internal int Index;

		public UIMenu(string title, string subtitle)
		{
			this.title = title;
			this.subtitle = subtitle;
		}

		public event IndexChangedEvent OnIndexChange;
		public event ItemSelectEvent OnItemSelect;

		public bool Visible
		{
			get => visible;
			set
			{
				if (value && !visible)
				{
					Console.WriteLine("menu: " + title + " - " + subtitle);
					for (int i = 0; i < items.Count; i++)
					{
						Console.WriteLine((i == Index ? "  > " : "    ") + i + " " + items[i]);
					}
				}
				visible = value;
			}
		}

		public void AddItem(UIMenuItem item) => items.Add(item);

		/// <summary>The highlight stays where it was.</summary>
		public void Clear() => items.Clear();

		internal void Process()
		{
			if (Game.IsKeyPressed(Keys.Up) || Game.IsKeyPressed(Keys.Down))
			{
				Index = (Index + (Game.IsKeyPressed(Keys.Up) ? items.Count - 1 : 1)) % items.Count;
				Console.WriteLine("menu: > " + Index + " " + items[Index]);
				OnIndexChange?.Invoke(this, Index);
			}
			else if (Game.IsKeyPressed(Keys.Enter))
			{
				OnItemSelect?.Invoke(this, items[Index], Index);
			}
			else if (Game.IsKeyPressed(Keys.Back))
			{
				Visible = false;
			}
		}
	}

	public class MenuPool
	{
		private readonly List<UIMenu> menus = new List<UIMenu>();

		public void Add(UIMenu menu) => menus.Add(menu);
		public void RefreshIndex() => menus.ForEach(menu => menu.Index = 0);
		public bool IsAnyMenuOpen() => menus.Exists(menu => menu.Visible);
		public void CloseAllMenus() => menus.ForEach(menu => menu.Visible = false);

		/// <summary>
		/// Handles keys only for the menus open at this moment and draws nothing; the library's
		/// ProcessMenus also draws every visible menu on screen on each call, while this stub
		/// prints only when a menu opens or its highlight moves.
		/// </summary>
		public void ProcessMenus()
		{
			foreach (UIMenu menu in menus.FindAll(menu => menu.Visible))
			{
				menu.Process();
			}
		}
	}
}
