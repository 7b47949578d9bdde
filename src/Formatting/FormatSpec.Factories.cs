using System;
using System.IO;
using System.Linq;
using App.Docking5;
using hp;
using ImageFilters2;
using Rendering5;

namespace Formatting
{
    /// <summary>
    /// The sampler side of a spec: the files (parts), the kind of frame they give, the frame rate
    /// and looping. Built before the source, so a bad request fails without one.
    /// </summary>
    public sealed partial class FormatSpec
    {
        private string[] parts;
        private int repeatCount;

        public ImageKind Kind { get; private set; }

        public bool Repeat { get; private set; }

        public string[] GetParts() => parts;

        /// <summary>Frames per second, 1..300.</summary>
        public int GetRepeatCount() => repeatCount;

        /// <summary>The name shown for the sampler: the first file's name.</summary>
        public string GetSuffix() => Path.GetFileName(parts[0]);

        /// <summary>From the multi-frame YUV setup: its file list, else its one path.</summary>
        public static bool TryCreateFromRequest(AnimatedImagePanel.DeviceState state, out FormatSpec spec, out string error)
        {
            string[] files = state.FileNames != null && state.FileNames.Length != 0 ? state.FileNames : new string[] { state.FilePath };
            return TryCreate(files, ImageKind.Field, (int)Math.Round(state.FrameRate), state.Repeat, out spec, out error);
        }

        /// <summary>From raw files decoded by a request; options holds the file names.</summary>
        public static bool TryCreateFromSource(FilterPanel.DecodeRequest request, MatchMode mode, object options, int count, bool loop, out FormatSpec spec, out string error)
        {
            return TryCreate(options as string[], ImageKind.Raw, count, loop, out spec, out error);
        }

        /// <summary>From bitmap files read with a header; options holds the file names.</summary>
        public static bool TryCreateFromValue(object value, object options, int count, bool loop, out FormatSpec spec, out string error)
        {
            return TryCreate(options as string[], ImageKind.BITMAP, count, loop, out spec, out error);
        }

        private static bool TryCreate(string[] files, ImageKind kind, int rate, bool loop, out FormatSpec spec, out string error)
        {
            spec = null;
            files = files == null ? new string[0] : files.Where(name => !string.IsNullOrEmpty(name)).ToArray();
            if (files.Length == 0)
            {
                error = Resources2.ResourceStrings.GetString(243696);
                return false;
            }
            spec = new FormatSpec { parts = files, Kind = kind, repeatCount = ClampRepeat(rate), Repeat = loop };
            error = null;
            return true;
        }
    }
}
