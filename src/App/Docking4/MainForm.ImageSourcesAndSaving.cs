/*
 * Builds frame sources from the active image document in three ways: from a copied bitmap, from a
 * decoder found by SourceResolver, or from a list of pattern names built by ResultFactory. Helper
 * predicates sort documents into raw, frame, palette and compatible-pair cases. SaveImageFile
 * reads a raw document's settings into CodeEntryDialog, applies the four entered gains to the raw
 * pixels by Bayer position, and passes the little-endian bytes to ApplyRawData. CheckPixelFormat
 * converts the active image document to 8-bit indexed when it is not already in that format.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Animation;
using App.Docking3;
using App.Docking5;
using App.Imaging2;
using at;
using Common;
using Common2;
using Decoding2;
using Frames;
using gq;
using Hosting;
using hp;
using hu;
using ImageFilters2;
using Imaging.Raster;
using Imaging2;
using Loading;
using Reading;
using Rendering5;
using Resolution;

namespace App.Docking4
{
    public partial class MainForm : Form, IDockHost
    {
        private bool TryGetBitmapEntry(ImageDockContent document, out IFrameSource source, out string error)
        {
            source = null;
            error = null;
            // The bitmap is released in the finally block even if the BitmapFrameSource
            // constructor throws, so the source must not rely on the bitmap after it is built; a
            // constructor exception still propagates.
            Bitmap bitmap = (Bitmap)GetDocumentBitmap(document);
            if (bitmap == null)
            {
                // On a missing bitmap, source stays null and the error text comes from a resource
                // string.
                error = (string)LoadString(233844);
                return false;
            }
            try
            {
                source = new BitmapFrameSource(bitmap, (string)GetDocumentName(document));
            }
            finally
            {
                ReleaseBitmap(bitmap);
            }
            return true;
        }

        internal static Bitmap ConvertToBitmap(object image)
        {
            if (image == null)
                return null;
            // Raw and frame documents go through CloneImageProcessed(true); every other object
            // goes through GetPlainBitmap. Null input returns null.
            if (IsRawDocument(image) || IsFrameDocument(image))
                return ((ImageDockContent)image).CloneImageProcessed(true);
            return (Bitmap)GetPlainBitmap(image);
        }

        private static bool IsPaletteImage(object image)
        {
            if (image == null)
                return false;
            // Only raw documents can count as palette images.
            if (!IsRawDocument(image))
                return false;
            AnimationClip clip = (AnimationClip)GetClip(image);
            // Without an animated clip, the result depends only on whether Options.Contrast is
            // nonzero.
            if (clip == null || GetImageKind(clip) != ImageKind.Animated)
                return ((ImageDockContent)image).Options.Contrast != 0;
            // An animated clip with more than one frame always counts; a single-frame clip counts
            // only when its match mode is nonzero.
            if (GetFrameCount(clip) > 1)
                return true;
            return (int)GetMatchMode(clip) != 0;
        }

        private static bool IsCompatibleImagePair(object src_img, object tar_img, object depth, object filt_msk)
        {
            if (src_img == null)
                return false;
            if (tar_img == null)
                return false;
            if (depth == null)
                return false;
            if (filt_msk == null)
                return false;

            // Both images must be plain documents: neither raw nor frame, and neither locked.
            // Depth and mask must be non-empty and supported. After that, one side having a
            // Source2 is enough.
            if (IsRawDocument(src_img) || IsRawDocument(tar_img))
                return false;
            if (IsFrameDocument(src_img) || IsFrameDocument(tar_img))
                return false;
            if (IsEmptyValue(depth) || IsEmptyValue(filt_msk))
                return false;
            if (IsDocumentLocked(src_img) || IsDocumentLocked(tar_img))
                return false;
            if (!IsSupported(depth) || !IsSupported(filt_msk))
                return false;

            if (HasSource(((ImageDockContent)src_img).Source2))
                return true;
            return HasSource(((ImageDockContent)tar_img).Source2);
        }

        private static bool IsValidSource(object form)
        {
            FrameSourceBase source = form as FrameSourceBase;
            return source != null && IsSourceReady(source);
        }

        private bool TryOpenDocument(ImageDockContent atzImg, out IFrameSource imgFile, out string filename)
        {
            imgFile = null;
            AnimatedImagePanel.DeviceState info = default(AnimatedImagePanel.DeviceState);
            // Without a dock theme the document's metrics are used as they are; with one, the
            // theme's CopySettings fills info from them.
            if (GetDockTheme() == null)
                info = atzImg.Metrics;
            else
                GetDockTheme().CopySettings(atzImg.Metrics, ref info);

            ImageDecoder decoder;
            // On failure imgFile stays null, and filename holds whatever the resolver wrote.
            if (SourceResolver.TryResolveSource(info, out decoder, out filename))
            {
                imgFile = new ImageFrameReader(decoder, info, this, atzImg);
                return true;
            }
            return false;
        }

        private bool TryCreateImageView(ImageDockContent atzImg, out IFrameSource imgFile, out string filename)
        {
            imgFile = null;
            filename = null;
            FilterPanel.DecodeRequest mapping = ImageCodec.CopyState(atzImg.Options, true);
            AnimationClip meta = (AnimationClip)GetClip(atzImg);
            int mode;
            // An animated clip supplies the match mode directly. Otherwise Contrast is passed
            // through MinOf with 2 and MaxOf with 0 before being cast to MatchMode.
            if (meta != null && GetImageKind(meta) == ImageKind.Animated)
                mode = (int)GetMatchMode(meta);
            else
                mode = MaxOf(0, MinOf(2, mapping.Contrast));
            MatchMode patType = (MatchMode)mode;

            string[] patterns = null;
            // The clip's pattern names are cloned so the caller never holds the clip's own array.
            // The Make value is a single-name fallback used only when the clip gives none.
            if (meta != null && GetImageKind(meta) == ImageKind.Animated && GetPatternNames(meta) != null && ((Array)GetPatternNames(meta)).Length != 0)
                patterns = (string[])CloneArray(GetPatternNames(meta));
            if ((patterns == null || patterns.Length == 0) && !IsBlank(mapping.Make))
                patterns = new string[] { mapping.Make };

            // In this failure case filename carries the error message, not a file name.
            if (patterns == null || patterns.Length == 0)
            {
                filename = "Failed to create Pattern.";
                return false;
            }

            FrameSource pattern;
            if (ResultFactory.TryBuildArray(patterns, mapping, patType, out pattern, out filename))
            {
                imgFile = new FrameDecoder(pattern, mapping, atzImg);
                return true;
            }
            return false;
        }

        private void SaveImageFile(string command)
        {
            DockContent params_image = (DockContent)GetActiveDocument(dockPanel);
            ImageDockContent axin_src = (object)params_image as ImageDockContent;
            if (axin_src == null)
                return;
            if (!IsRawDocument(axin_src))
            {
                ShowError(ToDisplayString(LoadString(233996)));
                return;
            }

            // The four RawImage values are joined into one string, with resource string 7648
            // placed between each pair, to prefill the dialog.
            string raw = (string)ConcatAll(new string[]
            {
                axin_src.Options.RawImage[0].ToString(), (string)LoadString(7648),
                axin_src.Options.RawImage[1].ToString(), (string)LoadString(7648),
                axin_src.Options.RawImage[2].ToString(), (string)LoadString(7648),
                axin_src.Options.RawImage[3].ToString()
            });
            string matrix0 = axin_src.Options.ColorMatrix[0].ToString();
            string matrix3 = axin_src.Options.ColorMatrix[3].ToString();
            string matrix1 = axin_src.Options.ColorMatrix[1].ToString();
            string matrix2 = axin_src.Options.ColorMatrix[2].ToString();

            CodeEntryDialog li = new CodeEntryDialog(raw, matrix0, matrix1, matrix2, matrix3);
            SetStartPosition(li, FormStartPosition.CenterParent);
            if (ShowModal(li) != DialogResult.OK)
                return;

            BitmapSource src_data = (BitmapSource)GetBitmapSource(axin_src);
            RasterBuffer raster;
            if (src_data == null || !src_data.TryGetRaster(out raster))
            {
                MessageDialogs.ShowMessage("Transfer to is only for Axin image.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                return;
            }

            ushort[] src_bits = (ushort[])GetPixels(raster);
            int width = GetWidth(raster);
            int height = GetHeight(raster);
            int channel = GetBayerPattern(raster);
            // fn holds one 16-bit value per pixel, and output holds two bytes per pixel.
            ushort[] fn = new ushort[width * height];
            byte[] output = new byte[fn.Length * 2];
            // Depth is capped at 16 bits so results fit a ushort. For example, a 12-bit raster
            // gives levelDepth 2^12 - 1 = 4095.
            int bitDepth = GetBitDepth(raster) > 16 ? 16 : GetBitDepth(raster);
            double levelDepth = Power(2d, bitDepth) - 1d;

            // A failed gain or level check shows a message and then calls SaveImageFile again,
            // which reopens the dialog with the document's stored values.
            if (ValidateGains(li) < 0)
            {
                MessageDialogs.ShowMessage(LoadString(234150), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                SaveImageFile(command);
                return;
            }
            if (ValidateLevels(li) < 0)
            {
                MessageDialogs.ShowMessage(LoadString(234314), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, true);
                SaveImageFile(command);
                return;
            }

            try
            {
                double red = (double)li.value1;
                double blue = (double)li.value2;
                double greenBlue = (double)li.value3;
                double greenRed = (double)li.value4;
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        int idx = i * width + j;
                        // The parity of row and column picks the Bayer cell. For channel 0: (even,
                        // even) takes red, (even, odd) takes greenRed, (odd, even) takes
                        // greenBlue, and (odd, odd) takes blue. Cases 1 to 3 rotate the same four
                        // gains.
                        bool evenRow = i % 2 == 0;
                        bool evenCol = j % 2 == 0;
                        double gain;
                        switch (channel)
                        {
                            case 0:
                                gain = evenRow ? (evenCol ? red : greenRed) : (evenCol ? greenBlue : blue);
                                break;
                            case 1:
                                gain = evenRow ? (evenCol ? blue : greenBlue) : (evenCol ? greenRed : red);
                                break;
                            case 2:
                                gain = evenRow ? (evenCol ? greenRed : red) : (evenCol ? blue : greenBlue);
                                break;
                            case 3:
                                gain = evenRow ? (evenCol ? greenBlue : blue) : (evenCol ? red : greenRed);
                                break;
                            default:
                                // Any other channel value skips the pixel, so its two output bytes
                                // stay zero.
                                continue;
                        }
                        // Gains are scaled so that 1024 means 1.0, and the added 0.5 makes the
                        // truncating ushort cast round. For example, a sample of 1000 with gain
                        // 1536 gives 1500.5, which becomes 1500, with levelDepth also passed to
                        // LimitTo.
                        fn[idx] = (ushort)LimitTo(levelDepth, (double)src_bits[idx] * gain / 1024d + 0.5);
                        // The low byte is written first, so output is little-endian 16-bit.
                        output[idx * 2] = (byte)(fn[idx] & 255);
                        output[idx * 2 + 1] = (byte)(fn[idx] >> 8 & 255);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(GetErrorMessage(ex));
            }
            // The ApplyRawData call sits outside the try, so it runs after the loop whether or not
            // an exception was shown.
            ApplyRawData(command, output);
        }

        private void CheckPixelFormat()
        {
            DockContent a = (DockContent)GetActiveDocument(dockPanel);
            if (a == null)
            {
                return;
            }
            if (!((object)a is ImageDockContent))
            {
                return;
            }
            ImageDockContent img = (ImageDockContent)(object)a;
            // Only images that are not already Format8bppIndexed are passed to ConvertToIndexed.
            // Non-image documents, and the case where no document is active, return early.
            if (GetPixelFormat(GetDocumentImage(img)) != PixelFormat.Format8bppIndexed)
            {
                ConvertToIndexed(img);
            }
        }
    }
}
