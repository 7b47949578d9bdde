/*
 * Chooses which BitmapSource adapter wraps a view by asking the view two state questions in turn,
 * falling back to ImageAdapter; a null view gives null.
 */
using System.Runtime.CompilerServices;
using Adapters;
using App.Docking3;
using gq;
using Imaging4;
using Imaging5;

namespace Factories
{
    public static class AdapterFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapSource Create(object view)
        {
            if (view == null)
            {
                return null;
            }
            // Order matters: a view that is both selected and engaged gets a BitmapAdapter, and
            // IsEngaged is asked only when IsSelected is false.
            if (CanUseDirect(view))
            {
                return new BitmapAdapter((ImageDockContent)view);
            }
            if (CanUseIndirect(view))
            {
                return new TileImageReader((ImageDockContent)view);
            }
            return new ImageAdapter((ImageDockContent)view);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool CanUseDirect(object view)
        {
            // The first cast happens here, so a view that is not an ImageDockContent throws
            // InvalidCastException before any adapter is built.
            return ((ImageDockContent)view).IsSelected();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool CanUseIndirect(object view)
        {
            return ((ImageDockContent)view).IsEngaged();
        }
    }
}
