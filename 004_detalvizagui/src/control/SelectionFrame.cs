#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;
using log4net;

#endregion

namespace de.talviza.gui.control
{
	#region SelectionFrame class

	public class SelectionFrame : IDisposable
	{
		#region Events

		/// <summary>
		/// Resize event handler delegate.
		/// </summary>
		public delegate void SelectionFrameResizingEventHandler(object sender, SelectionFrameResizingEventArgs e);
		public event SelectionFrameResizingEventHandler Resizing;

		/// <summary>
		/// Event handler delegate.
		/// </summary>
		public delegate void SelectionFrameEventHandler(object sender, SelectionFrameEventArgs e);
		public event SelectionFrameEventHandler OnResized;

		/// <summary>
		/// Drag&amp;drop event handler delegate.
		/// </summary>
		public delegate void SelectionFrameDragDropEventHandler(object sender, SelectionFrameDragDropEventArgs e);
		public event SelectionFrameDragDropEventHandler OnDragged;

		/// <summary>
		/// Occurs when the mouse is released over the selection frame.
		/// </summary>
		public event SelectionFrameEventHandler OnDropped;

		/// <summary>
		/// Occurs when the left mouse button is pressed and the mouse moves inside the selection frame.
		/// </summary>
		public event SelectionFrameEventHandler OnDragDropStart;

		/// <summary>
		/// Event argument for selection frame events.
		/// </summary>
		public class SelectionFrameEventArgs : EventArgs
		{
			#region Constructors

			public SelectionFrameEventArgs(System.Drawing.Rectangle bounds)
			{
				this.m_Bounds = bounds;
			}

			#endregion

			#region Members

			private System.Drawing.Rectangle m_Bounds;

			#endregion

			#region Properties

			/// <summary>
			/// Gets or sets the current selection bounds.
			/// </summary>
			public System.Drawing.Rectangle Bounds
			{
				get { return m_Bounds; }
				set { m_Bounds = value; }
			}

			#endregion
		}

		/// <summary>
		/// Event argument for resizing events.
		/// </summary>
		public class SelectionFrameResizingEventArgs : SelectionFrameEventArgs
		{
			#region Constructors

			/// <summary>
			/// Creates a <see cref="SelectionFrameResizingEventArgs"/> instance.
			/// </summary>
			/// <param name="bounds">The (calculated) bounds of the selection frame.</param>
			public SelectionFrameResizingEventArgs(System.Drawing.Rectangle bounds) : base(bounds)
			{
			}

			#endregion

			#region Members

			/// <summary>
			/// Defaults to true, so the resize is accepted unless a handler declines it.
			/// </summary>
			private bool m_SizePossible = true;

			#endregion

			#region Properties

			/// <summary>
			/// Gets or sets whether the calculated selection frame bounds are allowed or declined.
			/// </summary>
			public bool SizePossible
			{
				get { return m_SizePossible; }
				set { m_SizePossible = value; }
			}

			#endregion
		}

		/// <summary>
		/// Event argument for drag and drop operations.
		/// </summary>
		public class SelectionFrameDragDropEventArgs : SelectionFrameEventArgs
		{
			#region Constructors

			/// <summary>
			/// Creates a <see cref="SelectionFrameDragDropEventArgs"/> instance.
			/// </summary>
			/// <param name="bounds">The (calculated) bounds of the selection frame.</param>
			/// <param name="ptMouse">The current mouse position.</param>
			public SelectionFrameDragDropEventArgs(System.Drawing.Rectangle bounds, Point ptMouse) : base(bounds)
			{
				this.m_DragDropEffects = System.Windows.Forms.DragDropEffects.None;
				this.m_ptMouse = ptMouse;
			}

			#endregion

			#region Members

			private System.Windows.Forms.DragDropEffects m_DragDropEffects;
			private Point m_ptMouse;

			#endregion

			#region Properties

			public System.Windows.Forms.DragDropEffects Effects
			{
				get { return m_DragDropEffects; }
				set { m_DragDropEffects = value; }
			}

			public Point MousePosition
			{
				get { return m_ptMouse; }
			}

			#endregion
		}		

		#endregion
		#region Constructors

