using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FenraNo.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenraNo.Tests
{
	/// <summary>
	/// Drives a view as the user would: shown in a form, painted, clicked and typed at through
	/// the control's own handlers.
	/// </summary>
	public static class Ui
	{
		public static Form Show(Control view, int width, int height)
		{
			Form form = new Form();
			form.ClientSize = new Size(width, height);
			view.Dock = DockStyle.Fill;
			form.Controls.Add(view);
			form.Show();
			Application.DoEvents();
			return form;
		}

		public static Bitmap Paint(Control view)
		{
			Bitmap bitmap = new Bitmap(view.ClientSize.Width, view.ClientSize.Height);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(view.BackColor);
				Call(view, "OnPaint", new PaintEventArgs(g, view.ClientRectangle));
			}
			return bitmap;
		}

		/// <summary>
		/// Whether anything but the background was drawn inside r.
		/// </summary>
		public static bool Inked(Bitmap bitmap, Rectangle r, Color background)
		{
			for (int x = r.Left; x < r.Right; x++)
				for (int y = r.Top; y < r.Bottom; y++)
					if (bitmap.GetPixel(x, y).ToArgb() != background.ToArgb())
						return true;
			return false;
		}

		public static void Click(Control view, Point p, MouseButtons button = MouseButtons.Left, int clicks = 1)
		{
			MouseEventArgs e = new MouseEventArgs(button, clicks, p.X, p.Y, 0);
			Call(view, "OnMouseDown", e);
			Call(view, "OnMouseUp", e);
		}

		public static void Click(Control view, int x, int y, MouseButtons button = MouseButtons.Left)
		{
			Click(view, new Point(x, y), button);
		}

		/// <summary>
		/// Presses and releases a key; modifiers in keyData are held for both.
		/// </summary>
		public static void Key(Control view, Keys keyData)
		{
			Call(view, "OnKeyDown", new KeyEventArgs(keyData));
			Call(view, "OnKeyUp", new KeyEventArgs(keyData));
		}

		public static void Call(object target, string method, params object[] args)
		{
			try
			{
				target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
					null, args.Select(a => a.GetType()).ToArray(), null).Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		public static T Get<T>(object target, string field)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (info != null)
					return (T)info.GetValue(target);
			}
			throw new MissingFieldException(field);
		}

		/// <summary>
		/// Shows the header menu that a right click at x opens, runs whileOpen while it is up,
		/// then closes it.
		/// </summary>
		public static void RightClickHeader(Control view, int x, Action<ContextMenu> whileOpen)
		{
			ContextMenu menu = Get<ContextMenu>(view, "headerMenu");
			EventHandler popup = (s, e) => view.BeginInvoke(new MethodInvoker(() =>
			{
				try
				{
					whileOpen(menu);
				}
				finally
				{
					// Mono runs the menu in a loop of its own until it is hidden.
					typeof(ContextMenu).GetMethod("Hide", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(menu, null);
				}
			}));
			menu.Popup += popup;
			Click(view, x, 5, MouseButtons.Right);
			menu.Popup -= popup;
		}

		/// <summary>
		/// A tree of three top-level nodes A, B and C, each with two children, the first of
		/// which has two children of its own: A, A1, A1a, A1b, A2, B, ...
		/// </summary>
		public static SampleTree Tree()
		{
			SampleTree tree = new SampleTree();
			foreach (string top in new string[] { "A", "B", "C" })
			{
				TreeListNode node = tree.Add(tree.Root, top, top + " one", top + " two");
				for (int i = 1; i <= 2; i++)
				{
					TreeListNode child = tree.Add(node, top + i, "x", "y");
					if (i == 1)
					{
						tree.Add(child, top + i + "a", "x", "y");
						tree.Add(child, top + i + "b", "x", "y");
					}
				}
			}
			return tree;
		}

		public static T View<T>(SampleTree tree) where T : TreeListView, new()
		{
			T view = new T();
			foreach (string text in new string[] { "Name", "First", "Second" })
				view.Columns.Add(new ToggleColumnHeader { Text = text, Width = 100 });
			tree.Attach(view);
			return view;
		}

		public static TreeListNode Node(SampleTree tree, string text)
		{
			return tree.Rows(false).Single(n => n.Text == text);
		}

		/// <summary>
		/// A point inside the rectangle that the last paint recorded for node in the named
		/// table (nodeRowRects or pmRects).
		/// </summary>
		public static Point At(TreeListView view, TreeListNode node, string table = "nodeRowRects")
		{
			System.Collections.Specialized.ListDictionary rects = Get<System.Collections.Specialized.ListDictionary>(view, table);
			foreach (System.Collections.DictionaryEntry entry in rects)
			{
				if (entry.Value == node)
				{
					Rectangle r = (Rectangle)entry.Key;
					return new Point(r.Left + r.Width / 2, r.Top + r.Height / 2);
				}
			}
			throw new ArgumentException(node.Text + " is not drawn");
		}
	}
}
