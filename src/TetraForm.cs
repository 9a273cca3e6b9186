/*
 * Main window of the game: it hosts a full-size drawing area that paints the current GameState,
 * turns left clicks into selecting and moving bricks, and polls a half-second timer that advances
 * the clock and detects a win. Settings and best times share one string dictionary, read from an
 * XML file beside the executable at start-up and written back when the form closes. Choosing a
 * size or New replaces the GameState, and the menu checks for numbers and icons are copied into
 * each new state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;

namespace TetravexCE {
	public class TetraForm : System.Windows.Forms.Form {
		[DllImport("CoreDll.dll")]
		private static extern void MessageBeep(int code);	// from CoreDll

		/// <summary>
		/// Sounds the system beep through the native CoreDll call; any exception, such as the
		/// library being absent, is swallowed so a refused move never stops the game.
		/// </summary>
		public static void failureBeep() {
			try {
				MessageBeep(-1); // Simple Beep
			} catch (Exception) {}
		}

		/// <summary>
		/// Holds view_numbers, view_icons and score_WxH entries with best times.
		/// </summary>
		SerializableDictionary<String, String> _settings = new SerializableDictionary<string,string>();
		
		/// <summary>
		/// Конструктор класса
		/// </summary>
		public TetraForm() {
			InitializeComponent();
			_rarea = new RenderArea();
			_rarea.Parent = this;
			_rarea.Dock = DockStyle.Fill;

			_rarea.Rendering += delegate(RenderArea s, Graphics g) {
				g.FillRectangle(_bgFiller, 0, 0, _rarea.Width, _rarea.Height);
				_gmState.render(g, _rarea.ClientRectangle);
			};

			// With no selection a click picks the brick under the cursor, or nothing on an empty
			// cell; with a selection, clicking a brick moves the selection to it and clicking an
			// empty cell tries to move the selected brick there.
			_rarea.MouseDown += delegate(object s, MouseEventArgs a) {
				if(a.Button != MouseButtons.Left)
					return;
				if(_gmState.paused)
					return;

				Point p = new Point(a.X, a.Y);				
				GameBoard b = _gmState.clickedBoard(p);
				Point pi = b.cellIndex(p);

				if(_gmState.selectedBrick == null) {
					_gmState.selectedBrick = b[pi];
				} else {
					GameBoard srcBrd = _gmState.selectedBrick.hostBoard;
					Point srcNdx = srcBrd.findIndex(_gmState.selectedBrick);

					GameBrick dstBrick = b[pi];
					if(dstBrick == null) {
						// попытка переноса
						srcBrd[srcNdx] = null;
						{
							// The source cell is cleared first and restored if the move is
							// refused; only the destination board enforces edge matching, so moves
							// onto any other board always succeed.
							if(b != _gmState.dstBoard || b.checkRestrictions(pi, _gmState.selectedBrick)) {
								b[pi] = _gmState.selectedBrick;
								_gmState.selectedBrick = null;
							} else {
								srcBrd[srcNdx] = _gmState.selectedBrick;
								failureBeep();
							}
						}
					} else {
						_gmState.selectedBrick = dstBrick;
					}
				}

				_rarea.Invalidate();
			};

			// CodeBase is a URI, so it is unescaped to a local path and its extension swapped,
			// giving the executable's name with .cfg beside it.
			String cfgPathStr = Assembly.GetExecutingAssembly().GetName().CodeBase;	// в формате URI
			Uri cfgPath = new Uri(cfgPathStr);
			_cfgPath = Path.ChangeExtension(Uri.UnescapeDataString(cfgPath.LocalPath), "cfg");
			// A missing or unreadable file leaves the empty dictionary and the menu defaults in
			// place.
			try {
				using(TextReader sr = new StreamReader(_cfgPath)) {
					XmlSerializer ser = new XmlSerializer(_settings.GetType());
					_settings = (SerializableDictionary<String, String>)ser.Deserialize(sr);
				}
			} catch(Exception) {}
			{
				String val;
				if(_settings.TryGetValue("view_icons", out val)) {
					// Values are written with bool.ToString, so anything other than False keeps
					// the option on.
					viewIconsMenuItem.Checked = val != "False";
				}
				if(_settings.TryGetValue("view_numbers", out val)) {
					viewNumbersMenuItem.Checked = val != "False";
				}
			}

			// default new game: 3x3
			this.szSelection_Click(szMenuItem3, null);
		}

		private void menuItemQuit_Click(object sender, EventArgs e) {
			this.Close();
		}

		private void menuItemAbout_Click(object sender, EventArgs e) {
			String vers = Assembly.GetExecutingAssembly().GetName().Version.ToString(2);
			MessageBox.Show("version: " + vers + "\n" +
							"http://www.puzzlemaker.example\n" +
							"Copyright©puzzlemaker 2009\n" +
							"License: freeware", "About Tetravex.NET");
		} // метод обработчика события: Пункт меню "О программе"

		private void szSelection_Click(object sender, EventArgs e) {
			foreach(MenuItem mi in szSubmenu.MenuItems)
				mi.Checked = mi == sender;

			String text = (sender as MenuItem).Text;
			// Reads the digits at positions 0 and 2 of text such as 3x3, so sizes must be single
			// digits; picking the size already in play keeps the current game.
			Size sz = new Size(int.Parse(text.Substring(0, 1)), int.Parse(text.Substring(2, 1)));
			if(_gmState == null || (_gmState != null && _gmState.dims != sz))
				_gmState = new GameState(sz, viewNumbersMenuItem.Checked, viewIconsMenuItem.Checked);
			// Re-arms the win check, which stops itself after a win.
			winCheckTimer.Enabled = true;

			this._rarea.Invalidate();
		}

		private GameState _gmState;
		private RenderArea _rarea;

		private static Brush _bgFiller = new SolidBrush(Color.White);
		private string _cfgPath;

		private void menuItemNewGame_Click(object sender, EventArgs e) {
			_gmState = new GameState(_gmState.dims, viewNumbersMenuItem.Checked, viewIconsMenuItem.Checked);
			winCheckTimer.Enabled = true;

			this._rarea.Invalidate();
		}

		private void TetraForm_Resize(object sender, EventArgs e) {
			if(_rarea != null)
				_rarea.Invalidate();
		}

		private void winCheckTimer_Tick(object sender, EventArgs e) {
			if(_gmState.dstBoard.isFull()) {
				this.winCheckTimer.Enabled = false;
				String duration = _gmState.duration;
				MessageBox.Show("Your time: " + duration, "You win!");

				// Key such as score_4x4; the new time replaces the stored one only if strictly
				// lower, both parsed as unsigned integers.
				String key = "score_" + _gmState.dims.Width.ToString() + "x" + _gmState.dims.Height.ToString();
				bool setNew = false;
				String oldTimeStr;
				if(_settings.TryGetValue(key, out oldTimeStr)) {
					ulong oldTime = ulong.Parse(oldTimeStr);
					ulong newTime = ulong.Parse(duration);
					setNew = oldTime > newTime;
				} else {
					setNew = true;
				}
				if(setNew) {
					_settings[key] = duration;
					MessageBox.Show("Your time was best!", "Victory");
				}
				// StartNewGame
				menuItemNewGame_Click(null, null);
			}

			// Advances the game clock by the interval in seconds, 0.5 with the 500 ms set in
			// InitializeComponent, then updates the menu label only when its text changes.
			_gmState.performTimer(this.winCheckTimer.Interval / 1000.0);
			String timerText = "[" + _gmState.duration + "]";
			if(timerText != timerCtrl.Text)
				timerCtrl.Text = timerText;
		}

		private void viewNumbersMenuItem_Click(object sender, EventArgs e) {
			viewNumbersMenuItem.Checked = !viewNumbersMenuItem.Checked;
			_gmState.drawNumbers = viewNumbersMenuItem.Checked;
			this._rarea.Invalidate();
		}

		private void viewIconsMenuItem_Click(object sender, EventArgs e) {
			viewIconsMenuItem.Checked = !viewIconsMenuItem.Checked;
			_gmState.drawIcons = viewIconsMenuItem.Checked;
			this._rarea.Invalidate();
		}

		private void TetraForm_Closed(object sender, EventArgs e) {
			// save config
			_settings["view_numbers"] = viewNumbersMenuItem.Checked.ToString();
			_settings["view_icons"] = viewIconsMenuItem.Checked.ToString();
			XmlSerializer ser = new XmlSerializer(_settings.GetType());
			TextWriter writer = new StreamWriter(_cfgPath);
			ser.Serialize(writer, _settings);
			writer.Close();
		}

		private void scoresMenuItem_Click(object sender, EventArgs e) {
			StringBuilder sb = new StringBuilder(400);
			foreach(var kvp in _settings) {
				if(kvp.Key.StartsWith("score_")) {
					// Strips the six-character score_ prefix, leaving the size such as 3x3.
					String size = kvp.Key.Remove(0, 6);
					sb.Append(size);
					sb.Append(": ");
					sb.Append(kvp.Value);
					sb.Append("\n");
				}
			}
			if(sb.Length == 0)
				sb.Append("No best times registered yet");
			MessageBox.Show(sb.ToString(), "Best times");
		}

		private void timerCtrl_Click(object sender, EventArgs e) {
			// Pausing also blocks board clicks, since the mouse handler returns early while
			// paused.
			_gmState.paused = !_gmState.paused;
			this._rarea.Invalidate();
		}

		private void helpRulzMenuItem_Click(object sender, EventArgs e) {
			MessageBox.Show("Your goal is to move all pieces to white half of the board. " +
				"On that half, pieces can be placed together only if their contiguous edges have the same color.", 
				"How to play");
		}

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItemQuit;
		private System.Windows.Forms.MenuItem szSubmenu;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem szMenuItem2;
		private System.Windows.Forms.MenuItem szMenuItem3;
		private System.Windows.Forms.MenuItem szMenuItem4;
		private System.Windows.Forms.MenuItem szMenuItem5;
		private System.Windows.Forms.MenuItem menuItemNewGame;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.Timer winCheckTimer;
		private System.Windows.Forms.MenuItem szMenuItem6;
		private System.Windows.Forms.MenuItem viewsMenuItem;
		private System.Windows.Forms.MenuItem viewNumbersMenuItem;
		private System.Windows.Forms.MenuItem viewIconsMenuItem;
		private System.Windows.Forms.MenuItem scoresMenuItem;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem timerCtrl;
		private System.Windows.Forms.MenuItem helpRulzMenuItem;

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The five size items share szSelection_Click, whose parsing depends on their NxN text.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TetraForm));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItemNewGame = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.scoresMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItemQuit = new System.Windows.Forms.MenuItem();
			this.szSubmenu = new System.Windows.Forms.MenuItem();
			this.szMenuItem6 = new System.Windows.Forms.MenuItem();
			this.szMenuItem5 = new System.Windows.Forms.MenuItem();
			this.szMenuItem4 = new System.Windows.Forms.MenuItem();
			this.szMenuItem3 = new System.Windows.Forms.MenuItem();
			this.szMenuItem2 = new System.Windows.Forms.MenuItem();
			this.viewsMenuItem = new System.Windows.Forms.MenuItem();
			this.viewNumbersMenuItem = new System.Windows.Forms.MenuItem();
			this.viewIconsMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.timerCtrl = new System.Windows.Forms.MenuItem();
			this.winCheckTimer = new System.Windows.Forms.Timer();
			this.helpRulzMenuItem = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.menuItem1);
			this.mainMenu.MenuItems.Add(this.szSubmenu);
			this.mainMenu.MenuItems.Add(this.viewsMenuItem);
			this.mainMenu.MenuItems.Add(this.menuItem2);
			this.mainMenu.MenuItems.Add(this.timerCtrl);
			// 
			// menuItem1
			// 
			this.menuItem1.MenuItems.Add(this.menuItemNewGame);
			this.menuItem1.MenuItems.Add(this.menuItem3);
			this.menuItem1.MenuItems.Add(this.scoresMenuItem);
			this.menuItem1.MenuItems.Add(this.menuItem4);
			this.menuItem1.MenuItems.Add(this.menuItemQuit);
			this.menuItem1.Text = "Game";
			// 
			// menuItemNewGame
			// 
			this.menuItemNewGame.Text = "New";
			this.menuItemNewGame.Click += new System.EventHandler(this.menuItemNewGame_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "-";
			// 
			// scoresMenuItem
			// 
			this.scoresMenuItem.Text = "Best times...";
			this.scoresMenuItem.Click += new System.EventHandler(this.scoresMenuItem_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Text = "-";
			// 
			// menuItemQuit
			// 
			this.menuItemQuit.Text = "Quit";
			this.menuItemQuit.Click += new System.EventHandler(this.menuItemQuit_Click);
			// 
			// szSubmenu
			// 
			this.szSubmenu.MenuItems.Add(this.szMenuItem6);
			this.szSubmenu.MenuItems.Add(this.szMenuItem5);
			this.szSubmenu.MenuItems.Add(this.szMenuItem4);
			this.szSubmenu.MenuItems.Add(this.szMenuItem3);
			this.szSubmenu.MenuItems.Add(this.szMenuItem2);
			this.szSubmenu.Text = "Size";
			// 
			// szMenuItem6
			// 
			this.szMenuItem6.Text = "6x6";
			this.szMenuItem6.Click += new System.EventHandler(this.szSelection_Click);
			// 
			// szMenuItem5
			// 
			this.szMenuItem5.Text = "5x5";
			this.szMenuItem5.Click += new System.EventHandler(this.szSelection_Click);
			// 
			// szMenuItem4
			// 
			this.szMenuItem4.Text = "4x4";
			this.szMenuItem4.Click += new System.EventHandler(this.szSelection_Click);
			// 
			// szMenuItem3
			// 
			this.szMenuItem3.Text = "3x3";
			this.szMenuItem3.Click += new System.EventHandler(this.szSelection_Click);
			// 
			// szMenuItem2
			// 
			this.szMenuItem2.Text = "2x2";
			this.szMenuItem2.Click += new System.EventHandler(this.szSelection_Click);
			// 
			// viewsMenuItem
			// 
			this.viewsMenuItem.MenuItems.Add(this.viewNumbersMenuItem);
			this.viewsMenuItem.MenuItems.Add(this.viewIconsMenuItem);
			this.viewsMenuItem.Text = "View";
			// 
			// viewNumbersMenuItem
			// 
			this.viewNumbersMenuItem.Checked = true;
			this.viewNumbersMenuItem.Text = "Show numbers";
			this.viewNumbersMenuItem.Click += new System.EventHandler(this.viewNumbersMenuItem_Click);
			// 
			// viewIconsMenuItem
			// 
			this.viewIconsMenuItem.Checked = true;
			this.viewIconsMenuItem.Text = "Show icons";
			this.viewIconsMenuItem.Click += new System.EventHandler(this.viewIconsMenuItem_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.MenuItems.Add(this.helpRulzMenuItem);
			this.menuItem2.MenuItems.Add(this.menuItem5);
			this.menuItem2.Text = "Help";
			// 
			// menuItem5
			// 
			this.menuItem5.Text = "About...";
			this.menuItem5.Click += new System.EventHandler(this.menuItemAbout_Click);
			// 
			// timerCtrl
			// 
			this.timerCtrl.Text = "[0]";
			this.timerCtrl.Click += new System.EventHandler(this.timerCtrl_Click);
			// 
			// winCheckTimer
			// 
			this.winCheckTimer.Enabled = true;
			this.winCheckTimer.Interval = 500;
			this.winCheckTimer.Tick += new System.EventHandler(this.winCheckTimer_Tick);
			// 
			// helpRulzMenuItem
			// 
			this.helpRulzMenuItem.Text = "How to play...";
			this.helpRulzMenuItem.Click += new System.EventHandler(this.helpRulzMenuItem_Click);
			// 
			// TetraForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu;
			this.Name = "TetraForm";
			this.Text = "Tetravex.NET";
			this.Closed += new System.EventHandler(this.TetraForm_Closed);
			this.Resize += new System.EventHandler(this.TetraForm_Resize);
			this.ResumeLayout(false);
		}
	}
}
