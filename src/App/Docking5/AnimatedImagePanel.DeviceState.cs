using System;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking5
{
    public partial class AnimatedImagePanel : DockContent
    {
        /// <summary>
        /// Levels 0 to 11 map to a factor, for example level 7 gives 2.0. Any other level,
        /// including negatives, returns 0.0, which callers must not divide by.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public static double GetScaleFactor(int level) { switch (level) { case 0: return 1.0; case 1: case 2: case 3: case 4: return 1.5; case 5: case 6: case 7: case 8: case 9: case 10: return 2.0; case 11: return 3.0; } return 0.0; }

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
