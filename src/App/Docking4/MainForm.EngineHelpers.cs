/*
 * Static adapters that take loosely typed object arguments, cast each to a concrete WinForms,
 * System.Drawing, dock-suite, threading or application type, and forward to a single member,
 * operator or library call. Every helper is marked NoInlining, so each stays a separate call frame
 * instead of being folded into its callers. None of them keeps state: the bitmap cache dictionary,
 * command queue, cancellation sources, panels and processes are all owned by callers and passed
 * in. A wrong runtime type makes the cast throw InvalidCastException, and where an instance member
 * is called on a cast argument, a null there fails with NullReferenceException.
 */
using AForge.Imaging;
using AForge.Imaging.Filters;
using Animation;
using App.Docking2;
using App.Docking3;
using App.Docking5;
using App.Reporting2;
using App.Rendering;
using App.Ui2;
using Bayer.Demosaicing;
using gg;
using Hosting;
using ImageChannels;
using ImageFilters2;
using Imaging.Histograms;
using Launcher;
using ProfileSync;
using PropertyGridDocking;
using Rendering2;
using Rendering4;
using Resolution;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using WF = System.Windows.Forms;
using MetadataDescriptor = Imaging.Metadata.ImageDescriptor;

namespace App.Docking4;

public partial class MainForm : Form, IDockHost
{
  /// <summary>
  /// Empties the bitmap cache passed in as object. Dictionary.Clear drops only the references, so a
  /// Bitmap still held in it is not disposed here; the caller must dispose it first if its GDI+
  /// memory is to be released promptly.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void ClearBitmapCache(object cache)
  {
    ((Dictionary<BitmapCacheKey, Bitmap>)cache).Clear();
  }

  /// <summary>
  /// Returns whatever the dock content's GetThumbnail produces, typed as object so callers cast it
  /// themselves.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object ExtractEngineState(object content)
  {
    return ((ImageDockContent)content).GetThumbnail();
  }

  /// <summary>
  /// Entry count of the same bitmap cache dictionary that ClearBitmapCache empties; it reads 0
  /// right after a clear.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int GetBitmapCacheCount(object cache)
  {
    return ((Dictionary<BitmapCacheKey, Bitmap>)cache).Count;
  }

  /// <summary>
  /// Count of a List&lt;BitmapCacheKey&gt;; an empty list gives 0, which callers can test before
  /// indexing into the keys.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int GetKeyListCount(object keys)
  {
    return ((List<BitmapCacheKey>)keys).Count;
  }

  /// <summary>
  /// The three Fetch helpers share one signature (source, key) and differ only in the private
  /// converter they call: ConvertToRgb24 here, LoadImageBitmap and DecodeToBitmap below. None of
  /// them adds caching of its own.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private static object FetchBitmapForKey(object source, BitmapCacheKey key)
  {
    return ConvertToRgb24(source, key);
  }

  /// <summary>
  /// Forwards both arguments to LoadImageBitmap and returns its result untouched.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private static object FetchTileForKey(object source, BitmapCacheKey key)
  {
    return LoadImageBitmap(source, key);
  }

  /// <summary>
  /// Forwards both arguments to DecodeToBitmap and returns its result untouched.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private static object FetchLayerForKey(object source, BitmapCacheKey key)
  {
    return DecodeToBitmap(source, key);
  }

  /// <summary>
  /// Pins the bitmap's pixels for direct memory access and returns the BitmapData as object. Every
  /// successful call must be matched by UnlockBitmapBits with the same bitmap and this returned
  /// object; until then the bitmap cannot be locked again or drawn. The rectangle must lie inside
  /// the bitmap, or GDI+ throws. The format may differ from the bitmap's own, in which case GDI+
  /// converts: asking for Format24bppRgb on a 32-bit image gives 3 bytes per pixel in the locked
  /// buffer.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object LockBitmapBits(object bitmap, Rectangle rect, System.Drawing.Imaging.ImageLockMode mode, System.Drawing.Imaging.PixelFormat format)
  {
    return ((Bitmap)bitmap).LockBits(rect, mode, format);
  }

