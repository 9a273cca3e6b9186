/*
 * Entry point; runs the main form until it is closed.
 */
using System;
using System.Windows.Forms;

namespace TetravexCE {
	static class Program {
		[MTAThread]
		static void Main() {
			Application.Run(new TetraForm());
		}
	}
}