		/// <summary>
		/// Creates a <see cref="SelectionFrame"/> instance.
		/// </summary>
		/// <param name="control">
		/// The control where the selection frame will be used.
		/// </param>
		/// <param name="objectBounds">
		/// The inital selection frame bounds.
		/// </param>
		/// <param name="resizable">
		/// <c>true</c> if the selection frame is resizable, <c>false</c> otherwise.
		/// </param>
		/// <param name="keepAspectRatio">
		/// <c>true</c> if the selection frame should keep it's aspect ratio when resizing, <c>false</c> otherwise.
		/// </param>
		/// <param name="aspectRatio">
		/// The initial aspect ratio. Should be greater than zero.
		/// </param>
		public SelectionFrame(
			ScrollableControl control,
			System.Drawing.Rectangle objectBounds,
			bool resizable,
			bool keepAspectRatio,
			double aspectRatio
		)
		{
			log.Debug("L1: SelectionFrame(" + control.ToString() + ", " + objectBounds.ToString() + ", " + resizable.ToString() + ", " + keepAspectRatio.ToString() + ", " + aspectRatio.ToString() + ")");
			this.control = control;

			objectPosition = objectBounds.Location;
			objectSize     = objectBounds.Size;
			
			this.resizable = resizable;
			this.keepAspectRatio = keepAspectRatio;
			this.aspectRatio = aspectRatio;

			resize(new System.Drawing.Rectangle(objectPosition, objectSize));

			// hook needed events
			control.MouseUp    += new System.Windows.Forms.MouseEventHandler(handleMouseUp);
			control.MouseMove  += new System.Windows.Forms.MouseEventHandler(handleMouseMove);
			control.DragOver   += new System.Windows.Forms.DragEventHandler(handleDragOver);
			control.DragDrop   += new System.Windows.Forms.DragEventHandler(handleDragDrop);
			control.DragLeave  += new System.EventHandler(handleDragLeave);
			control.DragEnter  += new System.Windows.Forms.DragEventHandler(handleDragEnter);
		}

		#endregion
		#region IDisposable implementation

		public void Dispose()
		{
			log.Debug("L1: Dispose()");
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// disposing is false on the finalizer path, where the control must not be touched, so
		/// handlers are only removed on explicit Dispose.
		/// </summary>
		private void Dispose(bool disposing)
		{
			log.Debug("L1: Dispose(" + disposing.ToString() + ")");
			if(!disposed)
			{
				if(disposing)
				{
					// unhook events
					control.MouseUp    -= new System.Windows.Forms.MouseEventHandler(handleMouseUp);
					control.MouseMove  -= new System.Windows.Forms.MouseEventHandler(handleMouseMove);
					control.DragOver   -= new System.Windows.Forms.DragEventHandler(handleDragOver);
					control.DragDrop   -= new System.Windows.Forms.DragEventHandler(handleDragDrop);
					control.DragLeave  -= new System.EventHandler(handleDragLeave);
					control.DragEnter  -= new System.Windows.Forms.DragEventHandler(handleDragEnter);
				}

				disposed = true;
			}
		}

		~SelectionFrame()
		{
			log.Debug("L1: ~SelectionFrame()");
			Dispose(false);
		}

		#endregion



		#region Event handlers

		/// <summary>
		/// The constructor does not hook MouseDown, so a caller must forward it for resizing to
		/// start. Presses outside the frame or on a non-resizable frame are ignored.
		/// </summary>
		public void handleMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			log.Debug("L1: handleMouseDown(" + sender.ToString() + ", " + e.ToString() + ")");

			// compute mouse position relative to control (actually, we need only the offset)
			Point ptMouse = new Point(e.X - control.AutoScrollPosition.X, e.Y - control.AutoScrollPosition.Y);

			// start resizing if the mouse is inside the selection frame
			if(Bounds.Contains(ptMouse.X, ptMouse.Y) && resizable )
			{
				startResizeOperation(ptMouse.X, ptMouse.Y);
			}
		}

		private void handleMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			log.Debug("L1: handleMouseUp(" + sender.ToString() + ", " + e.ToString() + ")");

			if(inResizeMode)
			{
				finishResizeOperation();
			}
		}

		private void handleMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			log.Debug("L9: handleMouseMove(" + sender.ToString() + ", " + e.ToString() + ")");