  /// <summary>
  /// Address of the first pixel of the first row of the locked data; it is valid only between
  /// LockBitmapBits and UnlockBitmapBits.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static IntPtr GetBitmapDataScan0(object data)
  {
    return ((System.Drawing.Imaging.BitmapData)data).Scan0;
  }

  /// <summary>
  /// Byte step from one row to the next in the locked buffer, padded to a 4-byte boundary: a
  /// 10-pixel-wide 24bpp lock has 30 bytes of pixels and a stride of 32. It is negative for a
  /// bottom-up bitmap, so row addresses should be computed as Scan0 + y * stride rather than by
  /// assuming a positive step.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int GetBitmapDataStride(object data)
  {
    return ((System.Drawing.Imaging.BitmapData)data).Stride;
  }

  /// <summary>
  /// Ends the lock taken by LockBitmapBits. For a WriteOnly or ReadWrite lock in a converted
  /// format, this is where the written pixels are copied back into the bitmap, so changes are not
  /// visible in the bitmap before this call.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void UnlockBitmapBits(object bitmap, object data)
  {
    ((Bitmap)bitmap).UnlockBits((System.Drawing.Imaging.BitmapData)data);
  }

  /// <summary>
  /// Returns the int that SourceResolver.GetFrameSize reports for the source object.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int ReadTrackedObject(object source)
  {
    return SourceResolver.GetFrameSize(source);
  }

  /// <summary>
  /// Hands one cache key, the panel's device state and the target object unchanged to
  /// ProcessTileRequest; it returns nothing itself.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private static void DispatchTileRequest(object source, AnimatedImagePanel.DeviceState state, BitmapCacheKey key, object target)
  {
    ProcessTileRequest(source, state, key, target);
  }

  /// <summary>
  /// Forwards the profile object to ProfileWriter.SyncProfile; this method disposes nothing itself.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void ReleaseResource(object profile)
  {
    ProfileWriter.SyncProfile(profile);
  }

  /// <summary>
  /// Passes the flag to the dock content's UpdateDocumentStates.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void SetEngineFlag(object content, bool value)
  {
    ((ImageDockContent)content).UpdateDocumentStates(value);
  }

  /// <summary>
  /// Returns the framework's shared arrow cursor from Cursors; it is owned by WinForms, so callers
  /// must not dispose it.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetArrowCursor()
  {
    return Cursors.Arrow;
  }

  /// <summary>
  /// Assigns the cursor to the control. WinForms accepts null here, and the control then falls back
  /// to its parent's or the default cursor.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void SetControlCursor(object control, object cursor)
  {
    ((Control)control).Cursor = (Cursor)(object)cursor;
  }

  /// <summary>
  /// Delegates to IsSameEntry with the two objects and their indices in the order received and
  /// returns its Boolean.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static bool ProcessInputEvent(object first, int firstIndex, object second, int secondIndex)
  {
    return IsSameEntry(first, firstIndex, second, secondIndex);
  }

  /// <summary>
  /// Rectangle equality compares X, Y, Width and Height, so two empty rectangles at different
  /// places, (0,0,0,0) and (5,5,0,0), are not equal.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static bool AreRectanglesEqual(Rectangle first, Rectangle second)
  {
    return first == second;
  }

  /// <summary>
  /// Passes four ints and a region to BayerDemosaic.Demosaic in the order received;
  /// LoadImageFrameCancellable takes the same six arguments plus an extra int and a token.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object LoadImageFrame(object source, int valueA, int valueB, int valueC, int valueD, Rectangle region)
  {
    return BayerDemosaic.Demosaic(source, valueA, valueB, valueC, valueD, region);
  }

  /// <summary>
  /// Returns the Model of a ColorPanel as object.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetDocumentModel(object panel)
  {
    return ((ColorPanel)panel).Model;
  }

