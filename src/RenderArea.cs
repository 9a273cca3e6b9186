/*
 * A double-buffered control. Each paint lets the Rendering subscribers draw into an off-screen
 * bitmap, which is then copied to the screen in one step.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TetravexCE {

	public delegate void RenderAreaRenderEvent(RenderArea sender, Graphics g);

	public class RenderArea : UserControl {

		public event RenderAreaRenderEvent Rendering;

		Bitmap				_backBuffer = null;

		protected override void OnPaint(PaintEventArgs e) {
			if (_backBuffer == null)
				_backBuffer = new Bitmap(ClientSize.Width, ClientSize.Height);
			using (Graphics g = Graphics.FromImage(_backBuffer)) {
				if (Rendering != null)
					Rendering(this, g);
			}
			e.Graphics.DrawImage(_backBuffer, 0, 0);
		}

		/// <summary>
		/// Left empty so the background is not erased before the buffer is copied, which would
		/// cause flicker.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent) {}

		protected override void OnResize(EventArgs e) {
			if (_backBuffer != null) {
				_backBuffer.Dispose();
				_backBuffer = null;
			}
			base.OnResize(e);
		}

		protected override void Dispose(bool disposing) {
			if (disposing && _backBuffer != null)
				_backBuffer.Dispose();
			base.Dispose(disposing);
		}
	}
}
