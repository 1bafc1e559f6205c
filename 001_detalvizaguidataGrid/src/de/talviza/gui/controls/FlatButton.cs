/*
 * Draws a button that is flat until the mouse is over it or presses it, and can act as a toggle
 * that keeps its pressed look while checked. OnPaint draws the resting state, and the mouse
 * handlers draw hover and press states directly through CreateGraphics. Every path centres Image
 * through drawImage. A toggle flips its state and raises Click on mouse down; a plain button
 * raises Click on mouse up.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace de.talviza.gui.controls
{
	/// <summary>
	/// Summary description for FlatButton.
	/// </summary>
	public class FlatButton : Button
	{
		/*
		MEMBERS
		*/
		private bool toggleButton;
		private bool toggleButtonChecked;

		public FlatButton(bool toggleButton)
		{
			this.toggleButton = toggleButton;
		}

		/*
		GET / SET
		*/
		public bool ToggleButtonChecked
		{
			get
			{
				return toggleButtonChecked;
			}
			set
			{
				// For a plain button the value is ignored, so ToggleButtonChecked stays false.
				if (toggleButton)
				{
					toggleButtonChecked = value;
					Refresh();
				}
			}
		}

		/*
		EVENTS
		*/
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			if (toggleButton && toggleButtonChecked)
			{
				ControlPaint.DrawButton(g, 0, 0, Width, Height, ButtonState.Checked);
				// An offset of (-1,-1) shifts the image one pixel right and down, so it looks
				// pressed. For example, a width of 24 and an image width of 16 gives x = 5 instead
				// of 4.
				drawImage(g, new Size(-1, -1));
			}
			else
			{            
				using (Brush brush = new SolidBrush(BackColor)) g.FillRectangle(brush, 0, 0, this.ClientSize.Width, this.ClientSize.Height);
				drawImage(g, new Size(0, 0));
			}
		}
        
		protected override void OnMouseEnter(EventArgs e)
		{
			// A checked toggle keeps its pressed drawing, so hovering does not redraw it.
			if (toggleButton && toggleButtonChecked)
				return;

			Graphics g = this.CreateGraphics();
			ControlPaint.DrawButton(g, 0, 0, Width, Height, ButtonState.Flat);
			drawImage(g, new Size(-1, -1));
			g.Dispose();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			if (toggleButton && toggleButtonChecked)
				return;

			Graphics g = this.CreateGraphics();
			using (Brush brush = new SolidBrush(BackColor)) g.FillRectangle(brush, 0, 0, this.ClientSize.Width, this.ClientSize.Height);
			drawImage(g, new Size(0, 0));
			g.Dispose();
		}
    
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (toggleButton)
			{
				// The state flips before PerformClick, so Click handlers read the new
				// ToggleButtonChecked.
				toggleButtonChecked = !toggleButtonChecked;

				// perform click, if left button
				if (e.Button == MouseButtons.Left)     
					PerformClick();
			}

			Graphics g = this.CreateGraphics();
			if (!toggleButton || toggleButtonChecked)
				ControlPaint.DrawButton(g, 0, 0, Width, Height, ButtonState.Checked);
			else
				ControlPaint.DrawButton(g, 0, 0, Width, Height, ButtonState.Flat);
			drawImage(g, new Size(-1, -1));
			g.Dispose();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// A toggle already raised Click on mouse down, and its look follows its checked state.
			if (toggleButton) return;

			Graphics g = this.CreateGraphics();
			ControlPaint.DrawButton(g, 0, 0, Width, Height, ButtonState.Flat);
			drawImage(g, new Size(0, 0));
			g.Dispose();

			// perform click, if left button released above the button
			if (this.ClientRectangle.Contains(this.PointToClient(Control.MousePosition)) && e.Button == MouseButtons.Left)
				PerformClick();
		}

		/*
		METHODS
		*/
		private void drawImage(Graphics g, Size offset)
		{
			if (Image != null)
			{
				int x = (this.ClientSize.Width - this.Image.Size.Width) / 2 - offset.Width;
				int y = (this.ClientSize.Height - this.Image.Size.Height) / 2 - offset.Height;
				g.DrawImage(this.Image, x, y);
			}
		}
	}
}
