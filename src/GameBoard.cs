/*
 * Holds one rectangular grid of bricks stored row by row in a flat array, checks a brick's edges
 * against its occupied neighbours, and draws the grid into a rectangle. render saves that
 * rectangle so cellIndex can map a mouse position back to a cell, so render must run before any
 * hit test. Bricks stored through the indexers take this board as their host.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TetravexCE {
	public class GameBoard {
		public readonly GameState game;
		public GameBoard(GameState gm, Size sz, Brush bkgBrush) {
			game = gm;
			_bkgBrush = bkgBrush;
			_dims = sz;
			_bricks = new GameBrick[sz.Width * sz.Height];
		}

		public bool isFull() {
			foreach(GameBrick gb in _bricks)
				if(gb == null)
					return false;
			return true;
		}

		/// <summary>
		/// Returns false at the first occupied neighbour whose facing edge differs, for example a
		/// left edge of 4 beside a neighbour's right edge of 7. Border sides and the brick itself,
		/// when tested at its own cell, are skipped.
		/// </summary>
		public bool checkRestrictions(Point ndx, GameBrick brick) {
			if(ndx.X > 0) {
				GameBrick gb = this[ndx.Y, ndx.X-1];
				if(gb != null && gb != brick && gb.edgeRight != brick.edgeLeft)
					return false;
			}
			if(ndx.X < _dims.Width - 1) {
				GameBrick gb = this[ndx.Y, ndx.X+1];
				if(gb != null && gb != brick && gb.edgeLeft != brick.edgeRight)
					return false;
			}
			if(ndx.Y > 0) {
				GameBrick gb = this[ndx.Y-1, ndx.X];
				if(gb != null && gb != brick && gb.edgeBottom != brick.edgeTop)
					return false;
			}
			if(ndx.Y < _dims.Height - 1) {
				GameBrick gb = this[ndx.Y+1, ndx.X];
				if(gb != null && gb != brick && gb.edgeTop != brick.edgeBottom)
					return false;
			}
			return true;
		}


		private static Pen _emptyPen, _allowPen, _denyPen;
		static GameBoard() {
			_emptyPen = new Pen(Color.Black) { DashStyle = DashStyle.Dash };
			_allowPen = new Pen(Color.Green) { DashStyle = DashStyle.Dash };
			_denyPen = new Pen(Color.Red) { DashStyle = DashStyle.Dash };
		}

		Rectangle _lastRect;

		private readonly Size _dims;
		public Size dims {
			get { return _dims; }
		}

		GameBrick[] _bricks;
		/// <summary>
		/// Cell (row, col) sits at index Width*row + col, so on a 3-wide board row 1, col 2 is
		/// index 5.
		/// </summary>
		public GameBrick this[int row, int col] {
			get { return _bricks[_dims.Width*row + col]; }
			set { value.hostBoard = this; _bricks[_dims.Width*row + col] = value; }
		}
		public GameBrick this[Point p] {
			get { return _bricks[_dims.Width * p.Y + p.X]; }
			set { if(value != null) value.hostBoard = this; _bricks[_dims.Width * p.Y + p.X] = value; }
		}

		public Point findIndex(GameBrick brick) {
			for(int i = 0; i < _bricks.Length; i++) {
				if(_bricks[i] == brick) {
					return new Point(i % _dims.Width, i / _dims.Width);
				}
			}
			throw new Exception();
		}

		Brush _bkgBrush;

		public void render(Graphics g, Rectangle r) {
			if(_bkgBrush != null)
				g.FillRectangle(_bkgBrush, r);

			_lastRect = r;

			// Each cell gets an equal share of the area less one pixel and is inset one pixel per
			// side, so 241 pixels over 3 columns gives 80-pixel cells drawn 78 wide.
			int szW = (r.Width - 1)/_dims.Width, szH = (r.Height - 1)/_dims.Height;

			for(int i = 0; i < _bricks.Length; i++) {
				GameBrick brick = _bricks[i];				
				int col = i % dims.Width, row = i/dims.Width;
				Rectangle r1 = new Rectangle(1 + r.Left + col*szW, 1 + r.Top + row*szH, szW-2, szH-2);
				if(brick != null) {
					brick.render(g, r1);
				} else {
					// Empty cells are outlined green or red for whether the selected brick fits
					// there, except on the source board or when nothing is selected.
					if(game.selectedBrick == null || this == game.srcBoard) {
						g.DrawRectangle(_emptyPen, r1);
					} else {
						bool b = checkRestrictions(new Point(col, row), game.selectedBrick);
						Pen p = b ? _allowPen : _denyPen;
						if(game.drawIcons) {
							// Each resource read makes a new bitmap, so it is disposed once drawn.
							if(!b)
								using(Bitmap icon = Properties.Resources.Disabled)
									g.DrawImage(icon, r1.Left+1, r1.Top+1);
							else
								using(Bitmap icon = Properties.Resources.Enabled)
									g.DrawImage(icon, r1.Left+1, r1.Top+1);
						}
						g.DrawRectangle(p, r1);
					}
				}
			}
		}
		public Point cellIndex(Point mousePos) {
			// Uses the rectangle saved by the last render. Min catches the spare pixels past the
			// last full cell: with 80-pixel cells, an offset of 240 gives 3, which becomes column
			// 2.
			int szW = (_lastRect.Width - 1)/_dims.Width, szH = (_lastRect.Height - 1)/_dims.Height;
			int col = (mousePos.X - _lastRect.Left)/szW;
			int row = (mousePos.Y - _lastRect.Top)/szH;
			return new Point(Math.Min(col, _dims.Width-1), Math.Min(row, _dims.Height-1));
		}

		/// <summary>
		/// Takes bricks at random from a copy, empty slots included, and fills the new array from
		/// the last index down, so every slot is filled exactly once.
		/// </summary>
		public void shuffle(Random rnd) {
			List<GameBrick> l = new List<GameBrick>(_bricks);
			_bricks = new GameBrick[_dims.Width * _dims.Height];
			int ni;
			while(l.Count > 0) {
				ni = rnd.Next(0, l.Count);
				_bricks[l.Count - 1] = l[ni];
				l.RemoveAt(ni);
			}
		}
	}
}
