/*
 * Tests GameBoard, GameState and SerializableDictionary without a form: edge matching in
 * checkRestrictions, findIndex, the board split used by clickedBoard, that a new game can be
 * solved, and XML round trips. Each test gets a new 3x3 GameState with both draw flags on, and
 * brick builds bricks from integer edges in the order left, right, top, bottom.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace TetravexCE.Tests {
	/// <summary>
	/// The rules that the jobs rest on.
	/// </summary>
	public class RuleTests {
		GameState gm = new GameState(new Size(3, 3), true, true);

		GameBrick brick(int l, int r, int t, int b) {
			return new GameBrick(gm, (GameBrick.EdgeType)l, (GameBrick.EdgeType)r, (GameBrick.EdgeType)t, (GameBrick.EdgeType)b);
		}

		[Fact]
		public void checkRestrictionsMatchesEachSide() {
			GameBoard b = gm.dstBoard;
			GameBrick x = brick(1, 2, 3, 4);
			// Indexers take row then column: the left neighbour's right edge 1 meets x's left 1,
			// the right neighbour's left 2 meets x's right 2, and the same holds for top 3 and
			// bottom 4.
			b[1, 0] = brick(0, 1, 0, 0);
			b[1, 2] = brick(2, 0, 0, 0);
			b[0, 1] = brick(0, 0, 0, 3);
			b[2, 1] = brick(0, 0, 4, 0);
			Assert.True(b.checkRestrictions(new Point(1, 1), x));
			// Points are column then row; swapping each neighbour in turn for an all-9 brick must
			// break the match, then it is put back.
			foreach(Point p in new[] { new Point(0, 1), new Point(2, 1), new Point(1, 0), new Point(1, 2) }) {
				GameBrick n = b[p];
				b[p] = brick(9, 9, 9, 9);
				Assert.False(b.checkRestrictions(new Point(1, 1), x));
				b[p] = n;
			}
		}

		[Fact]
		public void checkRestrictionsLooksOnlyInsideTheGridAndSkipsTheBrickItself() {
			GameBoard b = gm.dstBoard;
			GameBrick x = brick(1, 2, 3, 4);
			// The destination board starts empty, and empty or off-grid neighbours never fail.
			Assert.True(b.checkRestrictions(new Point(0, 0), x));
			Assert.True(b.checkRestrictions(new Point(2, 2), x));
			b[1, 0] = brick(9, 9, 9, 9);
			// Row 1, column 0 is diagonal to column 2, row 0, so it is not checked.
			Assert.True(b.checkRestrictions(new Point(2, 0), x));
			b[0, 2] = brick(9, 9, 9, 9);
			b[new Point(0, 1)] = null;
			Assert.True(b.checkRestrictions(new Point(0, 1), x));
			b[new Point(2, 0)] = null;
			b[0, 0] = x;
			// x sits at column 0, row 0 and is ignored as a neighbour of itself; otherwise its
			// right edge 2 would fail against its own left edge 1.
			Assert.True(b.checkRestrictions(new Point(1, 0), x));
			Assert.True(b.checkRestrictions(new Point(0, 1), x));
		}

		[Fact]
		public void findIndexGivesColumnAndRowAndThrowsForABrickNotOnTheBoard() {
			// srcBoard[2, 1] is row 2, column 1, so findIndex gives column 1, row 2.
			Assert.Equal(new Point(1, 2), gm.srcBoard.findIndex(gm.srcBoard[2, 1]));
			Assert.ThrowsAny<Exception>(() => gm.dstBoard.findIndex(gm.srcBoard[0, 0]));
		}

		[Theory]
		[InlineData(200, 100, 99, 50, 100, 50)]
		[InlineData(100, 200, 50, 99, 50, 100)]
		public void clickedBoardSplitsTheWindowAsRenderDoes(int w, int h, int dstX, int dstY, int srcX, int srcY) {
			using(Bitmap bmp = new Bitmap(w, h))
				using(Graphics g = Graphics.FromImage(bmp))
					gm.render(g, new Rectangle(0, 0, w, h));
			Assert.Same(gm.dstBoard, gm.clickedBoard(new Point(dstX, dstY)));
			Assert.Same(gm.srcBoard, gm.clickedBoard(new Point(srcX, srcY)));
		}

		[Fact]
		public void aNewGameCanBeLaidOutWithEveryEdgeMatching() {
			GameState small = new GameState(new Size(2, 2), true, true);
			List<GameBrick> bricks = new List<GameBrick> { small.srcBoard[0, 0], small.srcBoard[0, 1], small.srcBoard[1, 0], small.srcBoard[1, 1] };
			bool solved = false;
			// 24 is the number of orders of 4 bricks; k is read as mixed-radix digits, each
			// picking from the bricks still left, so every order is tried exactly once without
			// rotating any brick.
			for(int n = 0; n < 24; n++) {
				List<GameBrick> left = new List<GameBrick>(bricks);
				bool fits = true;
				for(int i = 0, k = n; i < 4; i++) {
					GameBrick gb = left[k % left.Count];
					k /= left.Count;
					left.Remove(gb);
					small.dstBoard[i / 2, i % 2] = gb;
				}
				for(int i = 0; i < 4; i++)
					fits &= small.dstBoard.checkRestrictions(new Point(i % 2, i / 2), small.dstBoard[i / 2, i % 2]);
				solved |= fits;
			}
			Assert.True(solved);
		}

		[Theory]
		[InlineData(0)]
		[InlineData(2)]
		public void serializableDictionaryReadsBackWhatItWrote(int count) {
			SerializableDictionary<string, string> dict = new SerializableDictionary<string, string>();
			for(int i = 0; i < count; i++)
				dict["score_" + i] = i.ToString();
			XmlSerializer ser = new XmlSerializer(dict.GetType());
			StringWriter w = new StringWriter();
			ser.Serialize(w, dict);
			Assert.Equal(dict, (SerializableDictionary<string, string>)ser.Deserialize(new StringReader(w.ToString())));
		}
	}
}
