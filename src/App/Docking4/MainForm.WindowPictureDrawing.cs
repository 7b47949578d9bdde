/*
 * Measures the form's docked controls into a LayoutState and copies image regions onto a graphics
 * target in several ways: whole frames, three-slice rows, stretched side columns, left body plus
 * right cap, centered crops, and a scrolled content view. CalculateLayout fills fields such as
 * Bounds, ClientBounds, MinimumSize, Location, Tag and IsVisible, and ArrangeItems reads those
 * same fields back from an object cast to LayoutState. The drawing helpers return early on zero or
 * negative sizes. They work in pixel rectangles, and only DrawRowEdges, DrawSideEdges and
 * DrawFrame copy source and destination regions of different sizes.
 */
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using App.Docking3;
using Hosting;

namespace App.Docking4
{
    public partial class MainForm : Form, IDockHost
    {
        /// <summary>
        /// Controls with empty bounds add nothing. Every value is floored at zero and then clamped
        /// so the horizontal pairs fit within Size.Width - 1 and the vertical values fit within
        /// Size.Height.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private LayoutState CalculateLayout(Size size)
        {
            LayoutState layout = new LayoutState();
            layout.Size = size;
            Rectangle dockBounds = GetControlBounds((Control)dockPanel);
            Rectangle hostBounds = GetControlBounds((Control)ContentHost);
            Rectangle panelBounds = GetControlBounds((Control)ContentPanel);
            Rectangle toolStripBounds = GetControlBounds((Control)BottomToolStrip);
            int bottom = Max(panelBounds.Bottom, toolStripBounds.Bottom);
            // With no dock panel, Margin falls back to the lower bottom edge of the content panel
            // and the bottom tool strip.
            layout.Margin = dockBounds.IsEmpty ? Max(0, bottom) : Max(0, dockBounds.Top);
            // Padding is the gap from the dock panel's bottom to the form's bottom, otherwise from
            // the host's top, otherwise 0.
            layout.Padding = !dockBounds.IsEmpty ? Max(0, size.Height - dockBounds.Bottom) : hostBounds.IsEmpty ? 0 : Max(0, size.Height - hostBounds.Top);

            ImageDockContent document = ResolveActiveDocument();
            Rectangle documentBounds = GetControlBounds(document);
            // Locked only when no active document resolves and StatusItem exists and is visible.
            layout.IsLocked = document == null && StatusItem != null && GetControlVisible(StatusItem);
            if (!documentBounds.IsEmpty && documentBounds.Width > 0 && documentBounds.Height > 0)
            {
                layout.OffsetX = Max(0, documentBounds.Left);
                // OffsetY is the gap on the right, not a vertical offset. For example, Size.Width
                // 800 and a document right edge of 790 give 10.
                layout.OffsetY = Max(0, size.Width - documentBounds.Right);
                layout.Scale = Max(0, documentBounds.Top - layout.Margin);
                Rectangle bounds;
                Rectangle clientBounds;
                Size minimumSize;
                Point location;
                // Layout details are kept only when the document reports them. Tag then holds the
                // document, and IsVisible stays false otherwise.
                if (document != null && document.TryGetLayout(out bounds, out clientBounds, out minimumSize, out location))
                {
                    layout.Tag = document;
                    layout.Bounds = bounds;
                    layout.ClientBounds = clientBounds;
                    layout.MinimumSize = minimumSize;
                    layout.Location = location;
                    layout.IsVisible = true;
                }
            }

            int leftWidth = Max(MeasureLeftItems((ToolStrip)ContentPanel), MeasureLeftItems((ToolStrip)BottomToolStrip));
            // The 8 is extra spacing added to the measured item width. OffsetX still wins if it is
            // larger.
            layout.Width = Max(layout.OffsetX, leftWidth + 8);
            int rightWidth = Max(GetRightOffset((ToolStrip)ContentPanel, size.Width), GetRightOffset((ToolStrip)BottomToolStrip, size.Width));

            Rectangle badges = Rectangle.Empty;
            Rectangle[] badgeBounds = new Rectangle[]
            {
                GetControlBounds((Control)LeftBadge),
                GetControlBounds((Control)RightControl),
                GetControlBounds((Control)RightBadge),
                GetControlBounds((Control)BottomControl)
            };
            // Empty badge rectangles are skipped, so the union covers only the badges that are
            // present.
            for (int index = 0; index < badgeBounds.Length; index++)
            {
                if (badgeBounds[index].IsEmpty)
                {
                    continue;
                }
                badges = badges.IsEmpty ? badgeBounds[index] : CombineBounds(badges, badgeBounds[index]);
            }
            if (!badges.IsEmpty)
            {
                // The badges reserve everything from their leftmost edge to the right side of the
                // form.
                rightWidth = Max(rightWidth, size.Width - badges.Left);
            }

            layout.Height = Max(layout.OffsetY, rightWidth + 8);
            int maxWidth = Max(0, size.Width - 1);
            // Width is capped at Size.Width - 1 first, and Height only gets what remains. For
            // example, width 800 gives a limit of 799, so Width 790 leaves Height at most 9.
            layout.Width = Min(layout.Width, maxWidth);
            layout.Height = Min(layout.Height, Max(0, maxWidth - layout.Width));
            layout.OffsetX = Min(layout.OffsetX, maxWidth);
            // The same rule applies to OffsetX and OffsetY, with OffsetX taking priority.
            layout.OffsetY = Min(layout.OffsetY, Max(0, maxWidth - layout.OffsetX));
            // Margin, then Padding, then Scale are capped in turn, so their sum never exceeds
            // Size.Height.
            layout.Margin = Min(layout.Margin, size.Height);
            layout.Padding = Min(layout.Padding, Max(0, size.Height - layout.Margin));
            layout.Scale = Min(layout.Scale, Max(0, size.Height - layout.Margin - layout.Padding));
            int freeWidth = Max(0, size.Width - layout.OffsetX - layout.OffsetY);
            // Dpi is three times Scale but at least 36, and never more than the width left between
            // the two offsets.
            layout.Dpi = Min(freeWidth, Max(36, layout.Scale * 3));
            return layout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DrawFrame(object graphics, object image, Rectangle destination, Rectangle source)
        {
            if (graphics == null || image == null)
            {
                return;
            }
            // A zero or negative size on either rectangle skips the draw.
            if (destination.Width <= 0 || destination.Height <= 0 || source.Width <= 0 || source.Height <= 0)
            {
                return;
            }
            DrawImageWithUnit(graphics, image, destination, source, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Limits start and end so that both are non-negative and start + end &lt;= min(available,
        /// limit). For example, available 20, limit 30, start 8 and end 15 give start 8 and end 12.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ClampSpan(int available, int limit, ref int start, ref int end)
        {
            int span = Max(0, Min(available, limit));
            start = Max(0, Min(start, span));
            end = Max(0, Min(end, span - start));
        }

        /// <summary>
        /// Draws a horizontal band as fixed left and right caps plus a middle part stretched from
        /// the source's middle width to the target's middle width.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DrawRowEdges(object graphics, object image, int sourceY, int targetY, int height, int targetWidth, int left, int right)
        {
            if (image == null || height <= 0 || targetWidth <= 0)
            {
                return;
            }
            int sourceWidth = ReadImageWidth(image);
            // Clamping against both widths keeps the two middle widths non-negative.
            ClampSpan(sourceWidth, targetWidth, ref left, ref right);
            // For example, source width 30, target width 100 and caps of 5 stretch a 20-pixel
            // source middle over 90 pixels.
            int sourceMiddle = sourceWidth - left - right;
            int targetMiddle = targetWidth - left - right;
            DrawImageRegion(graphics, image, new Rectangle(0, targetY, left, height), new Rectangle(0, sourceY, left, height));
            DrawImageRegion(graphics, image, new Rectangle(left, targetY, targetMiddle, height), new Rectangle(left, sourceY, sourceMiddle, height));
            DrawImageRegion(graphics, image, new Rectangle(targetWidth - right, targetY, right, height), new Rectangle(sourceWidth - right, sourceY, right, height));
        }

        /// <summary>
        /// Stretches a column vertically by repeating one source row, keeping the top rows and the
        /// last row unscaled. Width is the smaller of the two widths.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DrawSideEdges(object graphics, object image, Rectangle source, Rectangle destination)
        {
            if (source.Width <= 0 || source.Height <= 0 || destination.Width <= 0 || destination.Height <= 0)
            {
                return;
            }
            int width = Min(source.Width, destination.Width);
            if (destination.Height > source.Height)
            {
                int topHeight = Max(0, source.Height - 1);
                DrawImageRegion(graphics, image, new Rectangle(destination.X, destination.Y, width, topHeight), new Rectangle(source.X, source.Y, width, topHeight));
                // For example, source height 10 and destination height 40 copy 9 top rows, fill 30
                // rows from one row, then copy the last row.
                int stretchHeight = destination.Height - topHeight - 1;
                if (stretchHeight > 0)
                {
                    // The repeated row is the second-to-last source row, or the only row when the
                    // source is one pixel tall.
                    int stretchY = source.Height > 1 ? source.Bottom - 2 : source.Y;
                    DrawImageRegion(graphics, image, new Rectangle(destination.X, destination.Y + topHeight, width, stretchHeight), new Rectangle(source.X, stretchY, width, 1));
                }
            }
            else
            {
                // When the destination is not taller, the top rows are cut off so that the last
                // source row still lands on the destination's bottom row.
                int topHeight = Max(0, destination.Height - 1);
                DrawImageRegion(graphics, image, new Rectangle(destination.X, destination.Y, width, topHeight), new Rectangle(source.X, source.Y, width, topHeight));
            }
            DrawImageRegion(graphics, image, new Rectangle(destination.X, destination.Bottom - 1, width, 1), new Rectangle(source.X, source.Bottom - 1, width, 1));
        }

        /// <summary>
        /// Copies a left body and a right cap unscaled, at the smaller of the two heights. Nothing
        /// here paints the gap between them when the destination is wider.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DrawCorners(object graphics, object image, Rectangle source, Rectangle destination, int capWidth)
        {
            if (source.Width <= 0 || source.Height <= 0 || destination.Width <= 0 || destination.Height <= 0)
            {
                return;
            }
            int height = Min(source.Height, destination.Height);
            int cap = Max(0, Min(capWidth, Min(source.Width, destination.Width)));
            // For example, source width 50, destination width 80 and cap 10 draw the body at 0..40
            // and the cap at 70..80, taken from source 40..50.
            int bodyWidth = Min(Max(0, source.Width - cap), Max(0, destination.Width - cap));
            DrawImageRegion(graphics, image, new Rectangle(destination.X, destination.Y, bodyWidth, height), new Rectangle(source.X, source.Y, bodyWidth, height));
            DrawImageRegion(graphics, image, new Rectangle(destination.Right - cap, destination.Y, cap, height), new Rectangle(source.Right - cap, source.Y, cap, height));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DrawCentered(object graphics, object image, Rectangle source, Rectangle destination)
        {
            if (source.Width <= 0 || source.Height <= 0 || destination.Width <= 0 || destination.Height <= 0)
            {
                return;
            }
            int width = Min(source.Width, destination.Width);
            int height = Min(source.Height, destination.Height);
            // The shared width and height are centered in both rectangles. For example, a 100x60
            // source and a 40x80 destination copy source offset (30,0) to destination offset
            // (0,10).
            DrawImageRegion(graphics, image,
                new Rectangle(destination.X + (destination.Width - width) / 2, destination.Y + (destination.Height - height) / 2, width, height),
                new Rectangle(source.X + (source.Width - width) / 2, source.Y + (source.Height - height) / 2, width, height));
        }

        /// <summary>
        /// Shows the part of the client area that falls within the visible bounds, placed in a
        /// content rectangle of MinimumSize that is scrolled or centered inside the destination.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ArrangeItems(object graphics, object image, object state, Rectangle source, Rectangle destination)
        {
            LayoutState layout = (LayoutState)state;
            // Without usable layout details, the whole source is handed to
            // DrawImageRegionFromSource instead.
            if (!layout.IsVisible || layout.MinimumSize.Width <= 0 || layout.MinimumSize.Height <= 0)
            {
                DrawImageRegionFromSource(graphics, image, source, destination);
                return;
            }

            // Bounds and ClientBounds are treated as coordinates relative to the source's own
            // origin.
            Rectangle sourceArea = new Rectangle(Point.Empty, source.Size);
            Rectangle visibleArea = IntersectBounds(sourceArea, layout.Bounds);
            Rectangle clientArea = layout.ClientBounds;
            Rectangle visibleClient = IntersectBounds(visibleArea, clientArea);
            if (visibleClient.IsEmpty)
            {
                return;
            }

            int contentWidth = layout.MinimumSize.Width;
            int contentHeight = layout.MinimumSize.Height;
            Rectangle targetArea = new Rectangle(Point.Empty, destination.Size);
            if (targetArea.Width <= 0 || targetArea.Height <= 0)
            {
                return;
            }

            // The scroll is limited so that content never leaves a gap at the far edge. For
            // example, target 200, content 300 and Location.X 150 give a scroll of 100.
            int scrollX = Min(Max(0, layout.Location.X), Max(0, contentWidth - targetArea.Width));
            int scrollY = Min(Max(0, layout.Location.Y), Max(0, contentHeight - targetArea.Height));
            // On each axis, content larger than the target is shifted by the negative scroll, and
            // smaller content is centered. For example, content 300 in a target 400 wide starts at
            // 50.
            Rectangle contentRect = new Rectangle(
                targetArea.X + (targetArea.Width < contentWidth ? -scrollX : (targetArea.Width - contentWidth) / 2),
                targetArea.Y + (targetArea.Height < contentHeight ? -scrollY : (targetArea.Height - contentHeight) / 2),
                contentWidth,
                contentHeight);
            Rectangle visibleContent = IntersectBounds(targetArea, contentRect);
            if (visibleContent.IsEmpty)
            {
                return;
            }

            // Both visible regions are converted to offsets from their own origins so that they
            // can be compared directly.
            int clientLeft = visibleClient.Left - clientArea.Left;
            int clientTop = visibleClient.Top - clientArea.Top;
            int clientRight = visibleClient.Right - clientArea.Left;
            int clientBottom = visibleClient.Bottom - clientArea.Top;
            int contentLeft = visibleContent.Left - contentRect.Left;
            int contentTop = visibleContent.Top - contentRect.Top;
            int contentRight = visibleContent.Right - contentRect.Left;
            int contentBottom = visibleContent.Bottom - contentRect.Top;

            // When the visible client does not cover all the visible content, the document in Tag
            // paints the uncovered content, unless it has been disposed.
            bool covered = clientLeft <= contentLeft && clientTop <= contentTop && clientRight >= contentRight && clientBottom >= contentBottom;
            if (!covered && layout.Tag != null && !IsControlDisposed(layout.Tag))
            {
                Rectangle frame = targetArea;
                frame.Offset(destination.Location);
                Rectangle content = contentRect;
                content.Offset(destination.Location);
                PaintContentOutsideArea(layout.Tag, graphics, frame, content);
            }

            // Only the overlap of the client and content offsets is copied, one to one with no
            // scaling.
            int left = Max(clientLeft, contentLeft);
            int top = Max(clientTop, contentTop);
            int right = Min(clientRight, contentRight);
            int bottom = Min(clientBottom, contentBottom);
            if (right <= left || bottom <= top)
            {
                return;
            }
            int width = right - left;
            int height = bottom - top;
            DrawImageRegion(graphics, image,
                new Rectangle(destination.X + contentRect.X + left, destination.Y + contentRect.Y + top, width, height),
                new Rectangle(source.X + clientArea.X + left, source.Y + clientArea.Y + top, width, height));
        }
    }
}
