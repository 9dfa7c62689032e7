// Stand-in for a DockPanelSuite theme (the theme packages are not served): plain system-coloured
// painting of the dock panes' tab strips, captions and auto-hide strips.
// Usage: dockPanel1.Theme = new DockPanelTheme.PlainTheme();  (set before any content is shown)
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace DockPanelTheme
{
    public class PlainTheme : ThemeBase
    {
        /// <summary>True (default): the caption's and document strip's "x" hides the active content.
        /// False: it calls DockPane.CloseActiveContent (hides if HideOnClose, else closes).</summary>
        public bool CloseButtonHides { get; set; } = true;

        public PlainTheme()
        {
            // every factory must be set (ThemeBase.ApplyTo checks); DockPane and FloatWindow keep the library's
            var extender = Extender;
            var factory = new Factory(this);
            extender.DockPaneStripFactory = factory; extender.DockPaneCaptionFactory = factory; extender.AutoHideStripFactory = factory;
            extender.AutoHideWindowFactory = factory; extender.DockWindowFactory = factory; extender.WindowSplitterControlFactory = factory;
            extender.DockPaneSplitterControlFactory = factory; extender.DockOutlineFactory = factory; extender.DockIndicatorFactory = factory;
            extender.PaneIndicatorFactory = factory; extender.PanelIndicatorFactory = factory;
        }

        internal void CloseActive(DockPane pane)
        {
            var content = pane?.ActiveContent;
            if (content == null || !content.DockHandler.CloseButton) return;
            // The library's own themes always call DockPane.CloseActiveContent from the close
            // buttons; hiding instead is this theme's default, and the library's path is taken
            // only when CloseButtonHides is false.
            if (CloseButtonHides) content.DockHandler.Hide(); else pane.CloseActiveContent();
        }

        /// <summary>DockPanelSuite tracks no active pane under Mono (no focus hook), so focus counts too.</summary>
        internal static bool IsActive(DockPane pane) => pane.IsActivated || pane.ContainsFocus;

        internal static readonly Font TextFont = SystemFonts.MenuFont ?? Control.DefaultFont;
        internal static readonly Font BoldFont = new Font(TextFont, FontStyle.Bold);

        private sealed class Factory :
            DockPanelExtender.IDockPaneStripFactory, DockPanelExtender.IDockPaneCaptionFactory,
            DockPanelExtender.IAutoHideStripFactory, DockPanelExtender.IAutoHideWindowFactory,
            DockPanelExtender.IDockWindowFactory, DockPanelExtender.IWindowSplitterControlFactory,
            DockPanelExtender.IDockPaneSplitterControlFactory, DockPanelExtender.IDockOutlineFactory,
            DockPanelExtender.IDockIndicatorFactory, DockPanelExtender.IPaneIndicatorFactory,
            DockPanelExtender.IPanelIndicatorFactory
        {
            private readonly PlainTheme _theme;
            public Factory(PlainTheme theme) { _theme = theme; }
            public DockPaneStripBase CreateDockPaneStrip(DockPane pane) => new PlainStrip(pane, _theme);
            public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane) => new PlainCaption(pane, _theme);
            public AutoHideStripBase CreateAutoHideStrip(DockPanel panel) => new PlainAutoHideStrip(panel);
            public DockPanel.AutoHideWindowControl CreateAutoHideWindow(DockPanel panel) => new PlainAutoHideWindow(panel);
            public DockWindow CreateDockWindow(DockPanel panel, DockState state) => new PlainDockWindow(panel, state);
            public SplitterBase CreateSplitterControl(ISplitterHost host) => new PlainSplitter(host);
            public DockPane.SplitterControlBase CreateSplitterControl(DockPane pane) => new DockPane.SplitterControlBase(pane);
            public DockOutlineBase CreateDockOutline() => new PlainOutline();
            public DockPanel.DockDragHandler.DockIndicator CreateDockIndicator(DockPanel.DockDragHandler dragHandler) => new DockPanel.DockDragHandler.DockIndicator(dragHandler);
            /// <summary>
            /// The theme argument is ignored in both indicator factories, whereas the library's
            /// indicators take their images from the theme; these draw plain squares with text
            /// arrows.
            /// </summary>
            public DockPanel.IPaneIndicator CreatePaneIndicator(ThemeBase theme) =>
                new DropTarget(DockStyle.Left, DockStyle.Right, DockStyle.Top, DockStyle.Bottom, DockStyle.Fill);
            public DockPanel.IPanelIndicator CreatePanelIndicator(DockStyle style, ThemeBase theme) => new DropTarget(style);
        }

        /// <summary>Repaints a strip or caption when the focus moves into or out of its pane: under Mono
        /// DockPanelSuite tracks no active pane (no focus hook) and Enter/Leave do not reach the pane, so
        /// the focus is looked at whenever the message queue is idle.</summary>
        private sealed class FocusWatch
        {
            private readonly Control _control;
            private readonly DockPane _pane;
            private bool _wasActive;
            public FocusWatch(Control control, DockPane pane)
            {
                _control = control;
                _pane = pane;
                Application.Idle += OnIdle;
                control.Disposed += (s, e) => Application.Idle -= OnIdle;
            }
            private void OnIdle(object sender, EventArgs e)
            {
                bool active = IsActive(_pane);
                if (active == _wasActive) return;
                _wasActive = active;
                if (!_control.IsDisposed && _control.IsHandleCreated) _control.Invalidate();
            }
        }

        /// <summary>A small flat button that paints a text glyph ("x", "-", "+").</summary>
        private sealed class GlyphButton : Control
        {
            public GlyphButton(string glyph)
            {
                Text = glyph;
                Size = new Size(16, 16);
                SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                SetStyle(ControlStyles.Selectable, false);
            }
            protected override void OnMouseEnter(EventArgs e) { Invalidate(); base.OnMouseEnter(e); }
            protected override void OnMouseLeave(EventArgs e) { Invalidate(); base.OnMouseLeave(e); }
            protected override void OnPaint(PaintEventArgs e)
            {
                var r = ClientRectangle;
                bool over = r.Contains(PointToClient(MousePosition));   // (no MouseLeave when moved away by a layout)
                if (over)
                {
                    e.Graphics.FillRectangle(SystemBrushes.ControlLight, r);
                    e.Graphics.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
                }
                TextRenderer.DrawText(e.Graphics, Text, TextFont, r, over ? SystemColors.ControlText : ForeColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            }
        }

        // ---------- tab strip of a pane (documents on top, tool windows below) ----------
        private sealed class PlainStrip : DockPaneStripBase
        {
            private readonly PlainTheme _theme;
            private readonly GlyphButton _close = new GlyphButton("x");
            private const int Pad = 6, MaxTab = 200;

            public PlainStrip(DockPane pane, PlainTheme theme) : base(pane)
            {
                _theme = theme;
                SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                         | ControlStyles.OptimizedDoubleBuffer, true);
                _close.Click += (s, e) => _theme.CloseActive(DockPane);
                Controls.Add(_close);
                new FocusWatch(this, pane);
            }

            private bool IsDocument => Appearance == DockPane.AppearanceStyle.Document;

            protected override int MeasureHeight()
            {
                if (IsDocument) return TextFont.Height + 10;
                return Tabs.Count > 1 && !DockPane.IsAutoHide ? TextFont.Height + 8 : 0;
            }

            /// <summary>
            /// The library's document strips scroll the requested tab into view and offer a button
            /// listing every document; this strip has neither, so it only repaints and relies on
            /// LayoutTabs shrinking the tabs to fit.
            /// </summary>
            protected override void EnsureTabVisible(IDockContent content) => Invalidate();
            protected override void OnRefreshChanges() { LayoutTabs(); Invalidate(); }
            protected override void OnLayout(LayoutEventArgs e) { LayoutTabs(); base.OnLayout(e); }

            /// <summary>Widths from the texts; shrunk evenly when they do not fit.</summary>
            private void LayoutTabs()
            {
                bool showClose = IsDocument && DockPane.ActiveContent != null && DockPane.ActiveContent.DockHandler.CloseButtonVisible;
                _close.Visible = showClose;
                _close.Location = new Point(Width - _close.Width - 3, (Height - _close.Height) / 2);
                int avail = Width - 4 - (showClose ? _close.Width + 6 : 0);
                if (Tabs.Count == 0 || avail <= 0) return;
                var widths = new int[Tabs.Count];
                int total = 0;
                for (int i = 0; i < Tabs.Count; i++)
                {
                    widths[i] = Math.Min(MaxTab, TextRenderer.MeasureText(TabText(i), TextFont).Width + 2 * Pad);
                    total += widths[i];
                }
                float scale = total > avail ? (float)avail / total : 1f;
                int x = 2, y = IsDocument ? 3 : 0, h = Height - 3;
                for (int i = 0; i < Tabs.Count; i++)
                {
                    int w = Math.Max(12, (int)(widths[i] * scale));
                    Tabs[i].Rectangle = new Rectangle(x, y, w, h);
                    x += w;
                }
            }

            private string TabText(int i) => Tabs[i].Content.DockHandler.TabText ?? string.Empty;

            protected override void OnPaint(PaintEventArgs e)
            {
                var g = e.Graphics;
                g.FillRectangle(SystemBrushes.Control, ClientRectangle);
                LayoutTabs();
                for (int i = 0; i < Tabs.Count; i++)
                {
                    var r = GetTabBounds(Tabs[i]);
                    if (r.Width <= 0) continue;
                    bool active = Tabs[i].Content == DockPane.ActiveContent;
                    bool hot = active && (IsActive(DockPane) || IsDocument && DockPane.IsActiveDocumentPane);
                    if (active)
                    {
                        g.FillRectangle(hot ? SystemBrushes.Window : SystemBrushes.ControlLightLight, r);
                        g.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
                    }
                    else if (i + 1 < Tabs.Count && Tabs[i + 1].Content != DockPane.ActiveContent)
                        g.DrawLine(SystemPens.ControlDark, r.Right - 1, r.Y + 3, r.Right - 1, r.Bottom - 4);
                    var textBounds = new Rectangle(r.X + Pad / 2, r.Y, r.Width - Pad, r.Height);
                    TextRenderer.DrawText(g, TabText(i), hot ? BoldFont : TextFont, textBounds,
                        active ? SystemColors.WindowText : SystemColors.ControlText,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis
                        | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
                }
                // line between the tabs and the content
                int ly = IsDocument ? Height - 1 : 0;
                g.DrawLine(SystemPens.ControlDark, 0, ly, Width, ly);
            }

            protected override int HitTest(Point point)
            {
                for (int i = 0; i < Tabs.Count; i++)
                    if (GetTabBounds(Tabs[i]).Contains(point)) return i;
                return -1;
            }

            protected override Rectangle GetTabBounds(Tab tab) => tab.Rectangle ?? Rectangle.Empty;

            public override GraphicsPath GetOutline(int index)
            {
                var path = new GraphicsPath();
                path.AddRectangle(DockPane.RectangleToScreen(DockPane.DisplayingRectangle));
                if (index >= 0 && index < Tabs.Count)
                    path.AddRectangle(RectangleToScreen(GetTabBounds(Tabs[index])));
                return path;
            }
        }

        // ---------- caption (title bar) of a docked tool-window pane ----------
        private sealed class PlainCaption : DockPaneCaptionBase
        {
            private readonly PlainTheme _theme;
            /// <summary>
            /// The library's tool-window captions also carry an options button that opens the
            /// active content's tab context menu; this caption has only the close and auto-hide
            /// buttons.
            /// </summary>
            private readonly GlyphButton _close = new GlyphButton("x"), _pin = new GlyphButton("-");

            public PlainCaption(DockPane pane, PlainTheme theme) : base(pane)
            {
                _theme = theme;
                SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                         | ControlStyles.OptimizedDoubleBuffer, true);
                _close.Click += (s, e) => _theme.CloseActive(DockPane);
                _pin.Click += (s, e) => DockPane.DockState = DockHelper.ToggleAutoHideState(DockPane.DockState);
                Controls.Add(_close);
                Controls.Add(_pin);
                new FocusWatch(this, pane);
            }

            protected override int MeasureHeight() => TextFont.Height + 8;
            protected override void OnRefreshChanges() { PlaceButtons(); Invalidate(); }
            protected override void OnLayout(LayoutEventArgs e) { PlaceButtons(); base.OnLayout(e); }

            private bool _showClose, _showPin;

            // (Control.Visible reads false while the pane is hidden, so the wanted state is kept apart.)
            private void PlaceButtons()
            {
                var content = DockPane.ActiveContent;
                _close.Visible = _showClose = content != null && content.DockHandler.CloseButtonVisible;
                _pin.Visible = _showPin = DockPane.DockState != DockState.Float && DockPane.DockState != DockState.Document;
                _pin.Text = DockHelper.IsDockStateAutoHide(DockPane.DockState) ? "+" : "-";
                int x = Width - 3;
                if (_showClose) { x -= _close.Width; _close.Location = new Point(x, (Height - _close.Height) / 2); x -= 2; }
                if (_showPin) { x -= _pin.Width; _pin.Location = new Point(x, (Height - _pin.Height) / 2); }
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                var g = e.Graphics;
                bool active = IsActive(DockPane);
                var back = active ? SystemColors.ActiveCaption : SystemColors.InactiveCaption;
                var fore = active ? SystemColors.ActiveCaptionText : SystemColors.InactiveCaptionText;
                using (var b = new SolidBrush(back)) g.FillRectangle(b, ClientRectangle);
                _close.BackColor = _pin.BackColor = back;
                _close.ForeColor = _pin.ForeColor = fore;
                int right = (_showPin ? _pin.Left : _showClose ? _close.Left : Width) - 2;
                var textBounds = new Rectangle(4, 0, Math.Max(0, right - 4), Height);
                TextRenderer.DrawText(g, DockPane.CaptionText ?? string.Empty, TextFont, textBounds, fore,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis
                    | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
            }
        }

        // ---------- strips along the panel's edges holding the auto-hidden windows' tabs ----------
        private sealed class PlainAutoHideStrip : AutoHideStripBase
        {
            private const int Pad = 8, Gap = 4;
            private static readonly DockState[] States =
                { DockState.DockLeftAutoHide, DockState.DockRightAutoHide, DockState.DockTopAutoHide, DockState.DockBottomAutoHide };

            public PlainAutoHideStrip(DockPanel panel) : base(panel)
            {
                SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                         | ControlStyles.OptimizedDoubleBuffer, true);
                BackColor = SystemColors.Control;
            }

            protected override int MeasureHeight() => TextFont.Height + 8;
            protected override void OnRefreshChanges() => Invalidate();
            protected override void OnLayout(LayoutEventArgs e) { Invalidate(); base.OnLayout(e); }

            // The DockPanel sizes this control to its whole client area and relies on Control.Region to
            // cut it down to the edge strips; Mono ignores the region of a child window, so the control
            // would cover (and take the clicks of) every docked window. Keep it at the back instead:
            // the docked windows cover its middle, and only the edge strips stay visible.
            private Control _parent;
            protected override void OnParentChanged(EventArgs e)
            {
                base.OnParentChanged(e);
                if (_parent != null) _parent.Layout -= KeepAtBack;
                _parent = Parent;
                if (_parent != null) { _parent.Layout += KeepAtBack; KeepAtBack(null, null); }
            }
            private void KeepAtBack(object sender, LayoutEventArgs e)
            {
                if (Parent != null && Parent.Controls.GetChildIndex(this) != Parent.Controls.Count - 1) SendToBack();
            }
            protected override void Dispose(bool disposing)
            {
                if (disposing && _parent != null) { _parent.Layout -= KeepAtBack; _parent = null; }
                base.Dispose(disposing);
            }

            private static bool Vertical(DockState s) => s == DockState.DockLeftAutoHide || s == DockState.DockRightAutoHide;

            /// <summary>Calls visit(tab, bounds, state) for every tab, in strip order.</summary>
            private void ForEachTab(Action<Tab, Rectangle, DockState> visit)
            {
                foreach (var state in States)
                {
                    var strip = GetTabStripRectangle(state);
                    if (strip.Width <= 0 || strip.Height <= 0) continue;
                    bool vertical = Vertical(state);
                    int pos = (vertical ? strip.Y : strip.X) + Gap;
                    var panes = GetPanes(state);
                    for (int p = 0; p < panes.Count; p++)
                    {
                        var tabs = panes[p].AutoHideTabs;
                        for (int i = 0; i < tabs.Count; i++)
                        {
                            var content = tabs[i].Content;
                            int len = TextRenderer.MeasureText(content.DockHandler.TabText ?? "", TextFont).Width + 2 * Pad;
                            var r = vertical ? new Rectangle(strip.X + 2, pos, strip.Width - 4, len)
                                             : new Rectangle(pos, strip.Y + 2, len, strip.Height - 4);
                            visit(tabs[i], r, state);
                            pos += len + 2;
                        }
                        pos += Gap * 2;
                    }
                }
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                var g = e.Graphics;
                g.FillRectangle(SystemBrushes.Control, ClientRectangle);
                ForEachTab((tab, r, state) =>
                {
                    var handler = tab.Content.DockHandler;
                    bool active = DockPanel.ActiveAutoHideContent == tab.Content;
                    g.FillRectangle(active ? SystemBrushes.Window : SystemBrushes.ControlLightLight, r);
                    g.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
                    string text = handler.TabText ?? string.Empty;
                    if (!Vertical(state))
                    {
                        TextRenderer.DrawText(g, text, TextFont, r, SystemColors.ControlText,
                            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
                        return;
                    }
                    // vertical text: drawn into a bitmap that is then turned (a rotated Graphics
                    // loses the text under libgdiplus when the control has a clip region)
                    if (r.Width <= 2 || r.Height <= 2) return;
                    using (var bmp = new Bitmap(r.Height - 2, r.Width - 2))
                    {
                        using (var bitmapGraphics = Graphics.FromImage(bmp))
                        {
                            bitmapGraphics.Clear(active ? SystemColors.Window : SystemColors.ControlLightLight);
                            TextRenderer.DrawText(bitmapGraphics, text, TextFont, new Rectangle(Point.Empty, bmp.Size), SystemColors.ControlText,
                                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
                        }
                        bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        g.DrawImageUnscaled(bmp, r.X + 1, r.Y + 1);
                    }
                });
            }

            protected override IDockContent HitTest(Point point)
            {
                IDockContent hit = null;
                ForEachTab((tab, r, state) => { if (hit == null && r.Contains(point)) hit = tab.Content; });
                return hit;
            }

            protected override Rectangle GetTabBounds(Tab tab)
            {
                Rectangle found = Rectangle.Empty;
                ForEachTab((t, r, state) => { if (t == tab) found = r; });
                return found;
            }
        }

        // ---------- window that slides out of the auto-hide strip ----------
        private sealed class PlainAutoHideWindow : DockPanel.AutoHideWindowControl
        {
            /// <summary>
            /// Inactive panes are kept in the window but moved off its left edge by OnLayout below,
            /// so only the active pane is ever within the visible area.
            /// </summary>
            public PlainAutoHideWindow(DockPanel panel) : base(panel) { BackColor = SystemColors.ControlDark; }

            // The panel keeps this window first among its children, but under Mono its X window can stay
            // below a docked window shown later (SetChildIndex to the same place does nothing): moving it
            // one place back and to the front again restacks it each time it slides out.
            protected override void OnActiveContentChanged(EventArgs e)
            {
                base.OnActiveContentChanged(e);
                var siblings = Parent?.Controls;
                if (ActiveContent == null || siblings == null || siblings.Count < 2 || siblings.GetChildIndex(this) != 0) return;
                siblings.SetChildIndex(this, 1);
                siblings.SetChildIndex(this, 0);
            }

            protected override void OnLayout(LayoutEventArgs levent)
            {
                DockPadding.All = 0;
                switch (DockState)
                {
                    case DockState.DockLeftAutoHide: m_splitter.Dock = DockStyle.Right; break;
                    case DockState.DockRightAutoHide: m_splitter.Dock = DockStyle.Left; break;
                    case DockState.DockTopAutoHide: m_splitter.Dock = DockStyle.Bottom; break;
                    case DockState.DockBottomAutoHide: m_splitter.Dock = DockStyle.Top; break;
                }
                var shown = DisplayingRectangle;
                var hidden = new Rectangle(-shown.Width, shown.Y, shown.Width, shown.Height);
                foreach (Control c in Controls)
                    if (c is DockPane pane) pane.Bounds = pane == ActivePane ? shown : hidden;
                base.OnLayout(levent);
            }
        }

        private sealed class PlainDockWindow : DockWindow
        {
            public PlainDockWindow(DockPanel panel, DockState state) : base(panel, state) { }
        }

        /// <summary>Edge of a docked or auto-hide window. SplitterBase does no dragging of its own and the
        /// library's drag helper is internal, so the window is resized live through ISplitterDragSource.</summary>
        private sealed class PlainSplitter : SplitterBase
        {
            private readonly ISplitterDragSource _source;
            private Point? _last;
            public PlainSplitter(ISplitterHost host) { _source = host as ISplitterDragSource; }
            protected override int SplitterSize => 4;

            protected override void StartDrag()
            {
                if (_source == null) return;
                _source.BeginDrag(RectangleToScreen(ClientRectangle));
                _last = MousePosition;
                Capture = true;
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);
                if (_last == null) return;
                Point p = MousePosition, last = _last.Value;
                var lim = _source.DragLimitBounds;
                if (lim.Width > 0) p.X = Math.Max(lim.Left, Math.Min(lim.Right, p.X));
                if (lim.Height > 0) p.Y = Math.Max(lim.Top, Math.Min(lim.Bottom, p.Y));
                int offset = _source.IsVertical ? p.X - last.X : p.Y - last.Y;
                if (offset == 0) return;
                _source.MoveSplitter(offset);
                _last = p;
            }

            protected override void OnMouseUp(MouseEventArgs e)
            {
                base.OnMouseUp(e);
                if (_last == null) return;
                _last = null;
                Capture = false;
                _source.EndDrag();
            }
        }

        /// <summary>Shows no drop preview; drops still work. (Like the drop targets below it is only used on
        /// Windows: DockPanelSuite turns drag-docking off under Mono.)</summary>
        private sealed class PlainOutline : DockOutlineBase
        {
            protected override void OnShow() { }
            protected override void OnClose() { }
        }

        /// <summary>Drop targets shown while a window is dragged: one arrow square at each edge of the
        /// panel, and a cross of five squares (left, right, top, bottom, fill) over a pane.</summary>
        private sealed class DropTarget : Control, DockPanel.IPaneIndicator, DockPanel.IPanelIndicator, DockPanel.IHitTest
        {
            private const int Cell = 24;
            private readonly DockStyle[] _styles;
            private DockStyle _status = DockStyle.None;

            public DropTarget(params DockStyle[] styles)
            {
                _styles = styles;
                Size = styles.Length == 1 ? new Size(Cell, Cell) : new Size(3 * Cell, 3 * Cell);
            }

            private Rectangle CellOf(DockStyle s)
            {
                if (_styles.Length == 1) return new Rectangle(0, 0, Cell, Cell);
                int col = s == DockStyle.Left ? 0 : s == DockStyle.Right ? 2 : 1;
                int row = s == DockStyle.Top ? 0 : s == DockStyle.Bottom ? 2 : 1;
                return new Rectangle(col * Cell, row * Cell, Cell, Cell);
            }

            public DockStyle Status { get => _status; set { if (_status != value) { _status = value; Invalidate(); } } }

            public GraphicsPath DisplayingGraphicsPath
            {
                get { var path = new GraphicsPath(); foreach (var s in _styles) path.AddRectangle(CellOf(s)); return path; }
            }

            public DockStyle HitTest(Point pt)
            {
                if (!Visible) return DockStyle.None;
                var p = PointToClient(pt);
                foreach (var s in _styles)
                    if (CellOf(s).Contains(p)) return s;
                return DockStyle.None;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                foreach (var s in _styles)
                {
                    var r = CellOf(s);
                    bool hot = _status == s;
                    e.Graphics.FillRectangle(hot ? SystemBrushes.Highlight : SystemBrushes.Window, r);
                    e.Graphics.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
                    string glyph = s == DockStyle.Left ? "<" : s == DockStyle.Right ? ">" : s == DockStyle.Top ? "^" : s == DockStyle.Bottom ? "v" : "+";
                    TextRenderer.DrawText(e.Graphics, glyph, TextFont, r, hot ? SystemColors.HighlightText : SystemColors.WindowText,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                }
            }
        }
    }
}
