using System;
using App.Docking3;
using App.Docking5;
using Decoding2;
using hu;
using ImageFilters2;
using Imaging7;
using Imaging8;
using Reading2;
using Rendering5;
using Resolution;

namespace Loading
{
    /// <summary>
    /// Opens the frame source of a document: raw frames from files (one frame, frames packed in one
    /// file, or one frame in each file), RGB frames from files, or YUV frames from a device state.
    /// A source that cannot be opened gives false with the reader's own message.
    /// </summary>
    internal static class ResultFactory
    {
        public static bool TryBuildArray(object paths, FilterPanel.DecodeRequest request, MatchMode mode, out FrameSource source, out string error)
        {
            source = null;
            ImageHeader header;
            if (!ImageHeader.TryCreate(request, mode, out header, out error))
                return false;
            try
            {
                source = new ImageFileReader((string[])paths, header);
                return true;
            }
            catch (ArgumentException ex)
            {
                error = ex.Message;
                return false;
            }
            catch (InvalidOperationException ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>The request's own file (Make) as the only path.</summary>
        public static bool TryBuildSet(FilterPanel.DecodeRequest request, MatchMode mode, out FrameSource source, out string error)
        {
            return TryBuildArray(new[] { request.Make }, request, mode, out source, out error);
        }

        public static bool TryBuildCollection(object paths, object header, out FrameSource source, out string error)
        {
            source = null;
            error = null;
            try
            {
                source = new App.Imaging6.ImageReader((string[])paths, (App.Imaging5.ImageHeader)header);
                return true;
            }
            catch (ArgumentException ex)
            {
                error = ex.Message;
                return false;
            }
            catch (InvalidOperationException ex)
            {
                error = ex.Message;
                return false;
            }
        }

        public static bool TryResolveEntry(AnimatedImagePanel.DeviceState state, out FrameSource source, out string error)
        {
            source = null;
            ImageDecoder decoder;
            if (!SourceResolver.TryResolveSource(state, out decoder, out error))
                return false;
            source = new FrameReader(decoder, state);
            return true;
        }

        public static bool TryResolve(object content, out FrameSource source, out string error)
        {
            source = null;
            ImageDecoder decoder;
            if (!SourceResolver.TryOpenSource(content, out decoder, out error))
                return false;
            source = new FrameReader(decoder, ((ImageDockContent)content).Metrics);
            return true;
        }
    }
}
