/*
 * Holds one puzzle round. It fills a source board with bricks whose neighbouring edges match,
 * shuffles that board, adds up the time that passes while the game is not paused, and splits the
 * drawing area between the target and source boards. render records the rectangle it drew into,
 * and clickedBoard later uses that rectangle to decide which board a point falls on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TetravexCE {
	public class GameState {

		public GameBrick		selectedBrick = null;
		public bool				drawNumbers;
		public bool				drawIcons;
		public bool				paused						= false;

		Rectangle				_lastRect;
		readonly Size			_dims;
		GameBoard				_srcBoard;
		GameBoard				_dstBoard;
		static Random			_rnd						= new Random();
		/// <summary>
		/// Adds up every elapsed value passed to performTimer while the game is not paused;
		/// duration cuts the total down to a whole number.
		/// </summary>
		double					_elapsed					= 0.0f;

		public          GameState(Size sz, bool drawNumbersp, bool drawIconsp) {
			Cursor.Current      = Cursors.WaitCursor;
			this.drawNumbers    = drawNumbersp;
			this.drawIcons      = drawIconsp;
			_dims               = sz;
			_srcBoard           = new GameBoard(this, sz, new SolidBrush(Color.FromArgb(255, 255, 159)));
			_dstBoard           = new GameBoard(this, sz, null);
			for (int y = 0; y < sz.Height; ++y)
				for (int x = 0; x < sz.Width; ++x)
					_srcBoard[y, x] = new GameBrick(this, _rnd);
			// Each pair of side-by-side bricks gets one shared random edge. For a width of 3, x
			// runs over 0 and 1, which gives two shared edges per row.
			for (int y = 0; y < sz.Height; ++y) {
				for (int x = 0; x < sz.Width - 1; ++x) {
					GameBrick.EdgeType er = genEdge();
					_srcBoard[y, x + 0].edgeRight   = er;
					_srcBoard[y, x + 1].edgeLeft    = er;
				}
			}
			// Each pair of stacked bricks gets one shared edge in the same way, so every edge
			// matches before the shuffle.
			for (int x = 0; x < sz.Width; ++x) {
				for (int y = 0; y < sz.Height - 1; ++y) {
					GameBrick.EdgeType eb = genEdge();
					_srcBoard[y + 0, x].edgeBottom  = eb;
					_srcBoard[y + 1, x].edgeTop     = eb;
				}
			}
			// The shuffle must come after all edges are set, so the matching arrangement exists
			// but is hidden.
			_srcBoard.shuffle(_rnd);
			Cursor.Current      = Cursors.Default;
		}

		public void performTimer(double elapsed) {
			if (!paused)
				_elapsed += elapsed;			
		}

		/// <summary>
		/// The cast truncates the total, so 12.9 becomes "12".
		/// </summary>
		public string duration		{ get { return ((int) _elapsed).ToString(); } }

		public GameBoard srcBoard	{ get { return _srcBoard; } }
		public GameBoard dstBoard	{ get { return _dstBoard; } }

		public GameBoard clickedBoard(Point pt) {
			// Must mirror the split in render, which stores _lastRect; before the first render
			// _lastRect is empty and every click maps to the target board.
			if (_lastRect.Width > _lastRect.Height) {
				if (pt.X >= _lastRect.Width / 2)	return _srcBoard;
				else								return _dstBoard;
			}
			else {
				if (pt.Y >= _lastRect.Height / 2)	return _srcBoard;
				else								return _dstBoard;
			}
		}

		public Size dims			{ get { return _dims; } }

		public void render(Graphics g, Rectangle r) {
			_lastRect = r;
			if (!paused) {
				// The target board goes on the left or top and the source board on the right or
				// bottom. With an odd width such as 101, both halves are 50 wide and the last
				// pixel column stays unused.
				if (r.Width > r.Height) {
					_dstBoard.render(g, new Rectangle(r.Left,               r.Top, r.Width / 2, r.Height));
					_srcBoard.render(g, new Rectangle(r.Left + r.Width / 2, r.Top, r.Width / 2, r.Height));
				}
				else {
					_dstBoard.render(g, new Rectangle(r.Left, r.Top,                 r.Width,  r.Height / 2));
					_srcBoard.render(g, new Rectangle(r.Left, r.Top + r.Height / 2,  r.Width,  r.Height / 2));
				}
			}
			else {
				// While paused, the boards are not drawn at all, so the layout stays hidden.
				using (Font f = new Font(FontFamily.GenericSansSerif, 14.0f, FontStyle.Italic)) {
					using (SolidBrush b = new SolidBrush(Color.Blue)) {
						using (StringFormat sf = new StringFormat()) {
							sf.Alignment        = StringAlignment.Center;
							sf.LineAlignment    = StringAlignment.Center;
							g.DrawString("< paused >", f, b, new RectangleF(r.X, r.Y, r.Width, r.Height), sf);
						}
					}
				}
			}
		}

		static GameBrick.EdgeType genEdge() {
			// Random.Next leaves out its upper bound, so the +1 lets Max be chosen too.
			return (GameBrick.EdgeType) _rnd.Next((int) GameBrick.EdgeType.Start, (int) GameBrick.EdgeType.Max + 1);
		}
	}
}
