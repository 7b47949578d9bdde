using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace App.Docking4
{
    public partial class MainForm
    {
        /// <summary>
        /// The state and the Windows calls of the still picture of the screen that covers the
        /// window while it changes state: a memory DC holding a 32-bit DIB of the captured area.
        /// </summary>
        private sealed partial class DisplayCaptureForm
        {
            private static readonly IntPtr DpiAwarenessDefault;
            private static readonly IntPtr DpiAwarenessPerMonitor;
            private bool IsCaptured;
            private IntPtr MonitorHandle;
            private IntPtr DeviceContext;
            private IntPtr MemoryDc;
            private Size CaptureSize;
            /// <summary>
            /// Declared new, so inside this class Owner is the fallback Bitmap; the form's own
            /// owner is reached only through a Form cast, as SetOwner does.
            /// </summary>
            private new Bitmap Owner;

            /// <summary>
            /// Fields follow the BITMAPINFOHEADER order: eleven fields totalling 40 bytes
            /// (4+4+4+2+2+4+4+4+4+4+4). That is the value EnsureLayer writes into Size.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private struct BitmapInfoHeader
            {
                public uint Size;
                public int Left;
                public int Top;
                public ushort Flags;
                public ushort Kind;
                public uint Style;
                public uint ImageSize;
                public int XPixelsPerMeter;
                public int YPixelsPerMeter;
                public uint ColorsUsed;
                public uint ColorsImportant;
            }

            /// <summary>
            /// The header is followed by one uint of color table, which a 32-bit BI_RGB DIB does
            /// not read.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private struct BitmapInfo
            {
                public BitmapInfoHeader Info;
                public uint Colors;
            }

            /// <summary>Runs the capture in per-monitor DPI awareness, and restores the thread's own afterwards.</summary>
            private sealed class CaptureContext : IDisposable
            {
                private readonly IntPtr previous;

                public CaptureContext()
                {
                    try
                    {
                        previous = SetThreadDpiAwarenessContext(DpiAwarenessPerMonitor);
                    }
                    catch (DllNotFoundException)
                    {
                    }
                    catch (EntryPointNotFoundException)
                    {
                    }
                }

                /// <summary>
                /// Zero when USER32 lacks the call or the call failed, and UpdateLayered then
                /// captures nothing.
                /// </summary>
                public bool IsValid() => previous != IntPtr.Zero;

                public void Dispose()
                {
                    // Only a context that was actually switched is restored, so a failed
                    // constructor leaves the thread untouched.
                    if (previous != IntPtr.Zero)
                        SetThreadDpiAwarenessContext(previous);
                }
            }

            /// <summary>Per-monitor DPI awareness contexts came with Windows 10.</summary>
            private static bool IsDpiAwarenessSupported() =>
                Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 10;

            internal static Size GetClientSize(object control) => ((Control)control).ClientSize;

            /// <summary>
            /// dc must come from GetHdc on this same Graphics; OnPaint passes e.Graphics for both.
            /// </summary>
            internal static void ReleaseDeviceContext(object graphics, IntPtr dc) => ((Graphics)graphics).ReleaseHdc(dc);

            [DllImport("USER32.DLL")]
            private static extern IntPtr SetThreadDpiAwarenessContext(IntPtr context);

            [DllImport("USER32.DLL")]
            private static extern IntPtr GetDC(IntPtr window);

            [DllImport("USER32.DLL")]
            private static extern int ReleaseDC(IntPtr window, IntPtr dc);

            [DllImport("GDI32.DLL")]
            private static extern bool BitBlt(IntPtr target, int x, int y, int width, int height, IntPtr source, int sourceX, int sourceY, uint operation);

            [DllImport("GDI32.DLL")]
            private static extern IntPtr CreateCompatibleDC(IntPtr dc);

            [DllImport("GDI32.DLL")]
            private static extern IntPtr CreateDIBSection(IntPtr dc, ref BitmapInfo info, uint usage, out IntPtr bits, IntPtr section, uint offset);

            [DllImport("GDI32.DLL", EntryPoint = "SelectObject")]
            private static extern IntPtr SelectBitmap(IntPtr dc, IntPtr bitmap);

            [DllImport("GDI32.DLL", EntryPoint = "DeleteObject")]
            private static extern bool DeleteBitmap(IntPtr bitmap);

            [DllImport("GDI32.DLL")]
            private static extern bool DeleteDC(IntPtr dc);

            /// <summary>
            /// The area the snapshot covers: the window, the requested area and the screen bounds
            /// given (empty ones left out) joined, then cut to the virtual screen.
            /// </summary>
            public bool TryComputeCaptureArea(Rectangle windowBounds, Rectangle area, Rectangle screenBounds, out Rectangle captureArea)
            {
                captureArea = Rectangle.Empty;
                foreach (Rectangle part in new[] { windowBounds, area, screenBounds })
                {
                    if (part.Width > 0 && part.Height > 0)
                    {
                        // Rectangle.Union with Empty would stretch the result to 0,0, so the first
                        // usable part is taken as it is.
                        captureArea = captureArea.IsEmpty ? part : UnionRectangles(captureArea, part);
                    }
                }
                // For example, a window at -50,0 of 200x100 alone, cut to a virtual screen
                // starting at 0,0, leaves 0,0 of 150x100. If no part had a positive size, the
                // result stays empty and the method returns false.
                captureArea = IntersectRectangles(captureArea, SystemInformation.VirtualScreen);
                return captureArea.Width > 0 && captureArea.Height > 0;
            }

            /// <summary>shows the snapshot of the area above the owner</summary>
            public bool TryCapture(Rectangle area, Form owner) => UpdateLayered(area, owner);
        }
    }
}
