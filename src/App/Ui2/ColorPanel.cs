using System.Runtime.CompilerServices;

namespace App.Ui2 {
    public sealed partial class ColorPanel {
        /// <summary>
        /// Model's setter is private, so after construction the descriptor can only change from
        /// inside this class.
        /// </summary>
        private App.Rendering.ImageDescriptor model;
        /// <summary>
        /// The five channel stats start as null and are set only through their setters; the
        /// constructor assigns none of them.
        /// </summary>
        private Metrics.LatencyStats red;
        private Metrics.LatencyStats green;
        private Metrics.LatencyStats yellow;
        private Metrics.LatencyStats blue;
        private Metrics.LatencyStats purple;
        
        public App.Rendering.ImageDescriptor Model {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => model;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => model = value;
        }
        public Metrics.LatencyStats Red {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => red;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => red = value;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Metrics.LatencyStats GetGreen() => green;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetGreen(Metrics.LatencyStats value) {
            green = value;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Metrics.LatencyStats GetYellow() => yellow;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetYellow(Metrics.LatencyStats value) {
            yellow = value;
        }
        public Metrics.LatencyStats Blue {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => blue;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => blue = value;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Metrics.LatencyStats GetPurple() => purple;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetPurple(Metrics.LatencyStats value) {
            purple = value;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ColorPanel(App.Rendering.ImageDescriptor descriptor) {
            // Prepare is static and runs once per constructed panel, not once per process.
            Prepare();
            agkz(this);
            Model = descriptor;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsReady() => true;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsBusy() => false;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Prepare() {
            Diagnostics2.Bootstrapper.agzk();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void agkz(object panel) {
            Diagnostics2.Bootstrapper.agzk();
        }
    }
}
