/*
 * Test helper that opens a TetraForm, reaches its private game state, render area and settings by
 * reflection, and feeds it menu clicks and mouse-downs as a user would. A 50 ms Windows Forms
 * timer, started in the constructor, closes every other open form and records its caption and
 * private msgbox_text, so modal message boxes neither block a test nor go unchecked. Each action
 * ends in render, which repaints the area and pumps messages so paint and timer work finish before
 * the next assertion. The config file beside the assembly is deleted on construction and disposal,
 * and tests run one at a time because they share that file and Application.OpenForms.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TetravexCE.Tests {
	/// <summary>
	/// Drives a shown TetraForm as a user would: menu clicks, left clicks on the render area, and
	/// message boxes closed from a timer, their "caption: text" kept in boxes.
	/// </summary>
	public class Driver : IDisposable {
		/// <summary>
		/// CodeBase is a URI, so it is turned into a local path before its extension is swapped for
		/// "cfg".
		/// </summary>
		public static readonly string cfgPath = Path.ChangeExtension(new Uri(typeof(TetraForm).Assembly.CodeBase).LocalPath, "cfg");
		public readonly List<string> boxes = new List<string>();
		public TetraForm form;
		Timer _closer = new Timer() { Interval = 50 };

		public Driver() {
			File.Delete(cfgPath);
			_closer.Tick += delegate {
				// The open forms are copied first because Close removes entries from
				// Application.OpenForms while the loop runs.
				foreach(Form f in Application.OpenForms.Cast<Form>().ToList()) {
					if(f is TetraForm)
						continue;
					boxes.Add(f.Text + ": " + field(f, "msgbox_text"));
					f.Close();
				}
			};
			_closer.Start();
		}

		public void open() {
			form = new TetraForm();
			form.Show();
			render();
		}

		public static object field(object o, string name) {
			// If no private instance field has this name, GetField returns null and GetValue
			// throws.
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		public GameState game { get { return (GameState)field(form, "_gmState"); } }
		public RenderArea area { get { return (RenderArea)field(form, "_rarea"); } }
		public Dictionary<string, string> settings { get { return (Dictionary<string, string>)field(form, "_settings"); } }

		public MenuItem item(string text) {
			// Depth-first search over the whole menu tree, returning the first match; "[" matches
			// any item whose text starts with "[".
			Stack<MenuItem> todo = new Stack<MenuItem>();
			foreach(MenuItem mi in form.Menu.MenuItems)
				todo.Push(mi);
			while(todo.Count > 0) {
				MenuItem mi = todo.Pop();
				if(mi.Text == text || (text == "[" && mi.Text.StartsWith("[")))
					return mi;
				foreach(MenuItem sub in mi.MenuItems)
					todo.Push(sub);
			}
			throw new ArgumentException(text);
		}

		public void click(string text) {
			item(text).PerformClick();
			render();
		}

		public void render() {
			area.Refresh();
			Application.DoEvents();
		}

		/// <summary>
		/// The rectangle that GameState.render gives to a board.
		/// </summary>
		public Rectangle boardRect(bool src) {
			Rectangle r = area.ClientRectangle;
			// Wider than tall splits into left and right halves with the source board on the
			// right, otherwise top and bottom with it below; for 200x100 the source rectangle is
			// (100, 0, 100, 100).
			if(r.Width > r.Height)
				return new Rectangle(src ? r.Width / 2 : 0, 0, r.Width / 2, r.Height);
			return new Rectangle(0, src ? r.Height / 2 : 0, r.Width, r.Height / 2);
		}

		/// <summary>
		/// The point dx, dy pixels inside the cell that GameBoard.render draws at (col, row).
		/// </summary>
		public Point cellPoint(bool src, int col, int row, int dx, int dy) {
			Rectangle r = boardRect(src);
			// One pixel is taken off before dividing; a 100x100 board of 3x3 gives cells of 99 / 3
			// = 33, so column 1 starts at x = 1 + 33 = 34.
			int szW = (r.Width - 1) / game.dims.Width, szH = (r.Height - 1) / game.dims.Height;
			return new Point(r.Left + 1 + col * szW + dx, r.Top + 1 + row * szH + dy);
		}

		public void clickAt(Point p) {
			// OnMouseDown is protected, so it is invoked by reflection to run the area's mouse
			// handlers without a real pointer.
			typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(area, new object[] { new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0) });
			render();
		}

		public void clickCell(bool src, int col, int row) {
			clickAt(cellPoint(src, col, row, 10, 10));
		}

		public void pump(Func<bool> until) {
			Stopwatch sw = Stopwatch.StartNew();
			// Gives up silently after 10 seconds, so callers assert the condition afterwards.
			while(!until() && sw.ElapsedMilliseconds < 10000) {
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		public void Dispose() {
			_closer.Dispose();
			if(form != null) {
				form.Close();
				// Waits for the close to be processed so the next Driver or open sees no leftover
				// form.
				pump(() => form.IsDisposed);
			}
			File.Delete(cfgPath);
		}
	}
}
