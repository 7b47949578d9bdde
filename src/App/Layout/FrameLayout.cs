/*
 * Holds an immutable set of frame placement values: two extents, a quarter-turn orientation from 0
 * to 3, and transparency and interlacing flags. FromHandle builds one by reading an image dock
 * content's state through the small cast-and-call helpers at the bottom. A null source gives the
 * shared Empty instance. GetLayoutSize turns a requested size into a size of at least 1 by 1,
 * swapping width and height for the odd quarter turns. All values are set once in the constructor
 * through private setters, so instances never change after creation.
 */
using System;
using System.Drawing;
using App.Docking3;

namespace App.Layout
{
    internal sealed partial class FrameLayout
    {
        /// <summary>
        /// All extents are zero, the orientation is zero and both flags are false. It stands in
        /// wherever no source or layout is given.
        /// </summary>
        public static readonly FrameLayout Empty;
        private uint primaryExtent;
        private uint secondaryExtent;
        private uint orientation;
        private bool hasTransparency;
        private bool isInterlaced;

        public FrameLayout(uint primary, uint secondary, uint rotation, bool transparency, bool interlaced)
        {
            EnsureInitialized();
            equ(this);
            SetPrimaryExtent(primary);
            SetSecondaryExtent(secondary);
            // Masking keeps only the quarter-turn count, so a rotation of 5 is stored as 1.
            SetOrientation(rotation & 3u);
            SetHasTransparency(transparency);
            SetIsInterlaced(interlaced);
        }

        public uint GetPrimaryExtent() { return primaryExtent; }
        private void SetPrimaryExtent(uint value) { primaryExtent = value; }
        public uint GetSecondaryExtent() { return secondaryExtent; }
        private void SetSecondaryExtent(uint value) { secondaryExtent = value; }
        public uint GetOrientation() { return orientation; }
        private void SetOrientation(uint value) { orientation = value; }
        public bool GetHasTransparency() { return hasTransparency; }
        private void SetHasTransparency(bool value) { hasTransparency = value; }
        public bool GetIsInterlaced() { return isInterlaced; }
        private void SetIsInterlaced(bool value) { isInterlaced = value; }

        public static FrameLayout FromHandle(object source)
        {
            if (source == null) return Empty;
            // The secondary extent is the panel value as a number, but only while the source
            // reports itself selected; otherwise it is 0.
            var secondary = (uint)(IsHandleValid(source) ? (int)GetFrameInfo(source) : 0);
            // The orientation comes from the source's drag state and is masked to 0 to 3 by the
            // constructor.
            return new FrameLayout(GetSourceWidth(source), secondary, (uint)(int)GetSourceSizeMode(source), GetSourceTransparency(source), GetSourceInterlaced(source));
        }

        public Size GetLayoutSize(int width, int height)
        {
            // Zero or negative sizes are clamped, so a request of 0 by -5 becomes 1 by 1.
            width = MaxOf(1, width);
            height = MaxOf(1, height);
            // Odd quarter turns swap the axes: 200 by 100 with orientation 1 gives 100 by 200.
            if (GetOrientation() == 1u || GetOrientation() == 3u) return new Size(height, width);
            return new Size(width, height);
        }

        /// <summary>
        /// Empty is created once, after EnsureInitialized has run, through the same constructor as
        /// every other instance.
        /// </summary>
        static FrameLayout() { EnsureInitialized(); Empty = new FrameLayout(0u, 0u, 0u, false, false); }
        internal static void EnsureInitialized() { Diagnostics2.Bootstrapper.agzk(); }
        internal static void equ(object layout) { }
        /// <summary>
        /// Each source helper casts to ImageDockContent, so passing any other type throws
        /// InvalidCastException.
        /// </summary>
        internal static bool IsHandleValid(object source) { return ((ImageDockContent)source).IsSelected(); }
        internal static ImageDockContent.DockPanel2 GetFrameInfo(object source) { return ((ImageDockContent)source).Panel; }
        internal static uint GetSourceWidth(object source) { return ((ImageDockContent)source).GetModeCode(); }
        internal static ImageDockContent.DockAlignment GetSourceSizeMode(object source) { return ((ImageDockContent)source).DragState(); }
        internal static bool GetSourceTransparency(object source) { return ((ImageDockContent)source).IsDragging2(); }
        internal static bool GetSourceInterlaced(object source) { return ((ImageDockContent)source).IsResizing(); }
        internal static int MaxOf(int a, int b) { return Math.Max(a, b); }
    }
}
