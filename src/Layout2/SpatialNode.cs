/*
 * Provides hit-testing over a list of rectangles, each paired with a dirty flag: FindNodeAt finds
 * the node under a point, and the other two finders report which of eight edge handles a point is
 * near. All three walk the list from its last entry to its first, so later entries win over
 * earlier ones. They read the list only through the CountNodes, GetNodeAt, GetNodeBounds and
 * IsNodeDirty helpers, which cast the untyped arguments to ArrayList and SpatialNode.
 */
using System.Drawing;
using System.Collections;

namespace Layout2
{
    /// <summary>
    /// Holds a rectangle and a dirty flag behind plain accessors; the finders read the flag only in
    /// FindNearestNode.
    /// </summary>
    public sealed class SpatialNode
    {
        /// <summary>
        /// NotifyHost runs on every construction, before either field is assigned.
        /// </summary>
        public SpatialNode(Rectangle bounds, bool isDirty)
        {
            NotifyHost();
            SetBounds(bounds);
            SetIsDirty(isDirty);
        }

        public Rectangle GetBounds()
        {
            return this.bounds;
        }

        public void SetBounds(Rectangle bounds)
        {
            this.bounds = bounds;
        }

        public bool GetIsDirty()
        {
            return this.isDirty;
        }

        public void SetIsDirty(bool isDirty)
        {
            this.isDirty = isDirty;
        }

