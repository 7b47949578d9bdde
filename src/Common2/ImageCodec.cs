using System;
using App.Docking3;
using ImageFilters2;

namespace Common2
{
    /// <summary>
    /// Copies of the decode settings of raw documents, so a renderer can change its copy without
    /// touching the document's own.
    /// </summary>
    internal static partial class ImageCodec
    {
        /// <summary>
        /// The request is a struct, so the copy has its own fields; with deep its level, gain and
        /// tone tables are copied too, otherwise they stay shared with the original.
        /// </summary>
        public static FilterPanel.DecodeRequest CopyState(FilterPanel.DecodeRequest request, bool deep)
        {
            if (deep)
            {
                request.RawImage = CopyTable(request.RawImage);
                request.CurveTable = CopyTable(request.CurveTable);
                request.ColorMatrix = CopyTable(request.ColorMatrix);
                request.WhiteBalance = CopyTable(request.WhiteBalance);
            }
            return request;
        }

        /// <summary>The document's current decode settings, copied as CopyState does.</summary>
        public static FilterPanel.DecodeRequest ExtractSettings(ImageDockContent content, bool deep)
        {
            return CopyState(content.Options, deep);
        }

        /// <summary>
        /// Gives the request its four channel gains (fixed point, 1024 = 1.0): a missing or zero
        /// gain becomes 1024, as the settings loader fills them.
        /// </summary>
        public static FilterPanel.DecodeRequest ClampGains(FilterPanel.DecodeRequest request)
        {
            ushort[] gains = new ushort[4];
            for (int index = 0; index < gains.Length; index++)
            {
                ushort gain = request.ColorMatrix != null && index < request.ColorMatrix.Length ? request.ColorMatrix[index] : (ushort)0;
                gains[index] = gain == 0 ? (ushort)1024 : gain;
            }
            request.ColorMatrix = gains;
            return request;
        }

        private static ushort[] CopyTable(ushort[] table)
        {
            return table == null ? null : (ushort[])table.Clone();
        }
    }
}
