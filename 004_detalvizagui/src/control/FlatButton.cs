/*
 * A WinForms button painted flat: it shows a border on hover and a pressed look on mouse down. An
 * optional toggle mode keeps it drawn pressed while checked. Outside OnPaint the mouse handlers
 * draw directly with CreateGraphics. Every drawing path uses drawImage and drawText with an offset
 * of zero or minus one pixel. Clicks are raised through PerformClick, and the FlatButton mouse
 * events are raised after drawing.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace de.talviza.gui.control
{
	public class FlatButton : System.Windows.Forms.Button
	{
		public event MouseEventHandler FlatButtonMouseDown;
		public event MouseEventHandler FlatButtonMouseUp;
		/// <summary>
		/// toggleButtonChecked changes only while toggleButton is true, through toggle, the setter
		/// or a left mouse-down.
		/// </summary>
		private bool toggleButton, toggleButtonChecked;

		public FlatButton() : this (false)
		{
		}
		
		public FlatButton(bool toggleButton)
		{
			this.toggleButton = toggleButton;
		}
		
		public void toggle()
		{
			if ( toggleButton ) {
				this.toggleButtonChecked = !this.toggleButtonChecked;
				Refresh();
			}
		}

		[Browsable(false)]
		public bool ToggleButtonChecked
		{
			get { return this.toggleButtonChecked; }
			set {
				if ( toggleButton ) {
					toggleButtonChecked = value; 
					Refresh();
				}
			}
		}
		
		[DescriptionAttribute("Macht den Button zu einem Toggle-Button oder einem normalen Button")]
		[CategoryAttribute("FlatButton Konfiguration")]
		[DefaultValueAttribute(false)]
		public bool ToggleButton
		{
			get { return this.toggleButton; }
			// Turning toggle mode off keeps toggleButtonChecked, but OnPaint and the mouse
			// handlers ignore that value while the mode is off.
			set {
				if ( toggleButton != value ) {
					toggleButton = value;
					Refresh();
				}
			}
		}
		
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			// A checked toggle is drawn pressed; otherwise only BackColor is filled, so no border
			// shows until the mouse enters.
			if ( this.toggleButton && this.toggleButtonChecked ) {
				ControlPaint.DrawButton(g, 0, 0, this.Width, this.Height, ButtonState.Checked);
				drawImage(g, new Size(-1,-1));
				drawText(g, new Size(-1,-1));
			} else {
				using (Brush brush = new SolidBrush(this.BackColor)) g.FillRectangle(brush, 0, 0, ClientSize.Width, ClientSize.Height);
				drawImage(g, new Size(0,0));
				drawText(g, new Size(-1,-1));
			}
		}
		
		protected override void OnMouseEnter(System.EventArgs e)
		{
			// A checked toggle keeps its pressed look and ignores hover.
			if ( this.toggleButton && this.toggleButtonChecked ) {
				return;
			}
			
			// paint border
			Graphics g = this.CreateGraphics();
			ControlPaint.DrawButton(g, 0, 0, this.Width, this.Height, ButtonState.Flat);
			drawImage(g, new Size(-1,-1));
			drawText(g, new Size(-1,-1));
			g.Dispose();
			base.OnMouseEnter(e);
		}
		
		protected override void OnMouseLeave(System.EventArgs e)
		{
			if ( this.toggleButton && this.toggleButtonChecked ) {
				return;
			}
			
			Graphics g = this.CreateGraphics();
			using (Brush brush = new SolidBrush(this.BackColor)) g.FillRectangle(brush, 0, 0, ClientSize.Width, ClientSize.Height);
			drawImage(g, new Size(0,0)); 
			drawText(g, new Size(-1,-1));
			g.Dispose();
			base.OnMouseLeave(e);
		}
		
		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			// The state flips before PerformClick so that Click handlers already see the new
			// ToggleButtonChecked.
			if ( toggleButton && e.Button == MouseButtons.Left ) {
				toggleButtonChecked = !toggleButtonChecked;
				this.PerformClick();
			}
			
			Graphics g = this.CreateGraphics();
			// Plain buttons and newly checked toggles look pressed. A toggle that was just
			// unchecked shows the hover border, because the pointer is still over it.
			if ( !toggleButton || toggleButtonChecked ) {
				ControlPaint.DrawButton(g, 0, 0, this.Width, this.Height, ButtonState.Checked);
			} else {
				ControlPaint.DrawButton(g, 0, 0, this.Width, this.Height, ButtonState.Flat);
			}
			
			drawImage(g, new Size(-1,-1));
			drawText(g, new Size(-1,-1));
			g.Dispose();
			
			if ( FlatButtonMouseDown != null ) {
				FlatButtonMouseDown (this, e);
			}
		}
		
		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			// A toggle already flipped and clicked on mouse down, so here it only raises the
			// event.
			if ( toggleButton ) {
				if ( FlatButtonMouseUp != null ) {
					FlatButtonMouseUp (this, e);
				}
				return;
			}
			
			Graphics g = this.CreateGraphics();
			ControlPaint.DrawButton(g, 0, 0, this.Width, this.Height, ButtonState.Flat);
			drawImage(g, new Size(0,0));
			drawText(g, new Size(-1,-1));
			g.Dispose();
			
			// Releasing outside the button cancels the click: only a left release inside the
			// client area calls PerformClick.
			if ( this.ClientRectangle.Contains(this.PointToClient(Control.MousePosition)) && e.Button == MouseButtons.Left ) {
				this.PerformClick();
			}
			
			if ( FlatButtonMouseUp != null ) {
				FlatButtonMouseUp (this, e);
			}
		}
		
		private void drawImage (Graphics g, Size offset)
		{
			if ( this.Image == null ) {
				return;
			}
			
			int x = 0;
			int y = 0;
			
			// The offset is subtracted, so (-1,-1) moves a centred image one pixel right and down.
			// For example, a 40x30 client with a 16x16 image gives x 12 for (0,0) and 13 for
			// (-1,-1). With text, alignments other than MiddleLeft and TopCenter put the image at
			// (0,0).
			if ( this.Text == "" ) {
				x = (this.ClientSize.Width - this.Image.Size.Width) / 2 - offset.Width;
				y = (this.ClientSize.Height - this.Image.Size.Height) / 2 - offset.Height;
			} else if ( this.ImageAlign == ContentAlignment.MiddleLeft ) {
				x = 0;
				y = (this.ClientSize.Height - this.Image.Size.Height) / 2 - offset.Height;
			} else if ( this.ImageAlign == ContentAlignment.TopCenter ) {
				x = (this.ClientSize.Width - this.Image.Size.Width) / 2 - offset.Width;
				y = 0;
			}
			
			g.DrawImage (this.Image, x, y);
		}
		
		private void drawText (Graphics g, Size offset)
		{
			if ( this.Text == "" ) {
				return;
			}
			
			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Center;
			sf.LineAlignment = StringAlignment.Center;
			SizeF stringSize = g.MeasureString (this.Text, this.Font);
			
			// Sizes are rounded by adding .5 before truncating. For example, a button 100 wide
			// with text 37.6 wide gives 38 and xOffset (100-38)/2 = 31. Other alignments keep both
			// offsets at 0 and draw at the top-left.
			int xOffset = 0;
			int yOffset = 0;
			if ( this.TextAlign == ContentAlignment.MiddleLeft ) {
				// Position Text right to the image
				if ( this.Image == null ) {
					xOffset = (this.Size.Width - (int)(stringSize.Width + .5)) / 2;
					yOffset = (this.Size.Height - (int)(stringSize.Height + .5)) / 2;
				} else {
					xOffset = this.Image.Size.Width + 1;
					yOffset = (this.Size.Height - (int)(stringSize.Height + .5)) / 2;
				}
			} else if ( this.TextAlign == ContentAlignment.BottomCenter ) {
				xOffset = (this.Size.Width - (int)(stringSize.Width + .5)) / 2;
				yOffset = this.Size.Height - (int)(stringSize.Height + .5);
			}
			
			SolidBrush brush = new SolidBrush(this.ForeColor);
			// Unlike drawImage, the offset is added here, so (-1,-1) moves the text one pixel left
			// and up.
			RectangleF sundersLayoutArea = new RectangleF (xOffset+offset.Width, yOffset+offset.Height, stringSize.Width, stringSize.Height);
			g.DrawString(this.Text, this.Font, brush, sundersLayoutArea, sf);
			brush.Dispose();
			sf.Dispose();
		}
	}
}
