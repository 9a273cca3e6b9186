/*
 * Each test gets a fresh Driver, opens the form, drives it through menus and cell clicks, then
 * checks the game state, menu check marks, stored settings and the message-box text the driver
 * recorded. fill skips play by moving every source brick to the same cell of the destination board
 * and then calling performTimer(7); the win tests pump messages until the form has put a new
 * GameState in place. Dispose closes the form and deletes the config file so the next test starts
 * from defaults.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;

namespace TetravexCE.Tests {
	/// <summary>
	/// One test for each job of the game, driven through a shown TetraForm.
	/// </summary>
	public class FormTests : IDisposable {
		Driver d = new Driver();

		public void Dispose() {
			d.Dispose();
		}

		/// <summary>
		/// True only when every cell is null.
		/// </summary>
		static bool empty(GameBoard b) {
			for(int y = 0; y < b.dims.Height; y++)
				for(int x = 0; x < b.dims.Width; x++)
					if(b[y, x] != null)
						return false;
			return true;
		}

		/// <summary>
		/// Lays every brick on the white half as it stands and puts 7 seconds on the clock.
		/// </summary>
		GameState fill() {
			GameState gm = d.game;
			for(int y = 0; y < gm.dims.Height; y++) {
				for(int x = 0; x < gm.dims.Width; x++) {
					// The int indexer takes row then column, while Point takes column then row.
					gm.dstBoard[y, x] = gm.srcBoard[y, x];
					gm.srcBoard[new Point(x, y)] = null;
				}
			}
			gm.performTimer(7);
			return gm;
		}

		[Fact]
		public void startOpensA3x3GameWithAnEmptyWhiteHalf() {
			d.open();
			Assert.Equal(new Size(3, 3), d.game.dims);
			Assert.True(d.item("3x3").Checked);
			Assert.True(empty(d.game.dstBoard));
			Assert.True(d.game.srcBoard.isFull());
		}

		[Fact]
		public void clicksMoveBricksAndTheWhiteHalfRefusesMismatches() {
			d.open();
			GameState gm = d.game;
			// The three bricks of the top source row.
			GameBrick a = gm.srcBoard[0, 0], b = gm.srcBoard[0, 1], c = gm.srcBoard[0, 2];
			d.clickCell(true, 0, 0);
			Assert.Same(a, gm.selectedBrick);
			d.clickCell(false, 0, 0);
			Assert.Same(a, gm.dstBoard[0, 0]);
			Assert.Null(gm.srcBoard[0, 0]);
			Assert.Null(gm.selectedBrick);

			// Edge values wrap at 10, so b's left edge always differs from a's right edge and the
			// white half refuses b next to a.
			b.edgeLeft = (GameBrick.EdgeType)(((int)a.edgeRight + 1) % 10);
			d.clickCell(true, 1, 0);
			d.clickCell(false, 1, 0);
			// A refused drop leaves the brick where it was and still selected.
			Assert.Null(gm.dstBoard[0, 1]);
			Assert.Same(b, gm.srcBoard[0, 1]);
			Assert.Same(b, gm.selectedBrick);

			d.clickCell(true, 2, 0);
			Assert.Same(c, gm.selectedBrick);
			// c's right edge no longer matches b, yet c moves to the empty source cell next to b,
			// so the source half lays bricks without checking edges.
			c.edgeRight = (GameBrick.EdgeType)(((int)b.edgeLeft + 1) % 10);
			d.clickCell(true, 0, 0);
			Assert.Same(c, gm.srcBoard[0, 0]);
			Assert.Null(gm.srcBoard[0, 2]);
			Assert.Null(gm.selectedBrick);
		}

		[Fact]
		public void clickJustInsideACellMarksTheBrickDrawnThere() {
			d.open();
			d.click("6x6");
			// One pixel inside the last cell of the top row on a 6x6 board, where cell sizes come
			// from integer division.
			d.clickAt(d.cellPoint(true, 5, 0, 1, 10));
			Assert.Same(d.game.srcBoard[0, 5], d.game.selectedBrick);
		}

		[Fact]
		public void aFullWhiteHalfWinsStoresTheTimeAndStartsANewGame() {
			d.open();
			GameState gm = fill();
			string time = gm.duration;
			// The form swaps in a new GameState after the win has been handled.
			d.pump(() => d.game != gm);
			// With no stored time, the win box is followed by the best-time box, in that order.
			Assert.Equal(new[] { "You win!: Your time: " + time, "Victory: Your time was best!" }, d.boxes);
			Assert.Equal(time, d.settings["score_3x3"]);
			Assert.Equal(gm.dims, d.game.dims);
			Assert.True(empty(d.game.dstBoard));
		}

		[Theory]
		[InlineData("1", false)]
		[InlineData("1000", true)]
		public void aWinReplacesOnlyALongerStoredTime(string stored, bool best) {
			d.open();
			d.settings["score_3x3"] = stored;
			GameState gm = fill();
			string time = gm.duration;
			d.pump(() => d.game != gm);
			Assert.Equal(best ? time : stored, d.settings["score_3x3"]);
			Assert.Equal(best, d.boxes.Contains("Victory: Your time was best!"));
		}

		[Fact]
		public void newGameStartsAFreshGameOfTheSameSize() {
			d.open();
			d.click("4x4");
			GameState gm = d.game;
			d.clickCell(true, 0, 0);
			// A brick is on the white half, so New must clear it.
			d.clickCell(false, 0, 0);
			d.click("New");
			Assert.NotSame(gm, d.game);
			Assert.Equal(new Size(4, 4), d.game.dims);
			Assert.True(empty(d.game.dstBoard));
			Assert.True(d.game.srcBoard.isFull());
		}

		[Fact]
		public void sizeItemsStartAGameOfThatSizeUnlessItIsInPlay() {
			d.open();
			d.click("5x5");
			GameState gm = d.game;
			Assert.Equal(new Size(5, 5), gm.dims);
			// Exactly one size item is checked.
			Assert.Equal(new[] { "5x5" }, d.item("Size").MenuItems.Cast<MenuItem>().Where(m => m.Checked).Select(m => m.Text));
			// Clicking the size already in play keeps the same GameState.
			d.click("5x5");
			Assert.Same(gm, d.game);
		}

		[Fact]
		public void viewItemsToggleTheFlagsAndANewGameTakesThem() {
			d.open();
			// Both options start on; the click turns numbers off on the running game at once,
			// without a new game.
			d.click("Show numbers");
			Assert.False(d.item("Show numbers").Checked);
			Assert.False(d.game.drawNumbers);
			Assert.True(d.game.drawIcons);
			d.click("Show icons");
			Assert.False(d.item("Show icons").Checked);
			Assert.False(d.game.drawIcons);
			d.click("New");
			Assert.False(d.game.drawNumbers);
			Assert.False(d.game.drawIcons);
		}

		[Fact]
		public void theTimerItemPausesAndResumes() {
			d.open();
			GameState gm = d.game;
			// The timer item is found by its "[" prefix.
			d.click("[");
			string time = gm.duration;
			// While paused the clock does not move, the source board is not painted in that pale
			// yellow at its top-left corner, and clicks select nothing.
			gm.performTimer(5);
			Assert.Equal(time, gm.duration);
			using(Bitmap bmp = new Bitmap(d.area.Width, d.area.Height)) {
				d.area.DrawToBitmap(bmp, d.area.ClientRectangle);
				Rectangle src = d.boardRect(true);
				Assert.NotEqual(Color.FromArgb(255, 255, 159).ToArgb(), bmp.GetPixel(src.Left, src.Top).ToArgb());
			}
			d.clickCell(true, 0, 0);
			Assert.Null(gm.selectedBrick);
			d.click("[");
			gm.performTimer(5);
			Assert.NotEqual(time, gm.duration);
			d.clickCell(true, 0, 0);
			Assert.Same(gm.srcBoard[0, 0], gm.selectedBrick);
		}

		[Fact]
		public void bestTimesListsEachStoredTime() {
			d.open();
			// The first click comes before any time is stored.
			d.click("Best times...");
			d.settings["score_3x3"] = "7";
			d.settings["score_4x4"] = "20";
			d.click("Best times...");
			// Each entry is "size: time" followed by a newline, 3x3 before 4x4.
			Assert.Equal(new[] { "Best times: No best times registered yet", "Best times: 3x3: 7\n4x4: 20\n" }, d.boxes);
		}

		[Fact]
		public void quitWritesTheSettingsThatTheNextFormReads() {
			d.open();
			d.click("Show numbers");
			d.settings["score_3x3"] = "7";
			d.click("Quit");
			d.pump(() => d.form.IsDisposed);
			Assert.True(File.Exists(Driver.cfgPath));
			// The same Driver opens a second form, which reads the file Quit wrote.
			d.open();
			Assert.False(d.item("Show numbers").Checked);
			Assert.False(d.game.drawNumbers);
			Assert.True(d.item("Show icons").Checked);
			Assert.Equal("7", d.settings["score_3x3"]);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void onlyFalseTurnsAnOptionOffAndABadFileKeepsTheDefaults(bool readable) {
			SerializableDictionary<string, string> cfg = new SerializableDictionary<string, string>();
			cfg["view_icons"] = "false";
			using(StreamWriter w = new StreamWriter(Driver.cfgPath)) {
				if(readable)
					new XmlSerializer(cfg.GetType()).Serialize(w, cfg);
				else
					w.Write("<dictionary><item>");
			}
			d.open();
			Assert.True(d.item("Show icons").Checked);
			Assert.True(d.item("Show numbers").Checked);
			if(readable)
				return;
			// Even after a bad file, a changed option is saved on Quit and read back.
			d.click("Show numbers");
			d.click("Quit");
			d.pump(() => d.form.IsDisposed);
			d.open();
			Assert.False(d.item("Show numbers").Checked);
		}

		[Fact]
		public void helpItemsShowHowToPlayAndTheVersion() {
			d.open();
			d.click("How to play...");
			d.click("About...");
			Assert.StartsWith("How to play: Your goal", d.boxes[0]);
			// The version is shown with two parts, followed by a newline.
			Assert.StartsWith("About Tetravex.NET: version: " + typeof(TetraForm).Assembly.GetName().Version.ToString(2) + "\n", d.boxes[1]);
		}
	}
}