  /// <summary>
  /// Passes the options to SetSourceInfo on an ImageDescriptor, which is a different type from the
  /// MetadataDescriptor alias that DecodeFrame returns.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void ApplyImageLayerOptions(object descriptor, ImageOptions options)
  {
    ((ImageDescriptor)descriptor).SetSourceInfo(options);
  }

  /// <summary>
  /// Returns Rows() of the dock content.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int GetEngineCounter(object content)
  {
    return ((ImageDockContent)content).Rows();
  }

  /// <summary>
  /// Returns Index() of the dock content.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int GetEngineSize(object content)
  {
    return ((ImageDockContent)content).Index();
  }

  /// <summary>
  /// Returns the clip's GetStartIndex result.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int GetPageIndex(object clip)
  {
    return ((AnimationClip)clip).GetStartIndex();
  }

  /// <summary>
  /// The frame getters from here to GetFrameCompression each read one property or method of an
  /// ImageBuffer without validation, so a buffer reporting zero width or height is passed on as is.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int GetFrameWidth(object buffer)
  {
    return ((ImageBuffer)buffer).Width;
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int GetFrameHeight(object buffer)
  {
    return ((ImageBuffer)buffer).Height;
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int GetFrameBitDepth(object buffer)
  {
    return ((ImageBuffer)buffer).BitDepth;
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int GetFrameChannelCount(object buffer)
  {
    return ((ImageBuffer)buffer).GetChannels();
  }

  /// <summary>
  /// Returns the buffer's GetPlanes() result.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int GetFrameRowBytes(object buffer)
  {
    return ((ImageBuffer)buffer).GetPlanes();
  }

  /// <summary>
  /// Storage format and compression come back as object; callers cast them to the buffer's own
  /// types.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetFrameStorageFormat(object buffer)
  {
    return ((ImageBuffer)buffer).StorageFormat;
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetFrameCompression(object buffer)
  {
    return ((ImageBuffer)buffer).GetCompression();
  }

  /// <summary>
  /// Parses the buffer header through MetadataDescriptor.ParseHeader, the Imaging.Metadata type
  /// aliased at the top, and unlike most helpers here returns it strongly typed.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static MetadataDescriptor DecodeFrame(object buffer, FilterPanel.DecodeRequest request)
  {
    return MetadataDescriptor.ParseHeader((ImageBuffer)buffer, request);
  }

  /// <summary>
  /// Width and Height of an ImageDescriptor, read straight from its properties.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int GetLayerWidth(object descriptor)
  {
    return ((ImageDescriptor)descriptor).Width;
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int GetLayerHeight(object descriptor)
  {
    return ((ImageDescriptor)descriptor).Height;
  }

  /// <summary>
  /// The cast to string means a non-string argument throws InvalidCastException, while null passes
  /// through to SetDescription.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void SetLayerName(object descriptor, object description)
  {
    ((ImageDescriptor)descriptor).SetDescription((string)description);
  }

  /// <summary>
  /// Builds a histogram over the region through HistogramBuilder.BuildScoped; BuildFromRaw and
  /// BuildCore below are the raw and token-aware entry points of the same builder.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object ResizeImageRegion(object source, Rectangle region, ImageOptions options)
  {
    return HistogramBuilder.BuildScoped(source, region, options);
  }

  /// <summary>
  /// Returns the dock content's GetBitmap result as object.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetEngineBuffer(object content)
  {
    return ((ImageDockContent)content).GetBitmap();
  }

  /// <summary>
  /// Creates a channel image for the region of a source through
  /// ChannelImageFactory.CreateImageFromSource; RenderTileCancellable is the token-aware path
  /// through BuildImage.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object RenderTileRegion(object source, Rectangle region, ImageOptions options)
  {
    return ChannelImageFactory.CreateImageFromSource(source, region, options);
  }

  /// <summary>
  /// Signals cancellation on the token source; cancellable work sees it only when it next checks
  /// its token. Cancel on a disposed source throws ObjectDisposedException, so this must run before
  /// DisposeCancellationSource.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void CancelOperation(object tokenSource)
  {
    ((System.Threading.CancellationTokenSource)tokenSource).Cancel();
  }

  /// <summary>
  /// Forwards the worker object to StopWorker.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void ShutdownWorker(object worker)
  {
    StopWorker(worker);
  }

  /// <summary>
  /// Returns EntriesEqual for the two objects, keeping their order.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static bool IsWorkerActive(object worker, object other)
  {
    return EntriesEqual(worker, other);
  }

  /// <summary>
  /// Once CancelOperation has run, this reads true and stays true, since a cancelled token source
  /// cannot be reset.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static bool IsOperationCancelled(object tokenSource)
  {
    return ((System.Threading.CancellationTokenSource)tokenSource).IsCancellationRequested;
  }

  /// <summary>
  /// Builds a histogram from raw source data with two ints and a region through
  /// HistogramBuilder.BuildFromRaw.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object ResizeImageToFit(object source, int valueA, int valueB, Rectangle region, ImageOptions options)
  {
    return HistogramBuilder.BuildFromRaw(source, valueA, valueB, region, options);
  }

  /// <summary>
  /// Token-aware build: BuildCore receives the token, so cancelling its source through
  /// CancelOperation can stop a running build; whether that returns early or throws
  /// OperationCanceledException is up to BuildCore.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object ResizeImageCancellable(object source, Rectangle region, ImageOptions options, System.Threading.CancellationToken token)
  {
    return HistogramBuilder.BuildCore(source, region, options, token);
  }

  /// <summary>
  /// Cancellable form of LoadImageFrame: the same four ints and region, then an extra int and the
  /// token, all passed to BayerDemosaic.DemosaicCore in order.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object LoadImageFrameCancellable(object source, int valueA, int valueB, int valueC, int valueD, Rectangle region, int valueE, System.Threading.CancellationToken token)
  {
    return BayerDemosaic.DemosaicCore(source, valueA, valueB, valueC, valueD, region, valueE, token);
  }

  /// <summary>
  /// Builds the image from the panel's device state and an index rather than from a source object,
  /// passing the token to ChannelImageFactory.BuildImage.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object RenderTileCancellable(AnimatedImagePanel.DeviceState state, int index, Rectangle region, ImageOptions options, System.Threading.CancellationToken token)
  {
    return ChannelImageFactory.BuildImage(state, index, region, options, token);
  }

  /// <summary>
  /// Disposes the token source; it should run only after cancellation and once no work still reads
  /// its Token, because both Cancel and Token throw ObjectDisposedException afterwards.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void DisposeCancellationSource(object tokenSource)
  {
    ((System.Threading.CancellationTokenSource)tokenSource).Dispose();
  }

  /// <summary>
  /// Returns IsAllSelected() of the histogram panel.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static bool IsDockPanelVisible(object panel)
  {
    return ((HistogramPanel)panel).IsAllSelected();
  }

  /// <summary>
  /// Returns IsNoneSelected() of the histogram panel.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static bool IsDockPanelFloating(object panel)
  {
    return ((HistogramPanel)panel).IsNoneSelected();
  }

  /// <summary>
  /// Makes the descriptor the histogram panel's active document through SetActiveDocument.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void AddDockLayer(object panel, object descriptor)
  {
    ((HistogramPanel)panel).SetActiveDocument((ImageDescriptor)descriptor);
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void SetDockDocument(object panel, object colorPanel)
  {
    ((HistogramPanel)panel).SetImage((ColorPanel)colorPanel);
  }

  /// <summary>
  /// Passes the descriptor to the histogram panel's QueueDocument.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void RemoveDockLayer(object panel, object descriptor)
  {
    ((HistogramPanel)panel).QueueDocument((ImageDescriptor)descriptor);
  }

  /// <summary>
  /// The argument must be a Bitmap or null; null passes through to SetBitmap.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void SetDockBitmap(object panel, object bitmap)
  {
    ((HistogramPanel)panel).SetBitmap((Bitmap)bitmap);
  }

  /// <summary>
  /// Passes both flags, in order, to the histogram panel's ReloadSourceItems.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void ApplyDockState(object panel, bool first, bool second)
  {
    ((HistogramPanel)panel).ReloadSourceItems(first, second);
  }

  /// <summary>
  /// Returns IsStamped() of the dock content.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static bool IsEngineReady(object content)
  {
    return ((ImageDockContent)content).IsStamped();
  }

  /// <summary>
  /// The stamp is unsigned, so comparisons should stay in uint; casting to int would turn values
  /// above int.MaxValue negative.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static uint GetEngineFlags(object content)
  {
    return ((ImageDockContent)content).CacheStamp();
  }

  /// <summary>
  /// Gives a Bitmap to the property grid panel's ApplyImage.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void AddBitmapToSink(object panel, object bitmap)
  {
    ((PropertyGridPanel)panel).ApplyImage((Bitmap)bitmap);
  }

  /// <summary>
  /// SelectedIndex is -1 in ListBox and ComboBox when nothing is selected, so it must be checked
  /// before use as an index.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int GetSelectedIndex(object list)
  {
    return ((ListControl)list).SelectedIndex;
  }

  /// <summary>
  /// Gives a ColorPanel to the property grid panel's SetModel.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void AddDocumentToSink(object panel, object colorPanel)
  {
    ((PropertyGridPanel)panel).SetModel((ColorPanel)colorPanel);
  }

  /// <summary>
  /// Selects the descriptor in the property grid panel through SelectItem.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void AddLayerToSink(object panel, object descriptor)
  {
    ((PropertyGridPanel)panel).SelectItem((ImageDescriptor)descriptor);
  }

  /// <summary>
  /// Writes one record of text, an int, a long and a double; FlushSink calls FlushRecords on the
  /// same panel.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void WriteSinkEntry(object panel, object text, int count, long size, double value)
  {
    ((PropertyGridPanel)panel).WriteRecord((string)text, count, size, value);
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void FlushSink(object panel)
  {
    ((PropertyGridPanel)panel).FlushRecords();
  }

  /// <summary>
  /// Extended form of WriteSinkEntry with two ints before the size and value.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void WriteSinkRecord(object panel, object text, int first, int second, long size, double value)
  {
    ((PropertyGridPanel)panel).WriteExtendedRecord((string)text, first, second, size, value);
  }

  /// <summary>
  /// Returns the drag event's IDataObject, to be passed to HasDragDataFormat or GetDragDataFormat.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetDragData(object args)
  {
    return ((DragEventArgs)args).Data;
  }

  /// <summary>
  /// GetDataPresent with a string format also returns true when the stored data can be converted to
  /// that format, not only when it is stored in it.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static bool HasDragDataFormat(object data, object format)
  {
    return ((System.Windows.Forms.IDataObject)data).GetDataPresent((string)format);
  }

  /// <summary>
  /// Sets the effect reported back to the drag source; DragDropEffects.None refuses the drop.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void SetDragEffect(object args, System.Windows.Forms.DragDropEffects effect)
  {
    ((DragEventArgs)args).Effect = effect;
  }

  /// <summary>
  /// The argument must be a string[]; it goes to Program.ContainsStartupFlag and that Boolean is
  /// returned.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static bool CanAcceptDrop(object args)
  {
    return Program.ContainsStartupFlag((string[])args);
  }

  /// <summary>
  /// Forwards the data object to CollectStrings and returns its result.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object ResolveDropTarget(object data)
  {
    return CollectStrings(data);
  }

  /// <summary>
  /// Number of QueuedCommand entries waiting; 0 for an empty queue.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int GetPendingRequestCount(object queue)
  {
    return ((Queue<QueuedCommand>)queue).Count;
  }

  /// <summary>
  /// Interval of a WinForms Timer in milliseconds; WinForms requires it to be greater than zero.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int GetTimerInterval(object timer)
  {
    return ((System.Windows.Forms.Timer)timer).Interval;
  }

  /// <summary>
  /// Returns the command's CopyItems result.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetRequestPayload(object command)
  {
    return ((QueuedCommand)command).CopyItems();
  }

  /// <summary>
  /// Sequence, Source and Length() of a QueuedCommand are each read without validation.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static long GetRequestSequence(object command)
  {
    return ((QueuedCommand)command).Sequence;
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private static CaptureSource GetRequestSource(object command)
  {
    return ((QueuedCommand)command).Source;
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int GetRequestPriority(object command)
  {
    return ((QueuedCommand)command).Length();
  }

  /// <summary>
  /// Calls StopPlayback on the animation player.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void ResetZoom(object player)
  {
    ((AnimationPlayer)player).StopPlayback();
  }

  /// <summary>
  /// Returns IsRunning() of the dock content.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static bool IsEngineBusy(object content)
  {
    return ((ImageDockContent)content).IsRunning();
  }

  /// <summary>
  /// Returns AvailableCount() of the dock content.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int GetEngineBatchSize(object content)
  {
    return ((ImageDockContent)content).AvailableCount();
  }

  /// <summary>
  /// Byte totals from the dock content are long, so figures above 2 GB do not overflow.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static long GetEngineTotalBytes(object content)
  {
    return ((ImageDockContent)content).FrameSizeInBytes();
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static long GetEngineUsedBytes(object content)
  {
    return ((ImageDockContent)content).PooledByteCount();
  }

  /// <summary>
  /// Process caches values such as WorkingSet64 at first read; Refresh discards that cache, so it
  /// must run before GetProcessWorkingSet to get a current figure.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void RefreshProcessInfo(object process)
  {
    ((System.Diagnostics.Process)process).Refresh();
  }

  /// <summary>
  /// Physical memory of the process in bytes, as a long.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static long GetProcessWorkingSet(object process)
  {
    return ((System.Diagnostics.Process)process).WorkingSet64;
  }

  /// <summary>
  /// Native handle of the process; Process.Handle throws InvalidOperationException when the object
  /// has no associated process.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static nint GetProcessHandle(object process)
  {
    return ((System.Diagnostics.Process)process).Handle;
  }

  /// <summary>
  /// GetData returns null when the format is absent; with autoConvert false it returns only data
  /// stored in exactly that format.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetDragDataFormat(object data, object format, bool autoConvert)
  {
    return ((System.Windows.Forms.IDataObject)data).GetData((string)format, autoConvert);
  }

  /// <summary>
  /// Returns the DockHandler that every IDockContent exposes, for use with CloseDockHandler.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetDockHandler(object content)
  {
    return ((IDockContent)content).DockHandler;
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void CloseDockHandler(object handler)
  {
    ((DockContentHandler)handler).Close();
  }

  /// <summary>
  /// Returns the framework's shared hand cursor, which callers must not dispose.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetHandCursor()
  {
    return Cursors.Hand;
  }

  /// <summary>
  /// Reads IsLink of a ToolStripLabel.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static bool IsLabelLink(object label)
  {
    return ((System.Windows.Forms.ToolStripLabel)label).IsLink;
  }

  /// <summary>
  /// GetFullPath resolves a relative path against the current working directory, so "a.png" with
  /// working directory D:\img becomes D:\img\a.png; null or empty input throws.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object ResolveFullPath(object path)
  {
    return System.IO.Path.GetFullPath((string)path);
  }

  /// <summary>
  /// Since .NET Core, UseShellExecute defaults to false, so it must be set true to open a document
  /// or URL by its file association.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void SetUseShellExecute(object startInfo, bool value)
  {
    ((System.Diagnostics.ProcessStartInfo)startInfo).UseShellExecute = value;
  }

  /// <summary>
  /// Process.Start returns null when no new process is started, for instance when the shell passes
  /// the file to an already running program, so callers must handle null.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object StartProcess(object startInfo)
  {
    return System.Diagnostics.Process.Start((System.Diagnostics.ProcessStartInfo)startInfo);
  }

  /// <summary>
  /// Form.Close raises FormClosing, where a handler can cancel it and leave the form open.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void CloseForm(object form)
  {
    ((System.Windows.Forms.Form)form).Close();
  }

  /// <summary>
  /// Calls CenterImage on the dock content.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void RefreshEngine(object content)
  {
    ((ImageDockContent)content).CenterImage();
  }

  /// <summary>
  /// Passes an AForge IFilter to the dock content's ApplyFilter2.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void ApplyEngineFilter(object content, object filter)
  {
    ((ImageDockContent)content).ApplyFilter2((IFilter)filter);
  }

  /// <summary>
  /// Returns the item that raised the ToolStrip's ItemClicked event.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetClickedItem(object args)
  {
    return ((ToolStripItemClickedEventArgs)args).ClickedItem;
  }

  /// <summary>
  /// MergeIndex defaults to -1 for a ToolStripItem that was given no merge position.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int GetMenuMergeIndex(object item)
  {
    return ((System.Windows.Forms.ToolStripItem)item).MergeIndex;
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetToolItemName(object item)
  {
    return ((System.Windows.Forms.ToolStripItem)item).Name;
  }

  /// <summary>
  /// Length and indexing of a string; GetCharAt on "abc" with index 2 gives 'c', and an index
  /// outside 0 to Length - 1 throws IndexOutOfRangeException.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static int GetStringLength(object text)
  {
    return ((string)text).Length;
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static char GetCharAt(object text, int index)
  {
    return ((string)text)[index];
  }

  /// <summary>
  /// Passes the flag to the animation player's SetFlipped.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void SetPanEnabled(object player, bool value)
  {
    ((AnimationPlayer)player).SetFlipped(value);
  }

  /// <summary>
  /// Returns the control carried by a ControlEventArgs, as raised by ControlAdded and
  /// ControlRemoved.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetEventControl(object args)
  {
    return ((System.Windows.Forms.ControlEventArgs)args).Control;
  }

  /// <summary>
  /// With CausesValidation false, moving focus onto this control does not raise Validating on the
  /// control losing focus.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void SetCausesValidation(object control, bool value)
  {
    ((Control)control).CausesValidation = value;
  }

  /// <summary>
  /// Forwards the control to FindRootControl and returns its result.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object ResolveControlTarget(object control)
  {
    return FindRootControl(control);
  }

  /// <summary>
  /// Removing a handler that is not subscribed does nothing, so calling this before AddEnterHandler
  /// with the same delegate leaves one subscription instead of stacking copies that would each fire
  /// on Enter.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void RemoveEnterHandler(object control, object handler)
  {
    ((Control)control).Enter -= (EventHandler)handler;
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void AddEnterHandler(object control, object handler)
  {
    ((Control)control).Enter += (EventHandler)handler;
  }

  /// <summary>
  /// ActiveControl is null when no child of the container has focus.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetActiveControl(object container)
  {
    return ((ContainerControl)container).ActiveControl;
  }

  /// <summary>
  /// CanFocus is false while the control or one of its parents is hidden or disabled.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static bool CanControlFocus(object control)
  {
    return ((Control)control).CanFocus;
  }

  /// <summary>
  /// Returns the dock content's TryHideContent result.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static bool IsEngineAttached(object content)
  {
    return ((ImageDockContent)content).TryHideContent();
  }

  /// <summary>
  /// Shows the content inside the given pane, placed relative to beforeContent, through the dock
  /// suite's Show(DockPane, IDockContent).
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void ShowDockContentInPane(object content, object pane, object beforeContent)
  {
    ((DockContent)content).Show((DockPane)pane, (IDockContent)beforeContent);
  }

  /// <summary>
  /// Passes the flag to the dock content's ApplyVisibility.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void SetEngineAutoRefresh(object content, bool value)
  {
    ((ImageDockContent)content).ApplyVisibility(value);
  }

  /// <summary>
  /// Math.Sqrt returns NaN rather than throwing for negative input: -4 gives NaN, 16 gives 4.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static double ComputeSquareRoot(double value)
  {
    return Math.Sqrt(value);
  }

  /// <summary>
  /// Ceiling rounds toward positive infinity: 2.1 gives 3, -2.1 gives -2, and whole numbers stay
  /// unchanged.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static double RoundUpValue(double value)
  {
    return Math.Ceiling(value);
  }

  /// <summary>
  /// DocumentsToArray returns a new array, so closing documents while looping over it does not
  /// change the array being enumerated.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetDockedDocuments(object dockPanel)
  {
    return ((DockPanel)dockPanel).DocumentsToArray();
  }

  /// <summary>
  /// Each of the nine resource getters calls one accessor on PixelScope.Properties.Resources and
  /// returns it untyped; callers cast to the resource's real type.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetResourceObjectOne()
  {
    return PixelScope.Properties.Resources.ResourceOne();
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetResourceObjectTwo()
  {
    return PixelScope.Properties.Resources.ResourceTwo();
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetResourceObjectThree()
  {
    return PixelScope.Properties.Resources.ResourceThree();
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetResourceObjectFour()
  {
    return PixelScope.Properties.Resources.ResourceFour();
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetResourceObjectFive()
  {
    return PixelScope.Properties.Resources.ResourceFive();
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetResourceObjectSix()
  {
    return PixelScope.Properties.Resources.ResourceSix();
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetResourceObjectSeven()
  {
    return PixelScope.Properties.Resources.ResourceSeven();
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetResourceObjectEight()
  {
    return PixelScope.Properties.Resources.ResourceEight();
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetResourceObjectNine()
  {
    return PixelScope.Properties.Resources.ResourceNine();
  }

  /// <summary>
  /// The hint affects only text drawn on this Graphics after it is set.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void SetTextRenderingHint(object graphics, System.Drawing.Text.TextRenderingHint hint)
  {
    ((Graphics)graphics).TextRenderingHint = hint;
  }


  /// <summary>
  /// Alignment positions text horizontally within the layout rectangle, LineAlignment vertically.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void SetStringAlignment(object format, System.Drawing.StringAlignment alignment)
  {
    ((StringFormat)format).Alignment = alignment;
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void SetLineAlignment(object format, System.Drawing.StringAlignment alignment)
  {
    ((StringFormat)format).LineAlignment = alignment;
  }

  /// <summary>
  /// Trimming decides how text that overflows the layout rectangle is cut.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void SetStringTrimming(object format, System.Drawing.StringTrimming trimming)
  {
    ((StringFormat)format).Trimming = trimming;
  }

  /// <summary>
  /// Widens int coordinates to float: (3, 4, 10, 20) becomes (3f, 4f, 10f, 20f); integers beyond
  /// 16,777,216 may round.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static System.Drawing.RectangleF ConvertToRectangleF(Rectangle rect)
  {
    return (System.Drawing.RectangleF)rect;
  }

  /// <summary>
  /// DrawString with a layout rectangle wraps text at the rectangle's width and clips it to the
  /// rectangle unless the format sets NoClip.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static void DrawTextString(object graphics, object text, object font, object brush, System.Drawing.RectangleF layout, object format)
  {
    ((Graphics)graphics).DrawString((string)text, (Font)font, (System.Drawing.Brush)brush, layout, (StringFormat)format);
  }

  /// <summary>
  /// GenericTypographic returns a new StringFormat on each call, so the setters above change only
  /// that instance; it omits the padding the default format adds.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static object GetGenericTypographicFormat()
  {
    return StringFormat.GenericTypographic;
  }

  /// <summary>
  /// MeasureString wraps at the given width in the Graphics' page units; measuring with the same
  /// font and format as DrawTextString keeps the measured size consistent with what is drawn.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal static System.Drawing.SizeF MeasureTextString(object graphics, object text, object font, int width, object format)
  {
    return ((Graphics)graphics).MeasureString((string)text, (Font)font, width, (StringFormat)format);
  }
}
