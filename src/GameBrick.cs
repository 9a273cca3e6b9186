/*
 * Models one square tile with four edge values and draws it as four triangles meeting at the
 * centre, each filled with the brush its edge value picks, with the numbers drawn on top as an
 * option. The selection outline is checked against the game the brick was built with, while the
 * numbers option is read through its host board, so a brick must be on a board before it is drawn.
 */
using System;
using System.Drawing;


namespace TetravexCE {
	public class GameBrick {

		public enum EdgeType {
			/// <summary>
			/// Values 0 through 9 index the ten brushes in _edgeFillers, so the two must stay the
			/// same length.
			/// </summary>
			Start = Type0, Type0 = 0, Type1 = 1, Type2 = 2, Type3 = 3, Type4 = 4, Type5 = 5, Type6 = 6, Type7 = 7, Type8 = 8, Type9 = 9, Max = Type9
		}

		public GameBoard hostBoard = null;

		private EdgeType _l, _r, _t, _b;
		private GameState _game;

		static private Brush[] _edgeFillers = new Brush[] { 
			new SolidBrush(Color.Red), 
			new SolidBrush(Color.Green),
			new SolidBrush(Color.Blue),
			new SolidBrush(Color.Magenta),
			new SolidBrush(Color.Yellow),
			new SolidBrush(Color.Lime),
			new SolidBrush(Color.MediumAquamarine),
			new SolidBrush(Color.MediumPurple),
			new SolidBrush(Color.Navy),
			new SolidBrush(Color.Orange),
		};
		static Pen _outline = new Pen(Color.Black);
		static Pen _sel_outline = new Pen(Color.White) { Width = 3.0f };

		public GameBrick(GameState gm,  EdgeType l, EdgeType r, EdgeType t, EdgeType b) {
			_l = l;
			_r = r;
			_t = t;
			_b = b;

			_game = gm;
		}

		public GameBrick(GameState gm, Random rnd) {
			_l = genEdge(rnd);
			_r = genEdge(rnd);
			_t = genEdge(rnd);
			_b = genEdge(rnd);

			_game = gm;
		}

		static StringFormat _fmt = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
		static Font _font = new Font(FontFamily.GenericSerif, 8.0f, FontStyle.Bold);
		static Brush _fw = new SolidBrush(Color.White), _fb = new SolidBrush(Color.Black);

		private static EdgeType genEdge(Random rnd) {
			// Random.Next excludes its upper bound, hence Max + 1 so that 9 can be drawn.
			return (EdgeType)rnd.Next((int)EdgeType.Start, (int)EdgeType.Max + 1);
		}

		public EdgeType edgeLeft { get { return _l; } set { _l = value; } }
		public EdgeType edgeRight { get { return _r; } set { _r = value; } }
		public EdgeType edgeTop { get { return _t; } set { _t = value; } }
		public EdgeType edgeBottom { get { return _b; } set { _b = value; } }

		public void render(Graphics g, Rectangle r) {
			Point pTL = new Point(r.Left, r.Top);
			Point pTR = new Point(r.Right, r.Top);
			Point pLB = new Point(r.Left, r.Bottom);
			Point pRB = new Point(r.Right, r.Bottom);
			
			int midX = (r.Left+r.Right)>>1;
			int midY = (r.Top+r.Bottom)>>1;
			Point pC = new Point(midX, midY);

			Point[]	lft = { pTL, pLB, pC },
					rght = { pTR, pRB, pC },
					top = { pTL, pTR, pC },
					btm = { pLB, pRB, pC };

			g.FillPolygon(_edgeFillers[(int)_l], lft);
			g.FillPolygon(_edgeFillers[(int)_r], rght);
			g.FillPolygon(_edgeFillers[(int)_t], top);
			g.FillPolygon(_edgeFillers[(int)_b], btm);

			Pen op = this == _game.selectedBrick ? _sel_outline : _outline;
			g.DrawRectangle(op, r);
			// One polyline draws both diagonals: top-left to bottom-right, up to top-right, then
			// down to bottom-left.
			g.DrawLines(op, new Point[] { pTL, pRB, pTR, pLB });

			if(hostBoard.game.drawNumbers) {
				// Left and right labels fill the outer thirds at full height, and top and bottom
				// fill the upper and lower halves, so each number centres in its own triangle.
				rendLbl(g, _l, r.Left, r.Top, r.Width/3, r.Height);
				rendLbl(g, _r, r.Right - r.Width/3, r.Top, r.Width/3, r.Height);
				rendLbl(g, _t, r.Left, r.Top, r.Width, r.Height/2);
				rendLbl(g, _b, r.Left, midY, r.Width, r.Height/2);
			}
		}

		private void rendLbl(Graphics g, EdgeType type, int x, int y, int w, int h) {
			String strType = ((int)type).ToString();
			RectangleF strR = new RectangleF(x, y, w, h);
			RectangleF strR1 = new RectangleF(x+1, y+1, w, h);
			// The black copy, one pixel down and right, goes first so the white text stays
			// readable on any edge colour.
			g.DrawString(strType, _font, _fb, strR1, _fmt);
			g.DrawString(strType, _font, _fw, strR, _fmt);
		}
	}
}
