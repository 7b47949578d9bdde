using System;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking5
{
    public partial class AnimatedImagePanel : DockContent
    {
        /// <summary>
        /// This is a value type, so assigning it copies every field. FileNames and ColorMatrix are arrays,
        /// though, so copies still share the same array objects.
        /// </summary>
        public struct DeviceState
        {
            public string FilePath;
            public string CacheKey;
            public String[] FileNames;
            public Int32 Mode;
            public Int32 FrameLayout;
            public Int32 Format;
            public Int32 Width;
            public Int32 Height;
            public Int32 YRowStride;
            public Int32 UvRowStride;
            public Int32 ChromaRowStride;
            public Int32 VRowStride;
            public Boolean IsEnabled;
            public Boolean IsVisible;
            public Boolean IsLocked;
            public Double FrameRate;
            public Boolean Repeat;
            public Double Scale;
            public Int32[,] ColorMatrix;
            public Boolean PresetMatrix;
            public Boolean ManualMatrix;
            public Int32 MatrixPreset;
        }
    }
}