        /// <summary>
        /// Rectangle.Contains includes the left and top edges and excludes the right and bottom, so
        /// a point at (Right, y) misses. Returns null when no rectangle matches or the list is
        /// empty.
        /// </summary>
        public static SpatialNode FindNodeAt(object nodes, int x, int y)
        {
            for (int index = CountNodes(nodes) - 1; index >= 0; index--)
            {
                SpatialNode node = (SpatialNode)GetNodeAt(nodes, index);
                Rectangle bounds = GetNodeBounds(node);
                if (bounds.Contains(x, y))
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Only nodes whose dirty flag is true are tested. Each handle zone is the half-open range
        /// [v - tolerance, v + tolerance) on both axes. Handles are numbered 1 to 3 along the top
        /// (left, center, right), 4 and 5 at mid-height (left, right) and 6 to 8 along the bottom.
        /// The out value is 0 when nothing matches.
        /// </summary>
        public static SpatialNode FindNearestNode(object nodes, int x, int y, int tolerance, out int handle)
        {
            for (int index = CountNodes(nodes) - 1; index >= 0; index--)
            {
                SpatialNode node = (SpatialNode)GetNodeAt(nodes, index);
                if (!IsNodeDirty(node))
                {
                    continue;
                }
                Rectangle bounds = GetNodeBounds(node);
                int left = bounds.Left;
                int top = bounds.Top;
                int right = bounds.Right;
                int bottom = bounds.Bottom;
                // The top band is tested first, so on a rectangle shorter than twice the tolerance
                // the top handles win over the bottom ones. A point in the top band that misses
                // all three top handles moves on to the next node; the bottom band is not checked.
                if (y >= top - tolerance && y < top + tolerance)
                {
                    if (x >= left - tolerance && x < left + tolerance)
                    {
                        handle = 1;
                        return node;
                    }
                    if (x >= right - tolerance && x < right + tolerance)
                    {
                        handle = 3;
                        return node;
                    }
                    // Integer division. For left 10, right 110 and tolerance 3, centerX is 60, so
                    // x from 57 to 62 gives handle 2.
                    int centerX = (left + right) / 2;
                    if (x >= centerX - tolerance && x < centerX + tolerance)
                    {
                        handle = 2;
                        return node;
                    }
                }
                else if (y >= bottom - tolerance && y < bottom + tolerance)
                {
                    if (x >= left - tolerance && x < left + tolerance)
                    {
                        handle = 6;
                        return node;
                    }
                    if (x >= right - tolerance && x < right + tolerance)
                    {
                        handle = 8;
                        return node;
                    }
                    int centerX = (left + right) / 2;
                    if (x >= centerX - tolerance && x < centerX + tolerance)
                    {
                        handle = 7;
                        return node;
                    }
                }
                else
                {
                    // The mid-height row has only left and right handles; there is no center
                    // handle here.
                    int centerY = (top + bottom) / 2;
                    if (y >= centerY - tolerance && y < centerY + tolerance)
                    {
                        if (x >= left - tolerance && x < left + tolerance)
                        {
                            handle = 4;
                            return node;
                        }
                        if (x >= right - tolerance && x < right + tolerance)
                        {
                            handle = 5;
                            return node;
                        }
                    }
                }
            }
            handle = 0;
            return null;
        }

        /// <summary>
        /// Unlike FindNearestNode, this ignores the dirty flag and splits the y axis into
        /// consecutive bands, so whole edges match and not just handle points. Example: bounds at
        /// left 10, top 20, width 100 and height 50, with tolerance 3 and point (50, 20). The point
        /// lands in the top band [17, 23), and x lies in [13, 107), so the result is handle 2.
        /// </summary>
        public static SpatialNode FindNodeInGap(object nodes, int x, int y, int tolerance, out int handle)
        {
            for (int index = CountNodes(nodes) - 1; index >= 0; index--)
            {
                SpatialNode node = (SpatialNode)GetNodeAt(nodes, index);
                Rectangle bounds = GetNodeBounds(node);
                int left = bounds.Left;
                int top = bounds.Top;
                int right = bounds.Right;
                int bottom = bounds.Bottom;
                if (y < top - tolerance)
                {
                    continue;
                }
                if (y < top + tolerance)
                {
                    if (x < left - tolerance || x >= right + tolerance)
                    {
                        continue;
                    }
                    if (x < left + tolerance)
                    {
                        handle = 1;
                        return node;
                    }
                    if (x < right - tolerance)
                    {
                        handle = 2;
                        return node;
                    }
                    handle = 3;
                    return node;
                }
                // Between the top and bottom bands only the left and right edge strips match.
                // Interior points and points past the right strip continue to the next node.
                if (y < bottom - tolerance)
                {
                    if (x < left - tolerance)
                    {
                        continue;
                    }
                    if (x < left + tolerance)
                    {
                        handle = 4;
                        return node;
                    }
                    if (x >= right - tolerance && x < right + tolerance)
                    {
                        handle = 5;
                        return node;
                    }
                    continue;
                }
                // A point at or below bottom + tolerance matches no branch and falls through to
                // the next node.
                if (y < bottom + tolerance)
                {
                    if (x < left - tolerance || x >= right + tolerance)
                    {
                        continue;
                    }
                    if (x < left + tolerance)
                    {
                        handle = 6;
                        return node;
                    }
                    if (x < right - tolerance)
                    {
                        handle = 7;
                        return node;
                    }
                    handle = 8;
                    return node;
                }
            }
            handle = 0;
            return null;
        }

        internal static void NotifyHost()
        {
            Diagnostics2.Bootstrapper.agzk();
        }

        /// <summary>
        /// Throws InvalidCastException if nodes is not an ArrayList. It throws
        /// NullReferenceException when nodes is null.
        /// </summary>
        internal static int CountNodes(object nodes)
        {
            return ((ArrayList)nodes).Count;
        }

        /// <summary>
        /// The finders cast each element to SpatialNode, so any other element type throws.
        /// </summary>
        internal static object GetNodeAt(object nodes, int index)
        {
            return ((ArrayList)nodes)[index];
        }

        internal static Rectangle GetNodeBounds(object node)
        {
            return ((SpatialNode)node).GetBounds();
        }

        internal static bool IsNodeDirty(object node)
        {
            return ((SpatialNode)node).GetIsDirty();
        }

        private Rectangle bounds;

        private bool isDirty;
    }
}
