/*
 * Draws the sequence editor toolbar glyphs as bitmaps sized to the toolbar's DPI, and redraws them
 * whenever the toolbar's handle is created or its DPI changes. Apply creates a binding that hooks
 * those toolbar events and draws the icons once right away. Refresh works out the icon size, maps
 * each known button name to a glyph kind, and asks Draw for a new bitmap. The binding caches the
 * bitmap it gave each item, disposing the old one on redraw and all of them when the toolbar is
 * disposed.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Common
{
    // Draws the sequence editor toolbar glyphs directly instead of shipping one icon file at every
    // supported scale. The bitmap follows the toolbar itself, including address and monitor DPI
    // changes where WM_DPICHANGED is delivered.
    public static class EditorToolbarIcons
    {
        /// <summary>
        /// Holds the per-toolbar state: the bitmaps it created and the size they were drawn at.
        /// </summary>
        private sealed class IconBinding
        {
            private readonly ToolStrip toolbar;
            private readonly Dictionary<ToolStripItem, Bitmap> images = new Dictionary<ToolStripItem, Bitmap>();
            /// <summary>
            /// Starts at 0, so the first Refresh always draws, since the computed size is at least
            /// 16.
            /// </summary>
            private int lastSize;

            // The binding belongs to the toolbar's lifetime, so the small scaling callbacks are
            // removed naturally when multiple simulator tabs are closed.
            public IconBinding(ToolStrip toolbar)
            {
                this.toolbar = toolbar;
                // A handle can be created after Apply, when DeviceDpi may first reflect the real
                // monitor.
                toolbar.HandleCreated += RefreshOnEvent;
                // Read through reflection: Mono's ToolStrip has neither DpiChangedAfterParent nor
                // DeviceDpi, and there the icons stay at 96 DPI.
                typeof(ToolStrip).GetEvent("DpiChangedAfterParent")?.AddEventHandler(toolbar, new System.EventHandler(RefreshOnEvent));
                // The toolbar's event handlers keep this binding alive for as long as the toolbar
                // exists. Disposing the toolbar releases the bitmaps this binding drew.
                toolbar.Disposed += delegate
                {
                    foreach (Bitmap image in images.Values)
                        image.Dispose();

                    images.Clear();
                };
            }

            private void RefreshOnEvent(object sender, System.EventArgs args)
            {
                Refresh();
            }

            public void Refresh()
            {
                // Events can arrive during teardown; drawing then would create bitmaps that
                // nothing disposes.
                if (toolbar.IsDisposed)
                    return;

                float dpi = 96f;
                // When the DeviceDpi property is absent, the reflection result is null and 96 is
                // used.
                dpi = (int)(typeof(Control).GetProperty("DeviceDpi")?.GetValue(toolbar) ?? 96);

                // 16 px per 96 DPI, never below 16. For example, 144 DPI gives 24 and 120 DPI
                // gives 20, while 72 DPI still gives 16.
                int size = System.Math.Max(16, (int)System.Math.Round(16f * dpi / 96f));
                // A DPI event that leaves the pixel size unchanged skips redrawing and allocates
                // nothing.
                if (size == lastSize)
                    return;

                lastSize = size;
                // Matches the slot size to the drawn size, so items are laid out for the new
                // bitmaps.
                toolbar.ImageScalingSize = new Size(size, size);

                foreach (ToolStripItem item in toolbar.Items)
                {
                    string kind;
                    switch (item.Name)
                    {
                        case "toolStripButton_InsertNew":
                        case "toolStripButton_NewSeq": kind = "new"; break;
                        case "toolStripButton_Up": kind = "up"; break;
                        case "toolStripButton_Down": kind = "down"; break;
                        case "toolStripButton_Copy": kind = "copy"; break;
                        case "toolStripButton_Paste": kind = "paste"; break;
                        case "toolStripButton_Delete":
                        case "toolStripButton_DelSeq": kind = "delete"; break;
                        case "toolStripButton_RenameSeq": kind = "rename"; break;
                        case "toolStripButton_Play": kind = "play"; break;
                        case "toolStripButton_Stop": kind = "stop"; break;
                        // Items with other names keep whatever image they already have and are not
                        // tracked.
                        default: continue;
                    }

                    Bitmap previous;
                    // If the item has no cached bitmap, previous stays null.
                    images.TryGetValue(item, out previous);

                    Bitmap image = Draw(kind, size);
                    // Scaling is turned off because the bitmap is already drawn at the final size;
                    // scaling it again would blur it.
                    item.ImageScaling = ToolStripItemImageScaling.None;
                    item.ImageTransparentColor = Color.Empty;
                    item.Image = image;
                    images[item] = image;

                    // The old bitmap is disposed only after the item points to the new one, so the
                    // item never shows a disposed image.
                    if (previous != null)
                        previous.Dispose();
                }
            }
        }

        /// <summary>
        /// Each call creates a new binding and hooks the toolbar's events again.
        /// </summary>
        public static void Apply(ToolStrip toolbar)
        {
            // The binding owns its event lifetime and disposes all cached images with the toolbar.
            IconBinding binding = new IconBinding(toolbar);
            // Draws at once instead of waiting for an event that may already have fired.
            binding.Refresh();
        }

        // Keep the geometry authored on a 16x16 grid. A proportional coordinate transform gives the
        // same shape from 16 px to high-DPI sizes without shipping duplicate raster assets.
        private static Bitmap Draw(string kind, int size)
        {
            // The bitmap is returned to the caller, who owns it; only the Graphics object and the
            // brushes are disposed here.
            Bitmap bitmap = new Bitmap(size, size);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (SolidBrush dark = new SolidBrush(Color.FromArgb(66, 74, 82)))
            using (SolidBrush blue = new SolidBrush(Color.FromArgb(44, 112, 172)))
            {
                graphics.Clear(Color.Transparent);
                // From here on, all coordinates are on the 16x16 grid. At size 24 each unit is 1.5
                // px.
                graphics.ScaleTransform(size / 16f, size / 16f);

                if (kind == "up" || kind == "down")
                {
                    // Preserve the one-sided command arrows used by the native sequence editor.
                    if (kind == "down")
                    {
                        // Translating and then rotating maps each grid point (x, y) to (16 - x, 16
                        // - y), so the up arrow is drawn upside down and stays inside the bitmap.
                        graphics.TranslateTransform(16f, 16f);
                        graphics.RotateTransform(180f);
                    }

                    graphics.FillPolygon(
                        dark,
                        new Point[]
                        {
                            new Point(8, 2), new Point(2, 8), new Point(6, 8), new Point(6, 14),
                            new Point(10, 14), new Point(10, 8), new Point(14, 8),
                        });
                    return bitmap;
                }

                if (kind == "delete")
                {
                    // The twelve points outline a thick X with arms running corner to corner.
                    graphics.FillPolygon(dark, new Point[] { new Point(3, 2), new Point(8, 7),
                        new Point(13, 2), new Point(15, 4), new Point(10, 9), new Point(15, 14),
                        new Point(13, 16), new Point(8, 11), new Point(3, 16), new Point(1, 14),
                        new Point(6, 9), new Point(1, 4) });
                    return bitmap;
                }

                if (kind == "play")
                {
                    using (SolidBrush green = new SolidBrush(Color.FromArgb(44, 139, 74)))
                        graphics.FillPolygon(green, new Point[] { new Point(4, 2), new Point(14, 8), new Point(4, 14) });
                    return bitmap;
                }

                if (kind == "stop")
                {
                    using (SolidBrush red = new SolidBrush(Color.FromArgb(190, 64, 64)))
                        graphics.FillRectangle(red, 3, 3, 10, 10);
                    return bitmap;
                }

                if (kind == "rename")
                {
                    // Only the slanted pencil uses anti-aliasing. The other glyphs are
                    // axis-aligned or simple polygons and are drawn without it.
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    graphics.FillPolygon(
                        blue,
                        new Point[] { new Point(3, 10), new Point(10, 3), new Point(13, 6), new Point(6, 13) });
                    graphics.FillPolygon(
                        dark,
                        new Point[] { new Point(2, 14), new Point(3, 10), new Point(6, 13) });
                    using (Pen pen = new Pen(Color.White, 1f))
                        graphics.DrawLine(pen, 9, 4, 12, 7);
                    return bitmap;
                }

                if (kind == "paste")
                {
                    // The small clipboard keeps the command distinct from copy at 16 px and above.
                    graphics.FillRectangle(dark, 3, 3, 10, 12);
                    graphics.FillRectangle(Brushes.White, 4, 4, 8, 10);
                    graphics.FillRectangle(blue, 5, 1, 6, 4);
                    graphics.FillRectangle(Brushes.White, 6, 2, 4, 1);
                    graphics.FillRectangle(dark, 6, 7, 4, 1);
                    graphics.FillRectangle(dark, 6, 10, 4, 1);
                    return bitmap;
                }

                if (kind == "copy")
                {
                    // Give the duplicate a leading page behind the foreground page.
                    graphics.FillRectangle(dark, 1, 1, 9, 11);
                    graphics.FillRectangle(Brushes.White, 2, 2, 7, 9);
                }

                // Only "new" and "copy" get this far. Copy moves the front page right, to 5, so
                // the back page drawn above stays visible at its left.
                int left = kind == "copy" ? 5 : 3;
                graphics.FillRectangle(dark, left, 4, 9, 11);
                graphics.FillRectangle(Brushes.White, left + 1, 5, 7, 9);

                // New gets a plus sign drawn as two crossing bars. Copy gets two text lines placed
                // relative to the page's left edge.
                if (kind == "new")
                {
                    graphics.FillRectangle(blue, 7, 7, 2, 6);
                    graphics.FillRectangle(blue, 5, 9, 6, 2);
                }
                else
                {
                    graphics.FillRectangle(blue, left + 2, 7, 5, 1);
                    graphics.FillRectangle(blue, left + 2, 10, 5, 1);
                }
            }

            return bitmap;
        }
    }
}
