/*
 * Turns one of three kinds of input (a device state, a decode request with a match mode, or a
 * plain value) into a StackSampler, and reports failure through a false return and an error
 * string. Each public path first builds a FormatSpec and then asks ResultFactory for a
 * FrameSource. It stops at the first step that fails, keeping that step's error. Paths that take
 * an owner finish in TryCreateResult, which also needs a codec and disposes the source when it
 * cannot pass it on.
 */
using App.Docking3;
using App.Docking5;
using App.Media;
using App.Packaging;
using Formatting;
using gw;
using hp;
using hu;
using ImageFilters2;
using Loading;
using Rendering5;
using Resources2;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace App.Exporting
{
    public static class ResultResolver
    {
        /// <summary>
        /// Owner-less variant: the sampler is built from the source and spec alone, so no codec
        /// lookup or owner check takes place.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryResolveHandle(AnimatedImagePanel.DeviceState state, out StackSampler result, out string error)
        {
            result = null;
            if (!FormatSpec.TryCreateFromRequest(state, out FormatSpec spec, out error)) return false;
            if (!ResultFactory.TryResolveEntry(state, out FrameSource source, out error)) return false;
            result = new StackSampler(source, spec);
            return true;
        }

        /// <summary>
        /// Same two steps as TryResolveHandle, but construction goes through TryCreateResult, so a
        /// null or disposed owner or a failed codec lookup still returns false after the source was
        /// resolved.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryResolveWithState(AnimatedImagePanel.DeviceState state, object owner, out StackSampler result, out string error)
        {
            result = null;
            if (!FormatSpec.TryCreateFromRequest(state, out FormatSpec spec, out error)) return false;
            if (!ResultFactory.TryResolveEntry(state, out FrameSource source, out error)) return false;
            return TryCreateResult(source, spec, owner, out result, out error);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryProcessRequest(FilterPanel.DecodeRequest request, MatchMode mode, object options, int count, bool loop, out StackSampler result, out string error)
        {
            result = null;
            FormatSpec spec;
            if (!FormatSpec.TryCreateFromSource(request, mode, options, count, loop, out spec, out error)) return false;
            // The spec's parts, taken through ResolveHandleValue, are the first input to the array
            // build, so the spec must exist before the source can be built.
            if (!ResultFactory.TryBuildArray(ResolveHandleValue(spec), request, mode, out FrameSource source, out error)) return false;
            result = new StackSampler(source, spec);
            return true;
        }

        /// <summary>
        /// Owner variant of TryProcessRequest written as nested checks; on any failure result stays
        /// null and error holds whatever the failing step wrote.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryDispatchResult(FilterPanel.DecodeRequest request, MatchMode mode, object options, int count, bool loop, object owner, out StackSampler result, out string error)
        {
            result = null;
            if (FormatSpec.TryCreateFromSource(request, mode, options, count, loop, out FormatSpec spec, out error))
            {
                if (ResultFactory.TryBuildArray(ResolveHandleValue(spec), request, mode, out FrameSource source, out error)) return TryCreateResult(source, spec, owner, out result, out error);
            }
            return false;
        }

        /// <summary>
        /// Value-based path that TryRouteRequest uses for Sequence input; it mirrors
        /// TryProcessRequest but builds the source as a collection from the value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryFinishResolve(object value, object options, int count, bool loop, out StackSampler result, out string error)
        {
            result = null;
            if (!FormatSpec.TryCreateFromValue(value, options, count, loop, out FormatSpec spec, out error)) return false;
            if (!ResultFactory.TryBuildCollection(ResolveHandleValue(spec), value, out FrameSource source, out error)) return false;
            result = new StackSampler(source, spec);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryValidateResult(object value, object options, int count, bool loop, object owner, out StackSampler result, out string error)
        {
            result = null;
            if (!FormatSpec.TryCreateFromValue(value, options, count, loop, out FormatSpec spec, out error)) return false;
            if (!ResultFactory.TryBuildCollection(ResolveHandleValue(spec), value, out FrameSource source, out error)) return false;
            return TryCreateResult(source, spec, owner, out result, out error);
        }

        /// <summary>
        /// Chooses the path by kind: Animation uses request and mode and ignores value, while
        /// Sequence uses value and ignores request and mode. Any other kind fails with a resource
        /// text as the error and no sampler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryRouteRequest(ImageKind kind, MatchMode mode, object options, FilterPanel.DecodeRequest request, object value, int count, bool loop, out StackSampler result, out string error)
        {
            if (kind == ImageKind.Animation) return TryProcessRequest(request, mode, options, count, loop, out result, out error);
            if (kind == ImageKind.Sequence) return TryFinishResolve(value, options, count, loop, out result, out error);
            result = null;
            error = (string)LoadResourceText(0x3FB44);
            return false;
        }

        /// <summary>
        /// Takes ownership of source: every failure path disposes a non-null source, so a caller
        /// that gets only false and an error has nothing to release. owner must be a Control for
        /// the disposed check and an ImageDockContent for the sampler, or the casts throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool TryCreateResult(object source, object spec, object owner, out StackSampler result, out string error)
        {
            result = null;
            // A null owner and an already disposed control lead to the same failure and the same
            // resource error text.
            if (owner != null && !IsControlDisposed(owner))
            {
                // The codec is chosen by the spec's Kind; when the lookup fails, error keeps the
                // text the factory set, and only the source is cleaned up here.
                if (CodecFactory.TryCreateCodec(GetEntryKind(spec), out ComponentBase codec, out error))
                {
                    result = new StackSampler((FrameSource)source, codec, (ImageDockContent)owner, (FormatSpec)spec);
                    return true;
                }

                if (source != null) DisposeObject(source);
                return false;
            }

            if (source != null) DisposeObject(source);
            error = (string)LoadResourceText(0x3FBCA);
            return false;
        }

        /// <summary>
        /// These helpers cast their object argument to the expected type, so passing anything else
        /// throws InvalidCastException instead of returning a failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ResolveHandleValue(object e)
        {
            return ((FormatSpec)e).GetParts();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object LoadResourceText(int e)
        {
            return ResourceStrings.GetText(e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsControlDisposed(object e)
        {
            return ((Control)e).IsDisposed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposeObject(object e)
        {
            ((IDisposable)e).Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static ImageKind GetEntryKind(object e)
        {
            return ((FormatSpec)e).Kind;
        }
    }
}