			// compute mouse position relative to control (actually, we need only the offset)
			Point ptMouse = new Point(e.X - control.AutoScrollPosition.X, e.Y - control.AutoScrollPosition.Y);

			// if in resize mode, adjust mouse shape and resize rubber band frame...
			if(inResizeMode)
			{
				// adjust rubber band frame
				adjustRubberBandFrame(ptMouse.X, ptMouse.Y);
 
				// fire an event
				SelectionFrameResizingEventArgs e3 = new SelectionFrameResizingEventArgs(rubberBandRect);
				if(Resizing != null)
				{
					Resizing(this, e3);
				}

				// set mouse cursor to indicate resize operation
				control.Cursor = e3.SizePossible ? currentResizeCursor : Cursors.No;
			}
			else
			{
				// check if left mouse button is pressed and mouse is on object
				if( e.Button == MouseButtons.Left && ObjectBounds.Contains(ptMouse.X, ptMouse.Y) )
				{
					// find out wether the object may be dragged									
					SelectionFrameEventArgs e3 = new SelectionFrameEventArgs( new System.Drawing.Rectangle(objectPosition, objectSize) );
					if(OnDragDropStart != null)
					{
						OnDragDropStart(this, e3);
					}

					// compute offset for drag and drop actions
					mapObjectDragOffset = new System.Drawing.Size(ptMouse.X - e3.Bounds.Location.X, ptMouse.Y - e3.Bounds.Location.Y);

					// set rubber band rectangle to the new objects location
					rubberBandRect = e3.Bounds;

					// start drag
					control.DoDragDrop(this, DragDropEffects.Move);
				}
				else
				{
					// check for resizability and set appropriate cursor
					if(resizable)
					{
						control.Cursor = determineMouseCursor(ptMouse.X, ptMouse.Y);
					}
					else
					{
						control.Cursor = ObjectBounds.Contains(ptMouse.X, ptMouse.Y) ? Cursors.Hand : Cursors.Default;
					}
				}
			}
		}

		private void handleDragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			log.Debug("L9: handleDragOver(" + sender.ToString() + ", " + e.ToString() + ")");

			// check for valid data
			SelectionFrame TcSelection = (SelectionFrame)e.Data.GetData(typeof(SelectionFrame));
			if(TcSelection != this)
			{
				return;
			}
			
			// compute mouse position relative to control (actually, we need only the offset)
			Point ptClient = control.PointToClient(new Point(e.X, e.Y));
			Point ptMouse = new Point(ptClient.X - control.AutoScrollPosition.X, ptClient.Y - control.AutoScrollPosition.Y);
			
			// adjust rubber band frame (erase old frame first)
			drawRubberBandFrame();
			rubberBandRect.Location = new System.Drawing.Point(ptMouse.X - mapObjectDragOffset.Width, ptMouse.Y - mapObjectDragOffset.Height);

			// MousePosition is in client coordinates, not in scrolled content coordinates like the
			// bounds.
			SelectionFrameDragDropEventArgs e3 = new SelectionFrameDragDropEventArgs(rubberBandRect, ptClient);
			if(OnDragged != null)
			{
				OnDragged(this, e3);
			}
			// Effects start as None, so the drop is refused unless an OnDragged handler sets an
			// effect.
			e.Effect = e3.Effects;

			// draw new frame
			drawRubberBandFrame();
		}

		private void handleDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			log.Debug("L1: handleDragDrop(" + sender.ToString() + ", " + e.ToString() + ")");

			// check for valid data
			SelectionFrame TcSelection = (SelectionFrame)e.Data.GetData(typeof(SelectionFrame));
			if(TcSelection != this)
			{
				return;
			}
			
			// erase rubber band frame
			drawRubberBandFrame();

			// notify other guys
			if(OnDropped != null)
			{
				OnDropped(this, new SelectionFrameEventArgs(rubberBandRect));
			}
		}

		private void handleDragLeave(object sender, System.EventArgs e)
		{
			log.Debug("L1: handleDragLeave(" + sender.ToString() + ", " + e.ToString() + ")");

			// Erases the band drawn by DragEnter or DragOver. It is not guarded by the data check
			// the other drag handlers use.
			drawRubberBandFrame();
		}

		private void handleDragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			log.Debug("L1: handleDragEnter(" + sender.ToString() + ", " + e.ToString() + ")");

			// check for valid data
			SelectionFrame tcSelection = (SelectionFrame)e.Data.GetData(typeof(SelectionFrame));
			if(tcSelection != this)
			{
				return;
			}

			drawRubberBandFrame();
		}

		#endregion
		#region Properties

		/// <summary>
		/// Returns the upper left corner of the selection frame.
		/// </summary>
		public System.Drawing.Point Position
		{
			get
			{
				return position;
			}
		}

		/// <summary>
		/// Returns the size of the selection frame.
		/// </summary>
		public System.Drawing.Size Size
		{
			get
			{
				return size;
			}
		}

		/// <summary>
		/// Returns a <see cref="System.Drawing.Rectangle"/> object describing the bounds of the selection frame.
		/// </summary>
		public System.Drawing.Rectangle Bounds
		{
			get
			{
				return new System.Drawing.Rectangle(position, size);
			}
		}

		/// <summary>
		/// Returns a <see cref="System.Drawing.Rectangle"/> object describing the bounds of the selected object.
		/// </summary>
		public System.Drawing.Rectangle ObjectBounds
		{
			get
			{
				return new System.Drawing.Rectangle(objectPosition, objectSize);
			}
		}

		/// <summary>
		/// Returns whether the selection frame is in resize mode.
		/// </summary>
		public bool InResizeMode
		{
			get
			{
				return inResizeMode;
			}
		}

		/// <summary>
		/// Gets or sets whether the rubber band representing the selection box is visible.
		/// </summary>
		public bool RubberBandVisible
		{
			get
			{
				return rubberBandVisible;
			}
			set
			{
				rubberBandVisible = value;
			}
		}

		#endregion
		#region Painting

		public void paint(System.Drawing.Graphics g)
		{
			log.Debug("L9: paint(" + g.ToString() + ")");

			// The pads are hidden during a resize so only the rubber band is visible.
			if(!inResizeMode)
			{
				SolidBrush sbSelectionFrameColor = new SolidBrush(selectionFrameColor);
				Rectangle[] szSelectionRects = createSelectionRectangles();
				g.FillRectangles(sbSelectionFrameColor, szSelectionRects);
				sbSelectionFrameColor.Dispose();
			}
		}
		
		public void move(System.Drawing.Point newPosition)
		{
			log.Debug("L1: move(" + newPosition.ToString() + ")");

			// Updates only the stored positions; it neither invalidates the control nor raises
			// OnResized.
			objectPosition = newPosition;
			position = new System.Drawing.Point(objectPosition.X - selectionPadSize, objectPosition.Y - selectionPadSize);
		}

		/// <summary>
		/// Sets object bounds from newBounds and derives the padded frame. The union of old and new
		/// frame areas is invalidated so the old pads get erased.
		/// </summary>
		public void resize(System.Drawing.Rectangle newBounds)
		{
			log.Debug("L1: resize(" + newBounds.ToString() + ")");

			// backup old region
			Region rOld = new Region( new System.Drawing.Rectangle(position, size) );

			// calc new sizes
			objectSize     = newBounds.Size;
			objectPosition = newBounds.Location;
			size = new System.Drawing.Size(objectSize.Width + selectionPadSize * 2, objectSize.Height + selectionPadSize *2);
			position = new System.Drawing.Point(objectPosition.X - selectionPadSize, objectPosition.Y - selectionPadSize);

			// compute new region to invalidate
			rOld.Union( new System.Drawing.Rectangle(position, size) );
			control.Invalidate(rOld);
			rOld.Dispose();
			
			// raise event OnResized
			if(OnResized != null)
			{
				OnResized(this, new SelectionFrameEventArgs(newBounds));
			}
		}

		#endregion
		#region Low level UI operations

		private void startResizeOperation(int x, int y)
		{
			log.Debug("L1: startResizeOperation(" + x.ToString() + ", " + y.ToString() + ")");
			
			// return if there is already a resize operation running
			if(inResizeMode)
			{
				return;
			}

			// determine resize pad
			currentResizePad = determineResizePad(x, y);
			if(currentResizePad != Resizepad.NoPad)
			{
				// determine resize cursor
				currentResizeCursor = determineMouseCursor(x, y);

				// get into resize mode and erase the selection frame
				inResizeMode = true;
				// Invalidate and Update force the pads to be repainted away now, while
				// inResizeMode is already true so paint skips them; a later paint would wipe out
				// the XOR frame and break the next erase.
				control.Invalidate( new System.Drawing.Rectangle(position, size), false);
				control.Update();

				// create rubber band frame and draw it
				rubberBandRect = new System.Drawing.Rectangle(objectPosition, objectSize);
				drawRubberBandFrame();

				// initialize rubber band frame mouse offsets
				switch(currentResizePad)
				{
					case Resizepad.WPad  : rubberBandFrameMouseOffset = new System.Drawing.Size(objectPosition.X - x, 0); break;
					case Resizepad.NWPad : rubberBandFrameMouseOffset = new System.Drawing.Size(objectPosition.X - x, objectPosition.Y - y); break;
					case Resizepad.NPad  : rubberBandFrameMouseOffset = new System.Drawing.Size(0, objectPosition.Y - y); break;
					case Resizepad.NEPad : rubberBandFrameMouseOffset = new System.Drawing.Size(objectPosition.X + objectSize.Width - x, objectPosition.Y - y); break;
					case Resizepad.EPad  : rubberBandFrameMouseOffset = new System.Drawing.Size(objectPosition.X + objectSize.Width - x, 0); break;
					case Resizepad.SEPad : rubberBandFrameMouseOffset = new System.Drawing.Size(objectPosition.X + objectSize.Width - x, objectPosition.Y + objectSize.Height - y); break;
					case Resizepad.SPad  : rubberBandFrameMouseOffset = new System.Drawing.Size(0, objectPosition.Y + objectSize.Height - y); break;
					case Resizepad.SWPad : rubberBandFrameMouseOffset = new System.Drawing.Size(objectPosition.X - x, objectPosition.Y + objectSize.Height - y); break;
				}
			}
		}

		/// <summary>
		/// The Resizing event is raised once more with the final band. If a handler sets
		/// SizePossible to false, the object keeps its old bounds and OnResized is not raised.
		/// </summary>
		private void finishResizeOperation()
		{
			log.Debug("L1: finishResizeOperation()");

			// erase rubber band frame and reset mouse cursor
			if(inResizeMode)
			{
				// Erase the band while rubberBandRect still holds the last drawn rectangle.
				drawRubberBandFrame();
				inResizeMode = false;
				currentResizeCursor = null;

				// raise event to determine wether new resize values may be applied
				SelectionFrameResizingEventArgs setResizeArgs = new SelectionFrameResizingEventArgs(rubberBandRect);
				if(this.Resizing != null)
				{
					this.Resizing(this, setResizeArgs);
				}

				// call handler delegate and finally resize frame
				if(setResizeArgs.SizePossible)
				{
					resize(rubberBandRect);
				}
				else
				{
					// the pads erased at the start of the resize are drawn again
					control.Invalidate(new System.Drawing.Rectangle(position, size));
				}

				// change mouse cursor to default in any case
				control.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Recomputes the band from the mouse; the edges opposite the grabbed pad stay fixed at the
		/// object's bounds from the start of the resize.
		/// </summary>
		private void adjustRubberBandFrame(int x, int y)
		{
			log.Debug("L9: adjustRubberBandFrame(" + x.ToString() + ", " + y.ToString() + ")");

			if(inResizeMode)
			{
				// calculate new corner position
				Rectangle r = rubberBandRect;
				switch(currentResizePad)
				{
					case Resizepad.WPad  : r.X = x + rubberBandFrameMouseOffset.Width;
						r.Width = objectSize.Width + objectPosition.X - r.X;
						break;
					
					case Resizepad.NWPad : r.X = x + rubberBandFrameMouseOffset.Width;
						r.Width = objectSize.Width + objectPosition.X - r.X;
						r.Y = y + rubberBandFrameMouseOffset.Height;
						r.Height = objectSize.Height + objectPosition.Y - r.Y;
						break;
				
					case Resizepad.NPad  : r.Y = y + rubberBandFrameMouseOffset.Height;
						r.Height = objectSize.Height + objectPosition.Y - r.Y;
						break;
				
					case Resizepad.NEPad : r.Width = x - objectPosition.X + rubberBandFrameMouseOffset.Width;
						r.Y = y + rubberBandFrameMouseOffset.Height;
						r.Height = objectSize.Height + objectPosition.Y - r.Y;
						break;
				
					case Resizepad.EPad  : r.Width = x - objectPosition.X + rubberBandFrameMouseOffset.Width;
						break;
				
					case Resizepad.SEPad : r.Width = x - objectPosition.X + rubberBandFrameMouseOffset.Width;
						r.Height = y - objectPosition.Y + rubberBandFrameMouseOffset.Height;
						break;
				
					case Resizepad.SPad  : r.Height = y - objectPosition.Y + rubberBandFrameMouseOffset.Height;
						break;
				
					case Resizepad.SWPad : r.X = x + rubberBandFrameMouseOffset.Width;
						r.Width = objectSize.Width + objectPosition.X - r.X;
						r.Height = y - objectPosition.Y + rubberBandFrameMouseOffset.Height;
						break;
				}

				// calculate new size depending on resize mode
				if(keepAspectRatio)
				{
					int widthFromHeight = (int)(r.Height * aspectRatio + 0.5);
					int heightFromWidth = (int)(r.Width / aspectRatio + 0.5);

					// modify rectangle
					if(widthFromHeight > r.Width)
					{
						r.Width = widthFromHeight;
						r.Height = (int)(r.Width / aspectRatio + 0.5);
					}
					else
					{
						r.Height = heightFromWidth;
						r.Width = (int)(r.Height * aspectRatio + 0.5);
					}

					// set new location
					switch(currentResizePad)
					{
						case Resizepad.NWPad : r.X = rubberBandRect.Right - r.Width; r.Y = rubberBandRect.Bottom - r.Height; break;
						case Resizepad.SWPad : r.X = rubberBandRect.Right - r.Width; break;
						case Resizepad.NEPad : r.Y = rubberBandRect.Bottom - r.Height; break;
					}
				}

				// check if new rubber band frame would be within bounds
				Size szClient = control.AutoScroll ? control.AutoScrollMinSize : control.Size;
				if(r.Left >= selectionPadSize && r.Top >= selectionPadSize &&
					r.Left < r.Right && r.Top < r.Bottom &&
					r.Right <= szClient.Width - selectionPadSize && r.Bottom <= szClient.Height - selectionPadSize)
				{
					// erase the old rubber band frame
					drawRubberBandFrame();

					// save changes and draw the new rubber band frame
					rubberBandRect = r;
					drawRubberBandFrame();
				}
			}
		}

		private Resizepad determineResizePad(int x, int y)
		{
			log.Debug("L9: determineResizePad(" + x.ToString() + ", " + y.ToString() + ")");

			Rectangle[] rSelectionPads = createSelectionRectangles();
			
			// Corners are tested first, so a point covered by a corner and a side pad resolves to
			// the corner.
			if(rSelectionPads.Length == 8 || rSelectionPads.Length == 4)
			{
				if(rSelectionPads[0].Contains(x, y)) return Resizepad.NWPad;
				if(rSelectionPads[1].Contains(x, y)) return Resizepad.NEPad;
				if(rSelectionPads[2].Contains(x, y)) return Resizepad.SEPad;
				if(rSelectionPads[3].Contains(x, y)) return Resizepad.SWPad;
				
				if(rSelectionPads.Length == 8)
				{
					if(rSelectionPads[4].Contains(x, y)) return Resizepad.WPad;
					if(rSelectionPads[5].Contains(x, y)) return Resizepad.NPad;
					if(rSelectionPads[6].Contains(x, y)) return Resizepad.EPad;
					if(rSelectionPads[7].Contains(x, y)) return Resizepad.SPad;
				}
			}

			return Resizepad.NoPad;
		}	

		/// <summary>
		/// The order must match determineResizePad: corners NW, NE, SE, SW at indexes 0-3, then W,
		/// N, E, S at 4-7. The side pads exist only when resizable and the aspect ratio is not
		/// kept.
		/// </summary>
		private Rectangle[] createSelectionRectangles()
		{
			log.Debug("L9: createSelectionRectangles()");

			Rectangle[] selectionRects;

			if(resizable && !keepAspectRatio)
			{
				selectionRects = new Rectangle[8];
			}
			else
			{
				selectionRects = new Rectangle[4];
			}

			selectionRects[0] = new Rectangle(position.X, position.Y, selectionPadSize, selectionPadSize);
			selectionRects[1] = new Rectangle(position.X + Size.Width - selectionPadSize, position.Y, selectionPadSize, selectionPadSize);
			selectionRects[2] = new Rectangle(position.X + Size.Width - selectionPadSize, position.Y + Size.Height - selectionPadSize, selectionPadSize, selectionPadSize);
			selectionRects[3] = new Rectangle(position.X, position.Y + Size.Height - selectionPadSize, selectionPadSize, selectionPadSize);
			if(resizable && !keepAspectRatio)
			{
				selectionRects[4] = new Rectangle(position.X, position.Y + size.Height / 2 - selectionPadSize / 2, selectionPadSize, selectionPadSize);
				selectionRects[5] = new Rectangle(position.X + size.Width / 2 - selectionPadSize / 2, position.Y, selectionPadSize, selectionPadSize);
				selectionRects[6] = new Rectangle(position.X + Size.Width - selectionPadSize, position.Y + size.Height / 2 - selectionPadSize / 2, selectionPadSize, selectionPadSize);
				selectionRects[7] = new Rectangle(position.X + size.Width / 2 - selectionPadSize / 2, position.Y + Size.Height - selectionPadSize, selectionPadSize, selectionPadSize);
			}

			return selectionRects;
		}

		/// <summary>
		/// Shifts the band only and draws nothing; a band already on screen stays where it was
		/// drawn.
		/// </summary>
		public void moveRubberBandFrame(Size szMove)
		{
			this.rubberBandRect.Location = new System.Drawing.Point(
                this.rubberBandRect.Location.X + szMove.Width,
                this.rubberBandRect.Location.Y + szMove.Height
                );
		}

		/// <summary>
		/// The frame is drawn with reversible (XOR) screen drawing, so a second call with the same
		/// rubberBandRect erases it again. Every draw must be paired with an erase before
		/// rubberBandRect changes or the frame stays on screen.
		/// </summary>
		private void drawRubberBandFrame()
		{
			log.Debug("L9: drawRubberBandFrame()");

			if (!rubberBandVisible)
			{
				return;
			}

			// compute scope of our rubber band
			Point ptClient = control.Parent.PointToScreen(control.Location);			
			Rectangle rBand = rubberBandRect;
			rBand.X += control.AutoScrollPosition.X;
			rBand.Y += control.AutoScrollPosition.Y;

			// A fully visible band gets a dashed frame; otherwise only the edges that lie inside
			// the client area are drawn, so nothing is painted outside the control.
			if (control.ClientRectangle.Contains(rBand))
			{
				Rectangle rDraw = new Rectangle(
					rubberBandRect.Left + ptClient.X + control.AutoScrollPosition.X,
					rubberBandRect.Top + ptClient.Y + control.AutoScrollPosition.Y,
					rubberBandRect.Width,
					rubberBandRect.Height
					);

				// frame is completely visible
				ControlPaint.DrawReversibleFrame(
					rDraw, 
					Color.FromArgb(0, 0, 0),
					FrameStyle.Dashed);
			}
			else
			{
				Rectangle rIntersect = Rectangle.Intersect(control.ClientRectangle, rBand);

				// frame is partially visible, draw only the visible edges
				if (rIntersect.Width > 0 && rIntersect.Height > 0)
				{
					// An edge is drawn only when that side of the band is inside the client area;
					// clipped sides would otherwise show a line at the client border.
					if (rBand.Top >= 0)
					{
						ControlPaint.DrawReversibleLine(
							new Point(ptClient.X + rIntersect.Location.X, ptClient.Y + rIntersect.Location.Y),
							new Point(ptClient.X + rIntersect.Location.X + rIntersect.Width - 2, ptClient.Y + rIntersect.Top),
							Color.FromArgb(128, 128, 128));
					}
					if (rBand.Right <= control.ClientRectangle.Right)
					{
						ControlPaint.DrawReversibleLine(
							new Point(ptClient.X + rIntersect.Right, ptClient.Y + rIntersect.Top),
							new Point(ptClient.X + rIntersect.Right, ptClient.Y + rIntersect.Location.Y + rIntersect.Height - 2),
							Color.FromArgb(128, 128, 128));
					}
					if (rBand.Bottom <= control.ClientRectangle.Bottom)
					{
						ControlPaint.DrawReversibleLine(
							new Point(ptClient.X + rIntersect.Right, ptClient.Y + rIntersect.Bottom),
							new Point(ptClient.X + rIntersect.Left + 1, ptClient.Y + rIntersect.Bottom),
							Color.FromArgb(128, 128, 128));
					}
					if (rBand.Left >= 0)
					{
						ControlPaint.DrawReversibleLine(
							new Point(ptClient.X + rIntersect.Left, ptClient.Y + rIntersect.Bottom),
							new Point(ptClient.X + rIntersect.Left, ptClient.Y + rIntersect.Top + 1),
							Color.FromArgb(128, 128, 128));
					}
				}
			}
		}

		/// <summary>
		/// Off the pads, the cursor shows a hand over the object and the default cursor elsewhere.
		/// </summary>
		private Cursor determineMouseCursor(int x, int y)
		{
			log.Debug("L9: determineMouseCursor(" + x.ToString() + ", " + y.ToString() + ")");

			Cursor c = null;

			switch(determineResizePad(x, y))
			{
				case Resizepad.WPad  : c = Cursors.SizeWE;
					break;

				case Resizepad.NWPad : c = Cursors.SizeNWSE;
					break;

				case Resizepad.NPad  : c = Cursors.SizeNS;
					break;

				case Resizepad.NEPad : c = Cursors.SizeNESW;
					break;

				case Resizepad.EPad  : c = Cursors.SizeWE;
					break;

				case Resizepad.SEPad : c = Cursors.SizeNWSE;
					break;

				case Resizepad.SPad  : c = Cursors.SizeNS;
					break;

				case Resizepad.SWPad : c = Cursors.SizeNESW;
					break;
			}

			if(c == null)
			{
				return ObjectBounds.Contains(x, y) ? Cursors.Hand : Cursors.Default;
			}
			
			return c;
		}

		#endregion

		#region Embedded types


		/// <summary>
		/// This enum specifies which pad is located at current mouse cursor position.
		/// </summary>
		public enum Resizepad
		{
			NoPad = 0,	// Mouse cursor is not on any pad
			WPad  = 1,	// Mouse cursor is on west (left) pad
			NWPad = 2,	// Mouse cursor is on north west (upper left)
			NPad  = 3,	// Mouse cursor is on north (top) pad
			NEPad = 4,	// Mouse cursor is on north east (upper right) pad
			EPad  = 5,	// Mouse cursor is on east (right) pad
			SEPad = 6,	// Mouse cursor is on south east (lower right) pad
			SPad  = 7,	// Mouse cursor is on south (lower) pad
			SWPad = 8,	// Mouse cursor is on south west (lower left) pad
		};

		#endregion
		#region Members

		static readonly ILog log = LogManager.GetLogger(typeof(SelectionFrame));

		private System.Drawing.Color selectionFrameColor = System.Drawing.Color.FromArgb(255, 0, 0);

		/// <summary>
		/// The control is hooked in the constructor, and every coordinate kept below is in its
		/// scrolled content space, not in client space.
		/// </summary>
		private ScrollableControl control;

		/// <summary>
		/// Frame size and position include a pad of selectionPadSize on every side around the
		/// object; object (10,10) 20x20 gives frame (6,6) 28x28.
		/// </summary>
		private System.Drawing.Size size;
		private System.Drawing.Point position;

		private System.Drawing.Size objectSize;
		private System.Drawing.Point objectPosition;
		
		private bool resizable;
		private bool keepAspectRatio;
		private double aspectRatio;

		private Resizepad currentResizePad;
		private System.Drawing.Rectangle rubberBandRect;
		private System.Drawing.Size rubberBandFrameMouseOffset;
		private bool inResizeMode;
		private Cursor currentResizeCursor;

		private System.Drawing.Size mapObjectDragOffset;
		/// <summary>
		/// When false, drawRubberBandFrame draws nothing, so draw and erase calls both have no
		/// effect.
		/// </summary>
		private bool rubberBandVisible = true;

		private bool disposed;

		/// <summary>
		/// Pad edge length in pixels; it is also the margin between the object and the frame, and
		/// the minimum gap to the client border.
		/// </summary>
		private const int selectionPadSize = 4;
	
		#endregion
	}

	#endregion
}
