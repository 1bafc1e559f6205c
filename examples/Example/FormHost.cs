using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AppServer;
using de.talviza.gui;
using de.talviza.gui.control;
using de.talviza.pd.janusServerProxy;

namespace Example
{
	/// <summary>The client application's part for 004: shows a JForm, and a design surface with a SelectionFrame.</summary>
	public static class FormHost
	{
		/// <summary>F1: edits the object oid in the form that xmlFile describes, then prints its attributes.</summary>
		public static void RunForm(Server server, ClientInfoImpl client, string xmlFile, string oid)
		{
			IPDObject obj = server.getPDClass().ptr(oid, client);
			if (obj == null) {
				Console.WriteLine("there is no object " + oid);
				return;
			}
			string applicationDir = Path.GetDirectoryName(Path.GetFullPath(xmlFile));
			new JForm(applicationDir, File.ReadAllText(xmlFile), server, obj).show();
			foreach (string attribute in server.getAttributes(obj.getId(), 0))
				Console.WriteLine(attribute + " = " + obj.getAttribute(attribute));
			Console.WriteLine("locks held: " + server.LockCount);
		}

		/// <summary>F2: a FlatButton and a label on a design surface; click selects, pads resize, dragging moves.</summary>
		public static Form CreateDesigner()
		{
			Form form = new Form { Text = "designer", ClientSize = new Size(420, 300) };
			DesignSurface surface = new DesignSurface { Dock = DockStyle.Fill };
			form.Controls.Add(surface);
			surface.Add(new de.talviza.gui.control.FlatButton(true) { Text = "FlatButton", Bounds = new Rectangle(40, 40, 100, 30) });
			surface.Add(new Label { Text = "Label", BorderStyle = BorderStyle.FixedSingle, Bounds = new Rectangle(200, 120, 120, 40) });
			return form;
		}
	}

	/// <summary>The surface that hands the SelectionFrame the mouse-down and paint calls it asks for.</summary>
	public class DesignSurface : Panel
	{
		public SelectionFrame Frame;
		public Control Selected;

		public DesignSurface()
		{
			AllowDrop = true;
			MouseDown += (s, e) => { if (Frame != null) Frame.handleMouseDown(s, e); };
		}

		public void Add(Control c)
		{
			Controls.Add(c);
			MouseEventHandler down = (s, e) => Select(c);
			if (c is de.talviza.gui.control.FlatButton)
				((de.talviza.gui.control.FlatButton)c).FlatButtonMouseDown += down;
			else
				c.MouseDown += down;
			c.MouseMove += (s, e) => OnMouseMove(new MouseEventArgs(e.Button, e.Clicks, e.X + c.Left, e.Y + c.Top, e.Delta));
		}

		/// <summary>Puts the frame around c; a FlatButton keeps its aspect ratio.</summary>
		public void Select(Control c)
		{
			if (Selected == c)
				return;
			if (Frame != null)
				Frame.Dispose();
			Selected = c;
			Console.WriteLine("selected " + c.Text + " " + c.Bounds);
			Frame = new SelectionFrame(this, c.Bounds, true, c is de.talviza.gui.control.FlatButton, (double)c.Width / c.Height);
			Frame.Resizing += (s, e) => {
				// The veto: nothing smaller than 30 x 20.
				e.SizePossible = e.Bounds.Width >= 30 && e.Bounds.Height >= 20;
				Console.WriteLine("Resizing " + e.Bounds + (e.SizePossible ? "" : " refused"));
			};
			Frame.OnResized += (s, e) => { c.Bounds = e.Bounds; Console.WriteLine("OnResized " + e.Bounds); };
			Frame.OnDragDropStart += (s, e) => Console.WriteLine("OnDragDropStart " + e.Bounds);
			Frame.OnDragged += (s, e) => e.Effects = System.Windows.Forms.DragDropEffects.Move;
			Frame.OnDropped += (s, e) => { Console.WriteLine("OnDropped " + e.Bounds); Frame.resize(e.Bounds); };
			Invalidate();
		}

		public void RaiseMouseMove(MouseEventArgs e) { OnMouseMove(e); }
		public void RaiseMouseUp(MouseEventArgs e) { OnMouseUp(e); }

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (Frame != null)
				Frame.paint(e.Graphics);
		}
	}
}
