using System;
using System.Drawing;
using System.Runtime.InteropServices;
using App.Docking5;
using PixelScope2;
using Xunit;

namespace Tests.ImageSources
{
    public class NativeProcessorTests
    {
        [Fact]
        public void YuvToBitmapNeedsTheNativeProcessor()
        {
            AnimatedImagePanel.DeviceState frame = new AnimatedImagePanel.DeviceState { Width = 2, Height = 2, Format = 3, ColorMatrix = new int[3, 3] };
            IntPtr data = Marshal.AllocHGlobal(6);
            try
            {
                using (Bitmap bitmap = new Bitmap(2, 2, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
                {
                    Assert.False(PixelScopeInterop.ProcessYuvToBitmap(data, frame, bitmap, out string message));
                    Assert.False(string.IsNullOrEmpty(message));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
        }
    }
}
