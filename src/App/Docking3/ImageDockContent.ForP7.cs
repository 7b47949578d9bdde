using System;

namespace App.Docking3
{
    // The members the editor panel calls on a document.
    public partial class ImageDockContent
    {
        /// <summary>The editor panel's scroll offset, kept per document.</summary>
        internal void SetOffsetX(int value) => OffsetX = value;

        internal int OffsetX2() => OffsetX;

        /// <summary>The editor panel's expanded sections, one bit a section, kept per document.</summary>
        internal void SetOffsetY(int value) => OffsetY = value;

        internal int OffsetY2() => OffsetY;

        /// <summary>
        /// Decodes the document's raw source again under its current settings: at once, or queued
        /// behind the pending messages, after which loaded hears whether a new image came. False
        /// when the document renders no raw source, so the caller renders it directly.
        /// </summary>
        internal bool TryQueueLoad(bool queue, Action<bool> loaded)
        {
            if (!CanRenderSource())
                return false;
            Action decode = () =>
            {
                object shown = SourceImage;
                LoadBitmap2();
                Invalidate();
                loaded?.Invoke(SourceImage != shown);
            };
            if (queue && IsHandleCreated)
                BeginInvoke(decode);
            else
                decode();
            return true;
        }
    }
}
