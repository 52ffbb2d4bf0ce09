/*
 * Renders a pannable, zoomable map control from square image tiles addressed by quadtree prefix
 * strings, overlays hotspot pins fetched from a server, and shows a details bubble for a chosen
 * pin. Zoom and map centre are held in three Animator instances; wheel, mouse, slider and search
 * input scroll or snap them, and a one-shot timer ticks them and repaints until they settle. Two
 * worker threads wait on the Tiles dictionary's monitor and, when pulsed, run job chains that
 * download missing tiles, refresh pins around the current focus and clear the busy flag. OnPaint
 * walks the tile tree, pulses the workers when a tile is missing, then draws pins, the bubble and
 * the zoom slider. Positions live in a normalized Mercator unit square, converted to
 * latitude/longitude and to control pixels by MapPoint and MapRect.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System.Threading;
using System.Diagnostics;
using Drawing2D = System.Drawing.Drawing2D;
using Imaging = System.Drawing.Imaging;

namespace winboingo
{
	public class MapControl : UserControl
	{
		/// <summary>
		/// One hotspot parsed from the pin response; Location is kept in normalized map units, and
		/// Distance is filled in by DownloadSomePins, measured from the first item of the list, so
		/// the list can be sorted.
		/// </summary>
		public class OverlayItem
		{
			public bool Free = false;
			public MapPoint Location;
			public double Distance = 0;

			public string Name = "";
			public string SSID = "";
			public string Phone="";
			public string Address="";

			public OverlayItem(double lat, double lon)
			{
				// Converting once here lets painting, window tests and hit tests work in map units
				// without repeating the trigonometry.
				Location = MapPoint.FromGeo(lat, lon);
			}
		}

		/// <summary>
		/// A pin as placed on screen during one paint. Point is the pin's anchor in control pixels,
		/// the bottom centre of the pin image. Stacked marks that nearby pins of the same Free kind
		/// were merged into it. The class also lays out and paints the info bubble for its Item.
		/// </summary>
		private class DrawItem
		{
			#region UI Constants
			#region Overlay Rendering
			/// <summary>
			/// Pixel sizes for the bubble: LabelWidth is the key column of each row, the Border
			/// values mark the edges of the bubble image that keep their size while its middle
			/// stretches, and LeftPad/TopPad place the text inside the bubble.
			/// </summary>
			private const int LabelWidth = 55, LeftPad = 20, RightPad = 20, TopPad = 20, BottomPad = 30, LeftBorder = 90, RightBorder = 30, TopBorder = 30, BottomBorder = 40;
			/// <summary>
			/// Shifts the bubble 66 pixels left of the pin anchor and up by the pin image height,
			/// so the bubble sits above the pin rather than over it.
			/// </summary>
			private static readonly Size BubbleImageOffset = new Size(66, winboingo.Properties.Resources.free_location.Height);
			#endregion
			#region Overlay Text Formats
			private static readonly Font HeaderFont = new Font("Verdana", 13f, FontStyle.Regular, GraphicsUnit.Pixel);
			private static readonly Brush HeaderBrush = new SolidBrush(Color.FromArgb(213, 43, 30));
			private static readonly Font DataFont = new Font("Verdana", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
			private static readonly Brush DataBrush = new SolidBrush(Color.FromArgb(102, 102, 102));
			/// <summary>
			/// Layout area for bubble text: lines wrap at 280 pixels wide, and the measured bubble
			/// can never be wider than this plus its margins.
			/// </summary>
			private static readonly SizeF TextBounds = new SizeF{Width=280,Height=300};
			#endregion
			#endregion


			public OverlayItem Item;
			public Point Point;
			public bool Stacked;

			/// <summary>
			/// Draws, measures, or measures and draws a string, within a certain layout area, using one of the fonts
			/// and brushes used to format bubble text.
			/// </summary>
			/// <param name="g">Graphics object to use</param>
			/// <param name="draw">If true, the text is drawn.  If false, the text is not drawn.</param>
			/// <param name="text">Text to measure or draw</param>
			/// <param name="font">Font to use</param>
			/// <param name="brush">Brush to use</param>
			/// <param name="layoutArea">Layout area</param>
			/// <param name="maxLines">Maximum number of lines to break text into</param>
			/// <returns>The structure containing the measured size of the text, and the number of lines it takes
			/// given the layout area and maximum number of lines.</returns>
			private static TextSize DrawAndMeasureString(Graphics g, bool draw, string text, Font font, Brush brush, RectangleF layoutArea, int maxLines)
			{
				int charactersFitted, linesFitted;

				// Near/Near alignment anchors text at the top-left of the layout area, which the
				// callers' running height offsets depend on.
				StringFormat sf = new StringFormat
				{
					Alignment = StringAlignment.Near,
					LineAlignment = StringAlignment.Near
				};

				// Measuring with layoutArea.Size wraps the text at the area width, so the returned
				// height covers every wrapped line; drawing with the same area and format
				// reproduces exactly the measured layout.
				SizeF measuredSize = g.MeasureString(
					text,
					font,
					layoutArea.Size,
					sf,
					out charactersFitted,
					out linesFitted);

				if(draw)
				{
					g.DrawString(
						text,
						font,
						brush,
						layoutArea,
						sf);
				}

				return new TextSize
				{
					Size = measuredSize,
					Lines = linesFitted
				};
			}

			/// <summary>
			/// Draws, measures, or draws and measures a key-value field
			/// </summary>
			/// <param name="g">Graphics object to use</param>
			/// <param name="draw">Draw or just measure</param>
			/// <param name="layoutArea">Layout area to draw in</param>
			/// <param name="pos">Current position of the layout pointer</param>
			/// <param name="key">Key string</param>
			/// <param name="value">Value string</param>
			/// <param name="maxlines">Number of lines to wrap the value at</param>
			/// <returns>A text size that can serve as a layout pointer, updated to account for this drawing/measuring</returns>
			private static TextSize DrawAndMeasureEntry(Graphics g, bool draw, RectangleF layoutArea, TextSize pos, string key, string value, int maxlines)
			{
				// pos is a running layout cursor whose height says how far down the area is
				// already filled. The key gets a LabelWidth column starting at that height and the
				// value the remaining width; with the 280-pixel TextBounds a value wraps within
				// 225 pixels.
				RectangleF keyarea = new RectangleF {
					X = layoutArea.X,
					Y = layoutArea.Y + pos.Size.Height,
					Width = LabelWidth,
					Height = layoutArea.Height - pos.Size.Height
				};

				RectangleF valarea = new RectangleF
				{
					X = layoutArea.X + LabelWidth,
					Y = layoutArea.Y + pos.Size.Height,
					Width = layoutArea.Width - LabelWidth,
					Height = layoutArea.Height - pos.Size.Height
				};

				TextSize keysize = DrawAndMeasureString(
					g,
					draw,
					key,
					DataFont,
					DataBrush,
					keyarea, 1);

				TextSize valsize = DrawAndMeasureString(
					g,
					draw,
					value,
					DataFont,
					DataBrush,
					valarea, maxlines);

				// The cursor advances by the taller of key and value, so a wrapped value pushes
				// the next row down; width tracks the widest row including the label column.
				// Example: height 16, key 13 tall, value wrapped to 26 gives height 42. Lines adds
				// the row's budget (at least 1), not the measured line count.
				return new TextSize
				{
					Size = new SizeF
					{
						Width = Math.Max(pos.Size.Width, LabelWidth + valsize.Size.Width),
						Height = pos.Size.Height + Math.Max(keysize.Size.Height, valsize.Size.Height)
					},
					Lines = pos.Lines + Math.Max(1, maxlines)
				};
			}

			/// <summary>
			/// Draw the contents of the overlay for the given location, giving the layout bounds
			/// </summary>
			/// <param name="g">Graphics object to paint on</param>
			/// <param name="draw">Draw this, or just measure it?</param>
			/// <param name="layoutArea">Rectangle in which to draw/measure thie location info</param>
			/// <returns>Text size marker, as returned by DrawAndMeasureString</returns>
			private TextSize DrawAndMeasureLocation(Graphics g, bool draw, RectangleF layoutArea)
			{
				// The same sequence serves the measuring pass and the drawing pass, so the bubble
				// sized from the first fits the text of the second. Rows go in a fixed order: name
				// header, SSID, address, optional phone, then type.
				TextSize pos = new TextSize();

				TextSize nameSize = DrawAndMeasureString(
					g,
					draw,
					Item.Name,
					HeaderFont,
					HeaderBrush,
					layoutArea,
					2);

				// The header spans the full width; the cursor then moves below it so the first
				// key/value row starts under the name.
				pos.Lines += nameSize.Lines;
				pos.Size.Height += nameSize.Size.Height;
				pos.Size.Width = Math.Max(pos.Size.Width, nameSize.Size.Width);

				pos = DrawAndMeasureEntry(
					g,
					draw,
					layoutArea,
					pos,
					Properties.Resources.MAP_BUBBLE_SSID,
					Item.SSID,
					1);

				pos = DrawAndMeasureEntry(
					g,
					draw,
					layoutArea,
					pos,
					Properties.Resources.MAP_BUBBLE_ADDRESS,
					Item.Address,
					4);

				// The phone row is skipped when empty, so bubble height depends on the item.
				if(!string.IsNullOrEmpty(Item.Phone))
				{
					pos = DrawAndMeasureEntry(
						g,
						draw,
						layoutArea,
						pos,
						Properties.Resources.MAP_BUBBLE_PHONE,
						Item.Phone,
						1);
				}

				// The type row shows the free or paid label from Item.Free, which DownloadSomePins
				// sets only for a "free" pricing attribute.
				pos = DrawAndMeasureEntry(
					g,
					draw,
					layoutArea,
					pos,
					Properties.Resources.MAP_BUBBLE_TYPE,
					Item.Free ? Properties.Resources.MAP_BUBBLE_TYPE_FREE : Properties.Resources.MAP_BUBBLE_TYPE_PAID,
					1);

				return pos;
			}

			/// <summary>
			/// Paints an image, stretching it in parts so it can be scaled beyond its default size
			/// </summary>
			/// <param name="g">Graphics to paint on</param>
			/// <param name="i">The image to paint (BMP or other reconstructable format)</param>
			/// <param name="destRect">The destination rectangle</param>
			/// <param name="srcScalableArea">The area of the src image that is scalable</param>
			private static void DrawExplodedImage(Graphics g, Image i, RectangleF destRect, RectangleF srcScalableArea)
			{
				/* First, set up the variables for source rectangles */
				float srcSourceX = 0,
						srcDestX = srcScalableArea.Left,
						srcX = srcScalableArea.Right,
						srcTargetX = i.Width,

						   srcSourceY = 0,
						   srcDestY = srcScalableArea.Top,
						   srcY = srcScalableArea.Bottom,
						   srcTargetY = i.Height;

				/* Set up the variables for destination rectangles */
				float destSourceX = destRect.Left,
						destDestX = destRect.Left + srcDestX - srcSourceX,
						destX = destRect.Right - (srcTargetX - srcX),
						destTargetX = destRect.Right,

						   destSourceY = destRect.Top,
						   destDestY = destRect.Top + srcDestY - srcSourceY,
						   destY = destRect.Bottom - (srcTargetY - srcY),
						   destTargetY = destRect.Bottom;

				/* 1,1: UL to UL */
				g.DrawImage(
					Properties.Resources.bubble,
					new RectangleF
					{
						X = destSourceX,
						Y = destSourceY,
						Width = destDestX - destSourceX,
						Height = destDestY - destSourceY
					},
					new RectangleF
					{
						X = srcSourceX,
						Y = srcSourceY,
						Width = srcDestX - srcSourceX,
						Height = srcDestY - srcSourceY
					},
					GraphicsUnit.Pixel);
				/* 1,2: Horizontal stretch */
				g.DrawImage(
					Properties.Resources.bubble,
					new RectangleF
					{
						X = destDestX,
						Y = destSourceY,
						Width = destX - destDestX,
						Height = destDestY - destSourceY
					},
					new RectangleF
					{
						X = srcDestX,
						Y = srcSourceY,
						Width = srcX - srcDestX,
						Height = srcDestY - srcSourceY
					},
					GraphicsUnit.Pixel);
				/* 1,3: URight */
				g.DrawImage(
					Properties.Resources.bubble,
					new RectangleF
					{
						X = destX,
						Y = destSourceY,
						Width = destTargetX - destX,
						Height = destDestY - destSourceY
					},
					new RectangleF
					{
						X = srcX,
						Y = srcSourceY,
						Width = srcTargetX - srcX,
						Height = srcDestY - srcSourceY
					},
					GraphicsUnit.Pixel);
				/* 2,1: Vertical stretch */
				g.DrawImage(
					Properties.Resources.bubble,
					new RectangleF
					{
						X = destSourceX,
						Y = destDestY,
						Width = destDestX - destSourceX,
						Height = destY - destDestY
					},
					new RectangleF
					{
						X = srcSourceX,
						Y = srcDestY,
						Width = srcDestX - srcSourceX,
						Height = srcY - srcDestY
					},
					GraphicsUnit.Pixel);
				/* 2,2: Exploded out */
				g.DrawImage(
					Properties.Resources.bubble,
					new RectangleF
					{
						X = destDestX,
						Y = destDestY,
						Width = destX - destDestX,
						Height = destY - destDestY
					},
					new RectangleF
					{
						X = srcDestX,
						Y = srcDestY,
						Width = srcX - srcDestX,
						Height = srcY - srcDestY
					},
					GraphicsUnit.Pixel);
				/* 2,3: Vertical repeat */
				g.DrawImage(
					Properties.Resources.bubble,
					new RectangleF
					{
						X = destX,
						Y = destDestY,
						Width = destTargetX - destX,
						Height = destY - destDestY
					},
					new RectangleF
					{
						X = srcX,
						Y = srcDestY,
						Width = srcTargetX - srcX,
						Height = srcY - srcDestY
					},
					GraphicsUnit.Pixel);
				/* 3,1: DLeft */
				g.DrawImage(
					Properties.Resources.bubble,
					new RectangleF
					{
						X = destSourceX,
						Y = destY,
						Width = destDestX - destSourceX,
						Height = destTargetY - destY
					},
					new RectangleF
					{
						X = srcSourceX,
						Y = srcY,
						Width = srcDestX - srcSourceX,
						Height = srcTargetY - srcY
					},
					GraphicsUnit.Pixel);
				/* 3,2: Horizontal repeat */
				g.DrawImage(
					Properties.Resources.bubble,
					new RectangleF
					{
						X = destDestX,
						Y = destY,
						Width = destX - destDestX,
						Height = destTargetY - destY
					},
					new RectangleF
					{
						X = srcDestX,
						Y = srcY,
						Width = srcX - srcDestX,
						Height = srcTargetY - srcY
					},
					GraphicsUnit.Pixel);
				/* 3,3: Corner */
				g.DrawImage(
					Properties.Resources.bubble,
					new RectangleF
					{
						X = destX,
						Y = destY,
						Width = destTargetX - destX,
						Height = destTargetY - destY
					},
					new RectangleF
					{
						X = srcX,
						Y = srcY,
						Width = srcTargetX - srcX,
						Height = srcTargetY - srcY
					},
					GraphicsUnit.Pixel);
			}

			/// <summary>
			/// Paints the bubble for this location at its screen point
			/// </summary>
			/// <param name="g">Graphics to paint on</param>
			public void PaintBubble(Graphics g)
			{
				// Two passes: measure the text at the origin, size and place the bubble image from
				// that, stretch the image, then draw the text at the pad offset. The rendering
				// hint is set before measuring so both passes lay text out identically.
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

				TextSize measuredSize = DrawAndMeasureLocation(
					g,
					false,
					new RectangleF
					{
						Size = TextBounds
					});

				// Adds margins of 40 across and 50 down, matching LeftPad+RightPad and
				// TopPad+BottomPad, so the text has padding on every side.
				SizeF sizeToUse = measuredSize.Size + new SizeF { Width = 40, Height = 50 };
				// Top-left of the bubble: the anchor minus the image offset, then raised by the
				// whole bubble height so the bubble ends above the pin. Example: anchor (300,400),
				// pin height h, bubble height 150 gives (234, 400-h-150).
				PointF screenPointToUse = (PointF)(Point - BubbleImageOffset) - new SizeF { Height = sizeToUse.Height };

				// The scalable source area excludes the borders, so the bubble's corners and tail
				// keep their pixel size while the middle stretches to the measured text size.
				DrawExplodedImage(
					g,
					Properties.Resources.bubble,
					new RectangleF { Location = screenPointToUse, Size = sizeToUse },
					new RectangleF
					{
						X = LeftBorder,
						Width = winboingo.Properties.Resources.bubble.Width - LeftBorder - RightBorder,
						Y = TopBorder,
						Height = winboingo.Properties.Resources.bubble.Height - TopBorder - BottomBorder
					});

				// The drawing pass uses the same TextBounds size offset by the pads, so the
				// wrapped lines match those measured for the bubble size.
				DrawAndMeasureLocation(
					g,
					true,
					new RectangleF
					{
						X = screenPointToUse.X + LeftPad,
						Y = screenPointToUse.Y + TopPad,
						Size = TextBounds
					});
			}
		
			/// <summary>
			/// Result and cursor type for the layout helpers: Size is the accumulated bounding box
			/// and Lines the accumulated line budget.
			/// </summary>
			private struct TextSize
			{
				public SizeF Size;
				public int Lines;
			}
		}

		public delegate void BusyChangedEvent(bool busy);
		public delegate void StatusBarChangedEvent(string status);
		public delegate void OverlayItemsChangedEvent();

		/// <summary>
		/// A worker job returns true when it did work and should run again at once, false when the
		/// worker should sleep until the next pulse of Tiles.
		/// </summary>
		private delegate bool ThreadJob();
		/// <summary>
		/// Receives a tile prefix, its destination rectangle in control pixels and its source
		/// rectangle in the 256-pixel tile image.
		/// </summary>
		private delegate void TilePaintVisitor(string prefix, RectangleF dest, RectangleF src);

		/// <summary>
		/// Timeouts for the pin request: overall request time and per read/write time, in
		/// milliseconds.
		/// </summary>
		private const int HTTP_TIMEOUT_MS=8000;
		private const int HTTP_RW_TIMEOUT_MS=3000;

		/// <summary>
		/// Starting each event with an empty delegate lets it be raised without null checks;
		/// subscribers are called from worker and thread-pool threads as well as the UI thread.
		/// </summary>
		public event StatusBarChangedEvent StatusBarChanged = delegate(string status) { };
		public event BusyChangedEvent BusyChanged = delegate(bool busy) { };
		public event OverlayItemsChangedEvent OverlayItemsChanged = delegate() { };

		/// <summary>
		/// One-shot timer (period infinite); each tick reschedules it only while an animator is
		/// still active, and StartInvalidate restarts it.
		/// </summary>
		private readonly System.Threading.Timer AnimationTimer;
		private readonly List<Thread> Threads;

		/// <summary>
		/// Time of the previous tick, used to compute elapsed milliseconds; StartInvalidate resets
		/// it so the first tick after idling does not jump the animations.
		/// </summary>
		private DateTime LastTick = DateTime.Now;

		/// <summary>
		/// Map point of the last pin request; it starts at (0,0), so the first call at a useful
		/// zoom always issues a request.
		/// </summary>
		private MapPoint LastPinRequest;
		/// <summary>
		/// Half of this radius is how far the focus must move before pins are requested again; it
		/// is set to the farthest returned pin's distance.
		/// </summary>
		private double LastPinRadius = 5e-323;

		/// <summary>
		/// True while a press that began on the slider track is held, so moves and release set zoom
		/// from the mouse Y.
		/// </summary>
		private bool SliderCapture=false;
		/// <summary>
		/// Press point, moved along during a drag so each move is measured from the previous one.
		/// </summary>
		private Point CaptureStart;
		private bool DraggedValue = false;

		/// <summary>
		/// The selected pin's bubble, or null when none is shown; every click that is not a slider
		/// or drag action clears it first.
		/// </summary>
		private DrawItem Bubble = null;

		private readonly MapPoint StartPoint;
		/// <summary>
		/// pCurrent is the animated value used for drawing and hit tests; pEnd is the target that
		/// Scroll and Snap set.
		/// </summary>
		private readonly Animator Zoom;
		private readonly Animator MapCenterX;
		private readonly Animator MapCenterY;

		/// <summary>
		/// DownloadSomePins swaps in a new list rather than editing this one, so painting iterates
		/// a complete list.
		/// </summary>
		public List<OverlayItem> OverlayItems = new List<OverlayItem>();

		/// <summary>
		/// Below this zoom, pins are neither requested nor drawn.
		/// </summary>
		private const int ZOOM_MIN_PINS=8;

		/// <summary>
		/// Click radius in pixels around a pin anchor; compared against squared distance.
		/// </summary>
		private const int PinClickDistance = 16;
		#region Screen Elements
		/// <summary>
		/// The mouse must move outside this 16-pixel box around the press point before a press
		/// becomes a drag.
		/// </summary>
		private static readonly Rectangle DragBox = new Rectangle(-8, -8, 16, 16);
		private static readonly Point SliderOrigin = new Point(8, 8);

		/// <summary>
		/// Slider pieces stacked down from SliderOrigin using their image sizes: top and bottom act
		/// as zoom buttons, the middle is the track.
		/// </summary>
		private static readonly Rectangle SliderTop = new Rectangle(SliderOrigin, winboingo.Properties.Resources.slider_top.Size);
		private static readonly Rectangle SliderMiddle = new Rectangle(new Point(SliderTop.Left, SliderTop.Bottom), winboingo.Properties.Resources.slider_middle.Size);
		private static readonly Rectangle SliderBottom = new Rectangle(new Point(SliderMiddle.Left, SliderMiddle.Bottom), winboingo.Properties.Resources.slider_bottom.Size);
		/// <summary>
		/// Pins within 10 pixels of an earlier pin in each direction are merged into it during
		/// painting.
		/// </summary>
		readonly Size OverlayPadding = new Size(10, 10);
		/// <summary>
		/// Selecting a pin centres the view 80 pixels right of and 120 above it, leaving room for
		/// the bubble that is drawn above and to the left.
		/// </summary>
		readonly Size BubbleScrollOffset = new Size(80, -120);
		#endregion

		private const int TileSize=256;

		/// <summary>
		/// Pins as placed by the last paint; MouseUp hit-tests against this list.
		/// </summary>
		private List<DrawItem> DrawnOverlays = new List<DrawItem>();

		/// <summary>
		/// Tile images by prefix; a null value marks a tile a worker is downloading. The dictionary
		/// is also the monitor the workers wait on and every wake-up pulses.
		/// </summary>
		private readonly Dictionary<string, Image> Tiles = new Dictionary<string, Image>();

		public MapControl()
		{
			this.MouseWheel += new MouseEventHandler(MouseWheelZoom);
			this.MouseDoubleClick += new MouseEventHandler(DoubleClickZoom);

			this.MouseUp += new MouseEventHandler(MapControl_MouseUp);
			this.MouseDown += new MouseEventHandler(MapControl_MouseDown);
			this.MouseMove += new MouseEventHandler(MapControl_MouseMove);

			// The map reopens at the position and zoom that DownloadSomePins stores in Program.
			StartPoint = Program.LastMapPosition;

			Zoom = new Animator(Program.LastZoom, 3, 20, 500);
			MapCenterX = new Animator(StartPoint.X, 0, 1, 500);
			MapCenterY = new Animator(StartPoint.Y, 0, 1, 500);

			// Double-buffered user painting; OnPaintBackground is left empty because OnPaint fills
			// the clip itself.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

			// Created stopped; StartInvalidate starts the first tick.
			AnimationTimer = new System.Threading.Timer(AnimationTimer_Tick, null, Timeout.Infinite, Timeout.Infinite);

			//Create the cache directory
			try
			{
				// Tiles are cached under DataPath/cache; a failure is only logged, and later saves
				// or loads then fail per tile.
				System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Program.DataPath, "cache"));
			}
			catch(Exception e)
			{
				Trace.TraceInformation("Couldn't create cache directory: {0}", e);
			}

			// The first worker tries a tile, else refreshes pins, else clears busy; || stops at
			// the first job that did work, so pins wait until no tile is missing and busy clears
			// only when neither did anything. The second worker only downloads tiles, allowing two
			// downloads at once.
			Threads = new List<Thread>()
			{
				new Thread(()=>JobThreadProc(()=>DownloadOneTile() || DownloadSomePins() || DownloadExtraTiles())),
				new Thread(()=>JobThreadProc(DownloadOneTile))
			};

			// Both threads start at once but block in Monitor.Wait until the first pulse.
			Threads.ForEach(t => t.Start());
		}
		protected override void OnLoad(EventArgs e)
		{
			BorderStyle = BorderStyle.FixedSingle;

			// Kicks off the first tick, which invalidates and triggers the first paint.
			StartInvalidate();
			base.OnLoad(e);
		}

		protected override void Dispose(bool disposing)
		{
			// Workers leave their loop only after waking and seeing the control disposed, so Tiles
			// is pulsed every 100 ms until none is alive; repeated pulses cover a worker that
			// enters Wait after an earlier pulse. This runs through Program.Async instead of
			// blocking Dispose.
			base.Dispose(disposing);
			if(disposing)
			{
				AnimationTimer.Dispose();
			}

			Program.Async(() =>
			{
				while(Threads.FindAll(t => t.IsAlive).Count > 0)
				{
					lock(Tiles)
					{
						Monitor.PulseAll(Tiles);
					}
					Thread.Sleep(100);
				}
			});
		}

		/// <summary>
		/// Loop for one worker: sleep until pulsed unless the last job did work, stop once the
		/// control is disposed, then run the job. Any exception other than
		/// InvalidOperationException is passed to Program.Unhandled and rethrown, ending the
		/// thread.
		/// </summary>
		private void JobThreadProc(ThreadJob job)
		{
			try
			{
				bool dowork = false;
				while(true)
				{
					if(!dowork)
					{
						lock(Tiles)
						{
							Monitor.Wait(Tiles);
						}
					}
					// Checked after each wake-up so the pulses from Dispose end the thread.
					if(Disposing || IsDisposed)
					{
						return;
					}

					try
					{
						dowork = job();
					}
					catch(InvalidOperationException e)
					{
						Trace.TraceInformation("(expected) InvalidOperation in MapJobThread: {0}", e);
						// Pauses up to one second before retrying; dowork keeps its previous
						// value, so a worker that was busy runs the job again after the pause.
						lock(Tiles)
						{
							Monitor.Wait(Tiles, 1000);
						}
					}
				}
			}
			catch(Exception e)
			{
				Program.Unhandled(e);
				throw;
			}
		}

		/// <summary>
		/// Last step of the background job: clears the busy state and reports that no work was done.
		/// </summary>
		/// <returns>Always false</returns>
		private bool DownloadExtraTiles()
		{
			// Reached only when the chain found no tile to fetch and no pin request to make, so
			// the map is idle.
			BusyChanged(false);
			return false;
		}

		/// <summary>
		/// Download pins from the server, if the current center has moved too far
		/// from the center of the last pin search.
		/// </summary>
		/// <returns>True if search was executed, false if search was not needed</returns>
		private bool DownloadSomePins()
		{
			// Saves the current focus and truncated zoom to Program on every call, whatever
			// follows.
			MapPoint mp = MapFocus;
			Program.LastMapPosition = mp;
			Program.LastZoom = (int)Zoom.pCurrent;

			// Below ZOOM_MIN_PINS the status text is cleared and no request is made.
			if(Zoom.pCurrent < ZOOM_MIN_PINS)
			{
				StatusBarChanged("");
				return false;
			}


			try
			{
				List<OverlayItem> newOverlays = new List<OverlayItem>();

				bool found = false;
				// Focus has not moved since the last request, so there is nothing to do.
				if(mp.Distance(LastPinRequest) < 5e-323)
				{
					return false;
				}


				// Requests again once the focus moved at least half the radius of the last
				// results; if the farthest pin was 0.002 away, a move of 0.001 triggers it. The
				// request point is recorded and the radius reset before sending, so a failed
				// request is retried after the focus moves.
				if(mp.Distance(LastPinRequest) >= LastPinRadius/2)
				{
					LastPinRequest = mp;
					LastPinRadius = 5e-323;

					string url = Program.ClosestHotspotUrl;
					// Coordinates use the invariant culture so decimals have a dot whatever the
					// user's locale.
					url += "&lat=" + mp.Latitude.ToString(CultureInfo.InvariantCulture);
					url += "&lon=" + mp.Longitude.ToString(CultureInfo.InvariantCulture);
					url += "&dec=1";
					url += "&SCC=" + Bal.Support.SCCCode;
					url += "&brand=" + Bal.Support.Brand;
					url += "&lang=" + Program.Lang;

					System.Net.HttpWebRequest webrequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
					webrequest.UserAgent = Bal.Support.UserAgentString;
					webrequest.Timeout = HTTP_TIMEOUT_MS;
					webrequest.ReadWriteTimeout = HTTP_RW_TIMEOUT_MS;

					Trace.TraceInformation("Loading Map Pins with url: {0}", url);

					// With a non-OK status nothing is parsed: found stays false and the empty list
					// below replaces OverlayItems.
					using(System.Net.HttpWebResponse webresponse = (System.Net.HttpWebResponse)webrequest.GetResponse())
					if(webresponse.StatusCode == System.Net.HttpStatusCode.OK)
					{
						XmlDocument xd = new XmlDocument();
						xd.Load(webresponse.GetResponseStream());

						double maxdist = 0;
						// Children are read in order and parsing stops at the first element not
						// named "location"; a missing lat or lon throws and the whole response is
						// discarded by the catch below.
						foreach(XmlNode xn in xd.DocumentElement.ChildNodes)
						{
							if(xn.Name != "location")
								break;

							double lat = Double.Parse(xn.Attributes["lat"].Value, CultureInfo.InvariantCulture);
							double lon = Double.Parse(xn.Attributes["lon"].Value, CultureInfo.InvariantCulture);
							// The farthest returned pin from the request point becomes the new
							// LastPinRadius.
							maxdist = Math.Max(maxdist, mp.Distance(lat, lon));

							OverlayItem oi = new OverlayItem(lat, lon);

							if(xn.Attributes["name"] != null)
							{
								oi.Name = xn.Attributes["name"].Value;
							}
							if	(xn.Attributes["ssid"] != null)
							{
								oi.SSID = xn.Attributes["ssid"].Value;
							}
							if	(xn.Attributes["phone"] != null)
							{
								oi.Phone = xn.Attributes["phone"].Value;
							}
							// Free is set only for pricing="free" and only while Program.KillFree
							// is off.
							if(!Program.KillFree && xn.Attributes["pricing"] != null && xn.Attributes["pricing"].Value == "free")
							{
								oi.Free = true;
							}

							// Produces "addr\ncity, st zip"; city carries its own ", ", so with no
							// city there is no stray comma. Example: A, B, C, D give "A\nB, C D".
							string addr="", city="", st="", zip="";

							if(xn.Attributes["addr"] != null)
							{
								addr = xn.Attributes["addr"].Value;
							}
							if(xn.Attributes["city"] != null)
							{
								city = xn.Attributes["city"].Value + ", ";
							}
							if(xn.Attributes["st"] != null)
							{
								st = xn.Attributes["st"].Value;
							}
							if(xn.Attributes["zip"] != null)
							{
								zip = xn.Attributes["zip"].Value;
							}
							oi.Address = string.Format("{0}\n{1}{2} {3}", addr, city, st, zip);

							newOverlays.Add(oi);
						}
						// Kept above zero so an empty result still lets the next movement trigger
						// a new request.
						LastPinRadius = Math.Max(maxdist, 5e-323);

						found = true;

						// An empty result reports the no-location message; otherwise the status is
						// cleared.
						StatusBarChanged(newOverlays.Count == 0 ? Properties.Resources.MAP_SEARCH_ERROR_NO_LOCATION : "");
						// Older pins outside the new results' radius are kept, so panning
						// accumulates pins, while those inside are replaced by the fresh results.
						newOverlays.AddRange(OverlayItems.FindAll(oi => mp.Distance(oi.Location) > maxdist));
					}
				}
				else
				{
					// Focus moved, but not enough for a new request: the current pins are
					// re-sorted.
					newOverlays.AddRange(OverlayItems);
				}

				// Distances are measured from the first item, which after a request is the first
				// location the server returned. Sorting scales differences by 1e9 before the int
				// cast so small differences do not truncate to zero.
				newOverlays.ForEach(oi => oi.Distance = newOverlays[0].Location.Distance(oi.Location));
				newOverlays.Sort((x, y) => { return (int)((x.Distance - y.Distance) * 1e9); });

				// Publishes the new list, raises the change event and asks for a repaint.
				OverlayItems = newOverlays;
				OverlayItemsChanged();
				Invalidate();

				// Returning true makes the worker run the chain again at once; with the focus
				// unmoved, this method then returns false.
				return found;
			}
			catch(Exception e)
			{
				// Any error (network, XML or number parsing) leaves OverlayItems unchanged and
				// reports that no location was found.
				Trace.TraceWarning("Error reading map pins, ignoring entire response: {0}", e.ToString());
			}
			StatusBarChanged(Properties.Resources.MAP_SEARCH_ERROR_NO_LOCATION);
			return false;
		}

		/// <summary>
		/// Retrieves the center of what the user is looking at, whether that's a highlighted
		/// bubble or the center of a search point
		/// </summary>
		public MapPoint MapFocus
		{
			get
			{
				// While the selected pin is on screen, pins are requested around it; otherwise
				// around the animated map centre.
				if(HotspotBubble != null && MapRectFromCenter(Size).Contains(HotspotBubble))
				{
					return HotspotBubble.Location;
				}
				return new MapPoint { X = MapCenterX.pCurrent, Y = MapCenterY.pCurrent };
			}
		}

		/// <summary>
		/// Download a tile that is in view that hasn't been yet downloaded.
		/// </summary>
		/// <returns>True if work was done, false if no more work is needed</returns>
		private bool DownloadOneTile()
		{
			// Scores each visible tile not yet in Tiles and picks the highest, under the lock so
			// the other worker sees a consistent dictionary.
			string besttile = null;
			double besttilescore = 0;
			double idealzoom = Zoom.pCurrent - 1;

			//Find a tile!
			lock(Tiles)
			{
				StartTilePaint((prefix, dest, src) =>
				{
					if(!Tiles.ContainsKey(prefix))
					{
						// Score is pixel area (screen plus source) in millions plus 1 minus the
						// depth's distance from zoom-1. At zoom 10, a depth-9 tile of 256x256 on
						// screen scores about 1.13, a depth-10 tile about 0.13, and depth 7 goes
						// negative and cannot beat the starting 0.
						double score = (dest.Width*dest.Height+src.Width*src.Height) / 1000000 + 1 - Math.Abs(idealzoom - prefix.Length);
						if(score > besttilescore)
						{
							besttile = prefix;
							besttilescore = score;
						}
					}
				});
			}

			// No visible tile is missing, so the chain moves on to pins.
			if(besttile == null)
				return false;

			lock(Tiles)
			{
				// The other worker may have claimed this tile between the two locks; returning
				// true makes this worker search again at once.
				if(Tiles.ContainsKey(besttile))
				{
					return true;
				}
				// The null placeholder claims the tile: scoring skips it and GetTile returns null
				// for it, so painting treats it as missing.
				Tiles[besttile] = null;
			}

			Trace.TraceInformation("{2} Tile: {0} Score: {1}", besttile, besttilescore, Thread.CurrentThread.Name);

			// The download runs outside the lock so painting and the other worker are not blocked.
			Image onetile = DownloadTile(besttile);
			if(onetile != null)
			{
				lock(Tiles)
				{
					Tiles[besttile] = onetile;
				}
				// A new tile needs a repaint, which also restarts the timer.
				StartInvalidate();
			}
			else
			{
				// On failure the busy flag clears and an error shows; the placeholder is held up
				// to five seconds (Wait releases the lock meanwhile) so the same tile is not
				// retried in a tight loop, then removed so it can be tried again.
				BusyChanged(false);
				StatusBarChanged(Properties.Resources.MAP_SEARCH_ERROR_FAILED);

				lock(Tiles)
				{
					Monitor.Wait(Tiles, 5000);
					Tiles.Remove(besttile);
				}
			}
			return true;
		}

		/// <summary>
		/// Reads the target rather than the animated value, so repeated wheel steps add up on the
		/// target; setting it animates toward the new value and restarts the timer.
		/// </summary>
		private double ZoomLevel { get { return Zoom.pEnd; } set { Zoom.Scroll(value); StartInvalidate(); } }

		private void AnimationTimer_Tick(object sender)
		{
			DateTime now = DateTime.Now;
			// Animators advance by real elapsed milliseconds, so animation speed does not depend
			// on how often ticks arrive.
			double ms = (now - LastTick).TotalMilliseconds;
			LastTick = now;

			Zoom.Tick(ms);
			MapCenterX.Tick(ms);
			MapCenterY.Tick(ms);

			if(Zoom.IsActive() || MapCenterX.IsActive() || MapCenterY.IsActive())
			{
				// Due time 0 reschedules at once while anything is still moving; once all stop the
				// timer stays idle until StartInvalidate.
				AnimationTimer.Change(0, Timeout.Infinite);
			}

			// Invalidates even on the last tick so the settled state is painted.
			Invalidate();
		}

		private void StartInvalidate()
		{
			LastTick = DateTime.Now;
			AnimationTimer.Change(0, Timeout.Infinite);
		}

		private void MouseWheelZoom(object sender, MouseEventArgs e)
		{
			// Any positive delta is one level in, any other one level out, whatever the wheel step
			// size.
			if(e.Delta > 0)
			{
				ZoomLevel += 1;
			}
			else
			{
				ZoomLevel -= 1;
			}
		}
		private void DoubleClickZoom(object sender, MouseEventArgs e)
		{
			// Left double-click zooms in, right zooms out; other buttons do nothing.
			switch(e.Button)
			{
				case MouseButtons.Left:
					{
						ZoomLevel += 1;
						break;
					}
				case MouseButtons.Right:
					{
						ZoomLevel -= 1;
						break;
					}
			}
		}

		/// <summary>
		/// Setting the flag also switches the cursor to the move cursor during a drag.
		/// </summary>
		bool Dragged { get { return DraggedValue; } set { DraggedValue = value; Cursor = value ? Cursors.SizeAll : Cursors.Default; } }
		private void MapControl_MouseDown(object sender, MouseEventArgs e)
		{
			// Releasing capture on a slider button lets MouseUp recognise a button click by
			// !Capture.
			if(SliderTop.Contains(e.Location))
			{
				Capture = false;
				return;
			}
			if(SliderBottom.Contains(e.Location))
			{
				Capture = false;
				return;
			}
			// A press on the track starts slider capture; MouseMove and MouseUp then set zoom from
			// Y.
			if(SliderMiddle.Contains(e.Location))
			{
				SliderCapture=true;
				Dragged = false;
				CaptureStart=e.Location;
				return;
			}


			// Anywhere else the press may become a drag or a click, decided by MouseMove and
			// MouseUp.
			SliderCapture = false;
			Dragged = false;
			CaptureStart = e.Location;
		}
		private void MapControl_MouseUp(object sender, MouseEventArgs e)
		{
			Dragged = false;

			if(!Capture && SliderTop.Contains(e.Location))
			{
				ZoomLevel += 1;
				return;
			}

			if(!Capture && SliderBottom.Contains(e.Location))
			{
				ZoomLevel -= 1;
				return;
			}

			// Releasing on the track sets the zoom from the release position.
			if(SliderCapture && SliderMiddle.Contains(e.Location))
			{
				ZoomFromSlider(e.Location.Y);
				return;
			}

			if(Capture && Dragged)
			{
				StartInvalidate();
				return;
			}

			//Poor man's closure to make us a 1-method delegate instead of a full class.  Using anonymous delegates
			//  can make the code easier to read than to define a whole class for them...
			double distance = 0;
			DrawItem closest = null;
			// pins are drawn above their point: a click on a pin's middle is half a pin above it
			Point hotspot = new Point(e.Location.X, e.Location.Y + winboingo.Properties.Resources.free_location.Height / 2);
			// Any click on the map closes the current bubble, then looks for the pin anchor
			// nearest the adjusted point by squared distance.
			Bubble = null;
			DrawnOverlays.ForEach(o =>
				{
					double d = Math.Pow(hotspot.X - o.Point.X, 2) + Math.Pow(hotspot.Y - o.Point.Y, 2);
					if(closest == null || d < distance)
					{
						distance = d;
						closest = o;
					}
				});

			// Only a pin within PinClickDistance counts. A stacked pin below zoom 20 centres on it
			// and zooms in two levels to separate the merged pins; otherwise its bubble opens.
			if(closest != null && distance < Math.Pow(PinClickDistance,2))
			{
				if(closest.Stacked && ZoomLevel < 20)
				{
					// Converts the pin's screen anchor back to map units in the current window.
					MapPoint mp = MapRectFromCenter(Size).ProjectPoint(closest.Point, Size);

					MapCenterX.Scroll(mp.X);
					MapCenterY.Scroll(mp.Y);

					ZoomLevel += 2;
				}
				else
				{
					HotspotBubble = closest.Item;
				}
			}

			StartInvalidate();
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		private void ZoomFromSlider(int slider)
		{
			// Maps a track Y to zoom with integer arithmetic: bottom gives 2, top gives 22.
			// Example: track 200 high, Y 100 above the bottom gives 100*20/200+2 = 12.
			Zoom.Scroll(((-slider + SliderMiddle.Bottom) * 20 / SliderMiddle.Height) + 2);
			StartInvalidate();
		}
		private int SliderFromZoom()
		{
			// Inverse of ZoomFromSlider for the target zoom, less the indicator height so the
			// indicator sits inside the track.
			return SliderMiddle.Bottom - winboingo.Properties.Resources.slider_indicator.Height - (int)((ZoomLevel - 2) * SliderMiddle.Height / 20);
		}

		/// <summary>
		/// Free pins sort first so paid pins are drawn over them; within a kind, higher pins draw
		/// first so lower ones overlap them.
		/// </summary>
		private static int DrawingOrder(DrawItem a, DrawItem b)
		{
			if(a.Item.Free && !b.Item.Free)
				return -1;
			if(!a.Item.Free && b.Item.Free)
				return 1;
			if(a.Point.Y < b.Point.Y)
				return -1;
			if(a.Point.Y > b.Point.Y)
				return 1;
			return 0;
		}
		public OverlayItem HotspotBubble {
			// Setting a pin places its bubble at the current screen position, scrolls the centre
			// so the bubble is in view, and raises the zoom target to at least 8, the level at
			// which pins and bubble are drawn.
			private get {
				if(Bubble == null)
				{
					return null;
				}
				return Bubble.Item;
			}
			set {
				if(value == null)
				{
					Bubble = null;
					return;
				}

				Bubble = new DrawItem { Item = value, Point = value.Location.ScreenPoint(MapRectFromCenter(Size), Size), Stacked=false };

				MapPoint mp = MapRectFromCenter(Size).ProjectPoint(Point.Add(Bubble.Point, BubbleScrollOffset), Size);
				MapCenterX.Scroll(mp.X);
				MapCenterY.Scroll(mp.Y);

				Zoom.Scroll(Math.Max(Zoom.pEnd, 8));

				StartInvalidate();
			} }

		protected override void OnPaint(PaintEventArgs args)
		{
			args.Graphics.CompositingQuality = Drawing2D.CompositingQuality.HighSpeed;
			// One window for the whole paint so tiles, pins and the bubble share a projection.
			MapRect window = MapRectFromCenter(Size);

			using(SolidBrush background = new SolidBrush(Color.FromArgb(102, 102, 102)))
			{
				// This grey shows wherever no tile is available yet.
				args.Graphics.FillRectangle(background, args.ClipRectangle);
			}

			//Paint whatever tiles are available
			bool foundeverytile = true;

			StartTilePaint((prefix, dest, src) =>
			{
				// foundeverytile becomes false as soon as any visible tile is missing.
				foundeverytile &= PaintSingleTile(prefix, dest, src, args.Graphics);
			});

			if(!foundeverytile)
			{
				// Waking the workers goes through Program.Async so the paint does not wait for the
				// Tiles lock, which DownloadOneTile may hold.
				Program.ZeroAction redrawWhenReady = () => {
					lock(Tiles)
					{
						Monitor.PulseAll(Tiles);
					}
				};
				Program.Async(redrawWhenReady);
			}


			// PaintSingleTile may leave SourceCopy set; pins and bubble need alpha blending.
			args.Graphics.CompositingMode = Drawing2D.CompositingMode.SourceOver;
			
			if(Zoom.pCurrent >= ZOOM_MIN_PINS)
			{
				//Draw pins on the map
				Bitmap locationImage = Properties.Resources.free_location;
				Bitmap locationImageGold = Properties.Resources.dravinia_location;

				Imaging.ImageAttributes imageAttributes = new Imaging.ImageAttributes();
				imageAttributes.SetColorKey(locationImage.GetPixel(0, 0), locationImage.GetPixel(0, 0));

				// Rebuilt each paint: a visible pin within OverlayPadding of an earlier placed pin
				// of the same Free kind is merged into it, which becomes Stacked and takes the
				// later item.
				List<DrawItem> drawnOverlays = new List<DrawItem>();
				foreach(OverlayItem oi in OverlayItems)
				{
					if(window.Contains(oi))
					{
						Point pt = oi.Location.ScreenPoint(window, Size);
						Rectangle overlapArea = new Rectangle { Location = Point.Subtract(pt, OverlayPadding), Width = OverlayPadding.Width * 2, Height = OverlayPadding.Height * 2 };
						DrawItem found = drawnOverlays.Find(id => (id.Item.Free == oi.Free && overlapArea.Contains(id.Point)));
						if(found == null)
						{
							drawnOverlays.Add(new DrawItem { Item = oi, Point = pt, Stacked = false });
						}
						else
						{
							found.Stacked = true;
							found.Item = oi;
						}
					}
				}


				// Sorted before publishing, so hit tests and drawing use the same list.
				drawnOverlays.Sort(DrawingOrder);
				DrawnOverlays = drawnOverlays;
				drawnOverlays.ForEach(id =>
				{
					// Draws each pin with its anchor at the bottom centre of the image, using the
					// free pin's size for both images.
					args.Graphics.DrawImageUnscaled(
						(id.Item.Free ? locationImage : locationImageGold),
						(id.Point.X - locationImage.Width / 2),
						(id.Point.Y - locationImage.Height));
				});

				if(Bubble != null)
				{
					// Recomputed each paint so the bubble follows the pin while the map animates.
					Bubble.Point = Bubble.Item.Location.ScreenPoint(window, Size);
					Bubble.PaintBubble(args.Graphics);
				}

				// each resource read is a new bitmap
				locationImage.Dispose();
				locationImageGold.Dispose();
				imageAttributes.Dispose();
			}

			// Slider resources are also new bitmaps per read, so they are disposed after drawing.
			using(Bitmap sliderTop = winboingo.Properties.Resources.slider_top,
				sliderMiddle = winboingo.Properties.Resources.slider_middle,
				sliderBottom = winboingo.Properties.Resources.slider_bottom,
				sliderIndicator = winboingo.Properties.Resources.slider_indicator)
			{
				args.Graphics.DrawImageUnscaled(
					sliderTop,
					SliderTop);
				args.Graphics.DrawImageUnscaled(
					sliderMiddle,
					SliderMiddle);
				args.Graphics.DrawImageUnscaled(
					sliderBottom,
					SliderBottom);

				// The indicator is inset 3 pixels into the track at the height from
				// SliderFromZoom.
				args.Graphics.DrawImageUnscaled(
					sliderIndicator,
					new Point(SliderMiddle.Left + 3, SliderFromZoom()));
			}
		}
		private bool PaintSingleTile(string prefix, RectangleF dest, RectangleF src, Graphics g)
		{
			// Returns false when the tile is not loaded, which OnPaint uses to wake the workers.
			Image tile = GetTile(prefix);
			if(tile == null)
				return false;

			
			Imaging.ImageAttributes imageAttributes = new Imaging.ImageAttributes();

			float tilealpha;
			// Tiles deeper than the current zoom fade in: alpha is 1 minus the depth excess, so at
			// zoom 9.4 a depth-10 tile gets 0.4. TilePaint skips deeper tiles, keeping alpha
			// between 0 and 1.
			if(prefix.Length > Zoom.pCurrent)
			{
				tilealpha = (float)(1 - (prefix.Length - Zoom.pCurrent));
			}
			else
			{
				tilealpha = 1f;
			}

			if(tilealpha < 1)
			{
				// Scales colour and alpha channels alike by tilealpha.
				Imaging.ColorMatrix cm = new Imaging.ColorMatrix(new float[][]{
					new float[]{tilealpha,0,0,0,0},
					new float[]{0,tilealpha,0,0,0},
					new float[]{0,0,tilealpha,0,0},
					new float[]{0,0,0,tilealpha,0},
					new float[]{0,0,0,0,1}});
				imageAttributes.SetColorMatrix(cm, Imaging.ColorMatrixFlag.Default, Imaging.ColorAdjustType.Default);
				g.CompositingMode = Drawing2D.CompositingMode.SourceOver;
			}
			else
			{
				// An opaque tile overwrites what is beneath without blending; deeper tiles are
				// visited after their parents and so paint over them.
				g.CompositingMode = Drawing2D.CompositingMode.SourceCopy;
			}

			// Mirrored wrapping makes interpolation at tile edges sample tile pixels instead of
			// empty space, keeping seams from showing between tiles.
			imageAttributes.SetWrapMode(Drawing2D.WrapMode.TileFlipXY);

			// DrawImage takes a parallelogram as upper-left, upper-right and lower-left points.
			PointF[] destPara = { 
                                      new PointF(dest.Left, dest.Top), 
                                      new PointF(dest.Right, dest.Top), 
                                      new PointF(dest.Left, dest.Bottom)};
			g.DrawImage(tile, destPara, src, GraphicsUnit.Pixel, imageAttributes);
			imageAttributes.Dispose();
			return true;
		}

		/// <summary>
		/// Visits each tile in the tile tree, in no particular order, for painting
		/// </summary>
		private void StartTilePaint(TilePaintVisitor v)
		{
			//BMap always has a 1:1 aspect ratio, so Normalize:
			MapRect tile = new MapRect
			{
				UL = {X=0, Y=0},
				LR = {X=1, Y=1}
			};

			// The world is the unit square; recursion starts at the root with an empty prefix.
			TilePaint("", tile,
				MapRectFromCenter(Size),
				Size, v);
		}

		/// <summary>
		/// Depth first, visit each tile that intersects the window
		/// </summary>
		/// <param name="prefix"></param>
		/// <param name="tile"></param>
		/// <param name="window"></param>
		/// <param name="s"></param>
		/// <param name="v"></param>
		private void TilePaint(string prefix, MapRect tile, MapRect window, Size s, TilePaintVisitor v)
		{
			// Depth equals prefix length; tiles more than one level deeper than the current zoom
			// are skipped, which bounds the recursion.
			int zoomlevel = prefix.Length;

			if(zoomlevel - 1 > Zoom.pCurrent)
				return;

			MapRect inter = tile.Intersect(window);
			// Subtrees outside the window are pruned.
			if(inter == null)
				return;

			// The root has no image and is only recursed into, never visited.
			if(prefix != "")
			{
				// Destination is the visible part of the tile in control pixels; source is the
				// same part within the 256-pixel tile image.
				v(prefix, inter.ProjectThis(window, s), inter.ProjectThis(tile, new Size(TileSize, TileSize)));
			}

			// Children follow SubTile: 0 upper-left, 1 upper-right, 2 lower-left, 3 lower-right;
			// "21" is the upper-right quarter of the lower-left quarter. Parents are visited
			// before children.
			TilePaint(prefix + "0", tile.SubTile(0), window, s, v);
			TilePaint(prefix + "1", tile.SubTile(1), window, s, v);
			TilePaint(prefix + "2", tile.SubTile(2), window, s, v);
			TilePaint(prefix + "3", tile.SubTile(3), window, s, v);
		}

		private static string CacheFile(string tilecode)
		{
			// A tile is cached as DataPath/cache/<prefix>.png.
			return System.IO.Path.Combine(System.IO.Path.Combine(Program.DataPath,"cache"),tilecode + ".png");
		}

		/// <summary>
		/// Retrieve a tile
		/// </summary>
		/// <param name="prefix"></param>
		/// <returns></returns>
		private Image GetTile(string prefix)
		{
			Image ret;
			lock(Tiles)
			{
				// Returns the in-memory entry, including a null placeholder, which callers read as
				// not available yet.
				if(Tiles.ContainsKey(prefix))
					return Tiles[prefix];
			}

			// Falls back to the disk cache; a file that fails to load is deleted so the tile is
			// downloaded again. Downloading itself is left to the workers.
			if(System.IO.File.Exists(CacheFile(prefix)))
			{
				try
				{
					ret = new Bitmap(CacheFile(prefix));
					lock(Tiles)
					{
						Tiles[prefix] = ret;
					}
					return ret;
				}
				catch(Exception e)
				{
					Trace.TraceInformation("Error loading tile from disk: {0}", e);
					try
					{
						System.IO.File.Delete(CacheFile(prefix));
					}
					catch(Exception)
					{
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Download some map tile past the tile at position prefix
		/// </summary>
		/// <param name="prefix"></param>
		/// <returns></returns>
		private Image DownloadTile(string prefix)
		{
			try
			{
				// The root prefix never names a downloadable tile.
				if(prefix == "")
					return null;


				string url = Program.TileUrl+"0/r{0}.png?g=452&mkt=en-US";
				// The prefix fills the {0} slot of the tile URL.
				System.Net.WebRequest req = System.Net.WebRequest.Create(string.Format(url, prefix));
				using(System.Net.WebResponse resp = req.GetResponse())
				{
					using(System.IO.Stream s = resp.GetResponseStream())
					{
						Image i = Image.FromStream(s);
						try
						{
							// A failed cache write is only logged; the downloaded image is still
							// returned and used.
							i.Save(CacheFile(prefix));
						}
						catch(Exception e)
						{
							Trace.TraceInformation("Couldn't save tile: {0}", e);
						}

						return i;
					}
				}
			}
			catch(Exception e)
			{
				// In the designer a failed download becomes a tile showing the error text; at run
				// time the caller gets null.
				if(DesignMode)
				{
					Bitmap bm = new Bitmap(TileSize, TileSize);
					Graphics bg = Graphics.FromImage(bm);
					bg.DrawString(e.ToString(), new Font("arial", 8), new SolidBrush(Color.White), new RectangleF(0, 0, TileSize, TileSize));
					return bm;
				}
			}
			return null;
		}

		/// <summary>
		/// Zoom rectangle = MercatorRectangle centered around size.Width*PixelPitch, size.Height*PixelPitch
		/// </summary>
		/// <param name="size">Size of the control</param>
		/// <returns>Zoom rectangle centered on the control's center, using the current pixel pitch</returns>
		private MapRect MapRectFromCenter(Size size)
		{
			// The window spans the control size times PixelPitch around the animated centre.
			// Example: at zoom 0 a 512-pixel-wide control spans 2 units, wider than the world.
			MapRect ret = new MapRect();
			ret.UL.X = MapCenterX.pCurrent - size.Width * PixelPitch / 2;
			ret.UL.Y = MapCenterY.pCurrent - size.Height * PixelPitch / 2;
			ret.LR.X = MapCenterX.pCurrent + size.Width * PixelPitch / 2;
			ret.LR.Y = MapCenterY.pCurrent + size.Height * PixelPitch / 2;

			return ret;
		}

		/// <summary>
		/// Distance between "pixels", presumably in Mercator units
		/// </summary>
		private double PixelPitch 
		{   
			get
			{
				// The unit-wide world spans 256 * 2^zoom pixels: 256 at zoom 0, 512 at zoom 1.
				return Math.Pow(2, -Zoom.pCurrent) / TileSize;
			}
		}

		/// <summary>
		/// Rectangle in normalized map units with Y growing downward; UL and LR are structs, so
		/// copying a MapRect's corners copies their values.
		/// </summary>
		internal class MapRect
		{
			public MapPoint UL;
			public MapPoint LR;

			/// <summary>
			/// Find the geometric intersect between this object and another rectangle
			/// </summary>
			/// <param name="rhs"></param>
			/// <returns></returns>
			public MapRect Intersect(MapRect rhs)
			{
				MapRect ret = new MapRect();
				ret.UL.X = Math.Max(UL.X, rhs.UL.X);
				ret.UL.Y = Math.Max(UL.Y, rhs.UL.Y);
				ret.LR.X = Math.Min(LR.X, rhs.LR.X);
				ret.LR.Y = Math.Min(LR.Y, rhs.LR.Y);
				// Disjoint rectangles give null; touching edges give a zero-size rectangle because
				// the test is strict.
				if(ret.UL.X > ret.LR.X || ret.UL.Y > ret.LR.Y)
					return null;
				return ret;
			}

			/// <summary>
			/// Calculate a rectangle for Graphics.DrawImage, by scaling this object's rectangle
			/// to its corresponding intersection in the other rectangle
			/// </summary>
			/// <param name="window">The other rectangle</param>
			/// <param name="s">Size of the screen output rectangle</param>
			/// <returns>A rectangle representing this one, fit as a graphical output inside the other rectangle</returns>
			internal RectangleF ProjectThis(MapRect window, Size s)
			{
				// Position and size as fractions of the window, scaled to pixels. Example: window
				// 0..1, this 0.25..0.5, width 256 gives X 64 and width 64.
				double scaleX = (LR.X - UL.X) / (window.LR.X - window.UL.X);
				double scaleY = (LR.Y - UL.Y) / (window.LR.Y - window.UL.Y);

				double offX = (UL.X - window.UL.X) / (window.LR.X - window.UL.X);
				double offY = (UL.Y - window.UL.Y) / (window.LR.Y - window.UL.Y);

				return new RectangleF((float)(offX * s.Width), (float)(offY * s.Height), (float)(scaleX * s.Width), (float)(scaleY * s.Height));
			}

			/// <summary>
			/// Test if an object is inside this rectangle
			/// </summary>
			/// <param name="oi"></param>
			/// <returns>True if inside, False if not</returns>
			internal bool Contains(OverlayItem oi)
			{
				// Strict comparisons leave out a pin lying exactly on the window edge.
				return oi.Location.X > UL.X &&
					oi.Location.X < LR.X &&
					oi.Location.Y > UL.Y &&
					oi.Location.Y < LR.Y;
			}

			/// <summary>
			/// Take a screen point and project it into Mercator space
			/// </summary>
			/// <param name="pt"></param>
			/// <param name="s"></param>
			/// <returns></returns>
			internal MapPoint ProjectPoint(Point pt, Size s)
			{
				// Inverse of ScreenPoint: a pixel's fraction of the control size becomes the same
				// fraction of the rectangle.
				double scaleX = (double)pt.X / s.Width;
				double scaleY = (double)pt.Y / s.Height;
				return new MapPoint
				{
					X = scaleX * (LR.X - UL.X) + UL.X,
					Y = scaleY * (LR.Y - UL.Y) + UL.Y
				};
			}

			/// <summary>
			/// Breaks one piece of the 2x2 rectangle into a subtile
			/// </summary>
			/// <param name="p"></param>
			/// <returns></returns>
			internal MapRect SubTile(int p)
			{
				// Bit 0 of p picks the right half, p of 2 or more the lower half; the struct
				// copies keep the parent unchanged.
				MapRect ret = new MapRect { UL = UL, LR = LR };
				if(p % 2 == 1)
				{
					ret.UL.X += (ret.LR.X - ret.UL.X) / 2;
				}
				else
				{
					ret.LR.X -= (ret.LR.X - ret.UL.X) / 2;
				}

				if(p >= 2)
				{
					ret.UL.Y += (ret.LR.Y - ret.UL.Y) / 2;
				}
				else
				{
					ret.LR.Y -= (ret.LR.Y - ret.UL.Y) / 2;
				}
				return ret;
			}
		}
		/// <summary>
		/// Spherical Mercator position with X from 0 (west) to 1 (east) and Y from 0 (north) to 1
		/// (south).
		/// </summary>
		public struct MapPoint
		{
			public double X;
			public double Y;

			/// <summary>
			/// Much doing mapping a rectangule image to a rectangular screen when the shape is a square
			/// in Mercator and a pair of (0,85*4) to (1,-85*4) boundaries
			/// </summary>
			/// <param name="lat"></param>
			/// <param name="lon"></param>
			/// <returns></returns>
			public static MapPoint FromGeo(double lat, double lon)
			{
				//Bring latitude/longitude into normalized space
				//Double-wrap, since our stupid payload still is giving us out-of-bounds coordinates
				lon %= 180;
				lat %= 85;
				// Longitude -180 maps to 0 and 180 to 1.
				double x = (lon + 180) / (360);
				double s = Math.Sin((lat * Math.PI) / 180);
				// Mercator projection: latitude 0 gives 0.5, and northern latitudes give smaller Y
				// so north is up.
				double y = 0.5 - Math.Log((1 + s) / (1 - s)) / (4 * Math.PI);

				return new MapPoint
				{
					X = x,
					Y = y
				};
			}

			/// <summary>
			/// Calculate the distance between this point and another point in Mercator space
			/// </summary>
			/// <param name="latRhs"></param>
			/// <param name="lonRhs"></param>
			/// <returns></returns>
			internal double Distance(double latRhs, double lonRhs)
			{
				// A haversine expression; the result is half the central angle in radians, and
				// this code only compares and sorts such values.
				return Math.Asin(Math.Sqrt(
							Math.Pow(Math.Sin((Latitude - latRhs) * Math.PI / 180 / 2), 2) +
							(Math.Cos(Latitude * Math.PI / 180) * Math.Cos(Math.Abs(latRhs) * Math.PI / 180) *
							Math.Pow(Math.Sin((Longitude - lonRhs) * Math.PI / 180 / 2), 2))));
			}
			public double Distance(MapPoint rhs)
			{
				return Distance(rhs.Latitude, rhs.Longitude);
			}
			public double Latitude
			{
				get
				{
					// Inverse Mercator: Y 0.5 gives latitude 0.
					return 90 - (360 * Math.Atan(Math.Exp(-(.5 - Y) * 2 * Math.PI)) / Math.PI);
				}
			}
			public double Longitude
			{
				get
				{
					// X 0.5 gives longitude 0 and X 0 gives -180.
					return 360 * (X - .5);
				}
			}

			internal Point ScreenPoint(MapRect window, Size size)
			{
				// Fractions of the window scaled to the control size and truncated to whole
				// pixels.
				return new Point
				{
					X = (int)((X - window.UL.X) / (window.LR.X - window.UL.X) * size.Width),
					Y = (int)((Y - window.UL.Y) / (window.LR.Y - window.UL.Y) * size.Height)
				};
			}
		}

		private void MapControl_MouseMove(object sender, MouseEventArgs e)
		{
			if(Capture && SliderCapture)
			{
				// Within the track zoom follows the pointer; outside it, the zoom returns to the
				// value at the press point.
				if(e.Location.Y > SliderMiddle.Top && e.Location.Y < SliderMiddle.Bottom)
				{
					ZoomFromSlider(e.Location.Y);
				}
				else
				{
					ZoomFromSlider(CaptureStart.Y);
				}
			}
			else if(Capture)
			{
				// Movement since the last point, positive when the pointer moves left or up, which
				// moves the centre right or down.
				Point MouseMoveVector = new Point(CaptureStart.X - e.Location.X, CaptureStart.Y - e.Location.Y);

				// Once outside DragBox the press is a drag; every later move pans the centre
				// targets by the pixel delta times PixelPitch and restarts the delta from here.
				if(Dragged || !DragBox.Contains(MouseMoveVector))
				{
					Dragged = true;
					CaptureStart = e.Location;
					MapCenterX.Snap(MapCenterX.pEnd + MouseMoveVector.X * PixelPitch);
					MapCenterY.Snap(MapCenterY.pEnd + MouseMoveVector.Y * PixelPitch);
					Invalidate();
				}
			}
		}
		public void Search(string searchQuery)
		{
			// Runs on the thread pool; the busy flag set here is cleared by the failure path below
			// or, after success, by the workers' chain once the map is idle.
			StatusBarChanged("");

			BusyChanged(true);
			ThreadPool.QueueUserWorkItem(o =>
			{
				// A null query just repaints and wakes the workers.
				if(searchQuery == null)
				{
					StartInvalidate();
					lock(Tiles)
					{
						Monitor.PulseAll(Tiles);
					}
					return;
				}

				string result = Properties.Resources.MAP_SEARCH_ERROR_FAILED;
				try
				{
					string url = Program.MapSearchUrl;
					// Searches near the target centre rather than the animated one.
					MapPoint mp = new MapPoint { X = MapCenterX.pEnd, Y = MapCenterY.pEnd };
					url += "&reg=" + Bal.Support.RegistrationNo;
					url += "&latitude=" + mp.Latitude.ToString(CultureInfo.InvariantCulture);
					url += "&longitude=" + mp.Longitude.ToString(CultureInfo.InvariantCulture);
					// The query is escaped so spaces and symbols survive in the URL.
					url += "&search=" + System.Uri.EscapeDataString(searchQuery);

					Trace.TraceInformation("Map search, URL: {0}", url);
					System.Net.HttpWebRequest webrequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
					webrequest.UserAgent = Bal.Support.UserAgentString;

					using(System.Net.HttpWebResponse resp = (System.Net.HttpWebResponse)webrequest.GetResponse())
					{
						if(resp.StatusCode == System.Net.HttpStatusCode.OK)
						{
							using(System.IO.Stream strm = resp.GetResponseStream())
							{
								System.IO.StreamReader sr = new System.IO.StreamReader(strm);
								string data = sr.ReadToEnd();

								// Coordinates are pulled from the response text by pattern; with
								// no match the empty string fails to parse and the search counts
								// as failed.
								double Lat = double.Parse(System.Text.RegularExpressions.Regex.Match(data, "\"latitude\": ([0-9.-]*)").Groups[1].Value, CultureInfo.InvariantCulture);
								double Lon = double.Parse(System.Text.RegularExpressions.Regex.Match(data, "\"longitude\": ([0-9.-]*)").Groups[1].Value, CultureInfo.InvariantCulture);

								MapPoint mp1 = MapPoint.FromGeo(Lat, Lon);
								Trace.TraceInformation("Map Search Success: ({0},{1})", mp1.Latitude, mp1.Longitude);
								MapCenterX.Snap(mp1.X);
								MapCenterY.Snap(mp1.Y);
								// Jumps to the result, at zoom 12 or closer, then wakes the
								// workers to load tiles and pins there.
								Zoom.Snap(Math.Max(ZoomLevel, 12));

								StartInvalidate();
								lock(Tiles)
								{
									Monitor.PulseAll(Tiles);
								}
								return;
							}
						}
					}
				}
				catch(Exception e)
				{
					Trace.TraceInformation("Search Failed: {0}", e);

					result = Properties.Resources.MAP_SEARCH_ERROR_FAILED;
					try
					{
						// A 404 response means nothing was found; any other error, including
						// exceptions that are not web exceptions, leaves the generic failure
						// message.
						if((((System.Net.WebException)e).Response as System.Net.HttpWebResponse).StatusCode == System.Net.HttpStatusCode.NotFound)
						{
							Trace.TraceInformation("Search didn't find anything.");
							result = Properties.Resources.MAP_SEARCH_ERROR_NO_LOCATION;
						}
					}
					catch(Exception) { }
				}
				StatusBarChanged(result);
				BusyChanged(false);
			});
		}
	}
}
