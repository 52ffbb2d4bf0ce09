/*
 * A base form that adds a close button anchored top-right and lets the user drag the window by any
 * part of its client area. Subclasses can set Moveable or Closeable to false to stop dragging, or
 * to stop Exit from closing the form. A window with MaximizeBox off is put back to Normal whenever
 * it becomes maximized.
 */
using System;
using System.Windows.Forms;
using winboingo.Properties;

namespace winboingo
{
	public class DraviniaForm : Form
	{
		protected bool Moveable = true;
		protected bool Closeable = true;
		protected readonly NonClientButton Exit;
		protected DraviniaForm()
		{
			this.Exit = new NonClientButton(Resources.Close_Normal, Resources.Close_Mouseover, Resources.Close_Depressed);
			SuspendLayout();
			Exit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			Exit.Click += (e, o) => { if (Closeable) Close(); };
			Controls.Add(Exit);
			ResumeLayout(false);
			PerformLayout();
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			if (!MaximizeBox && WindowState == FormWindowState.Maximized) WindowState = FormWindowState.Normal;

			base.OnSizeChanged(e);
		}

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case (int)WindowMessages.WM_NCHITTEST:
					base.WndProc(ref m);
					// Windows moves a window when the user drags the area it reports as title bar,
					// so reporting client hits as TitleBar makes the whole body draggable.
					if (m.Result.ToInt32() == (int)HitTest.Client && Moveable)
						m.Result = (IntPtr)HitTest.TitleBar;
					break;
				// A double-click on the non-client area is dropped without going to base, so it
				// cannot maximize or restore the window, including on the client area reported as
				// title bar.
				case (int)WindowMessages.WM_NCLBUTTONDBLCLK:
					break;
				default:
					base.WndProc(ref m);

					break;
			}
		}

		private enum HitTest
		{
			Bottom = 15,

			BottomLeft = 16,

			BottomRight = 17,

			TitleBar = 2,

			Client = 1,

			CloseButton = 20,

			GrowBox = 4,

			Left = 10,

			Menu = 5,

			MaximizeButton = 9,

			MinimizeButton = 8,

			Nowhere = 0,

			Right = 11,

			SystemMenu = 3,

			Top = 12,

			TopLeft = 13,

			TopRight = 14,

			Transparent = -1
		}

		private enum WindowMessages
		{
			WM_NCHITTEST = 0x84,

			WM_NCLBUTTONDBLCLK = 0xa3
		}
	}
}
