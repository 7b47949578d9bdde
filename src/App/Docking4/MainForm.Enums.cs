namespace App.Docking4
{
    public partial class MainForm
    {
        /// <summary>
        /// The icons that the main window draws for its buttons, menus and documents
        /// (DrawIconByKind, RenderIcon). Value 19, Picture, is the default document image
        /// (LoadDefaultIcon).
        /// </summary>
        public enum IconKind
        {
            /// <summary>
            /// Values are implicit and count from 0 in declaration order. Inserting, removing or
            /// reordering a member shifts every later value, so Picture stays 19 only while the
            /// nineteen members above it keep their places.
            /// </summary>
            ActualSize,
            Address,
            Application,
            ArrowShape,
            Autofocus,
            Back,
            Basket,
            Canvas,
            Close,
            Comment,
            Compare,
            Copy,
            CornerArrow,
            CropRegion,
            Document,
            DrawCircle,
            DrawLine,
            DrawRectangle,
            Edit,
            /// <summary>
            /// Picture sits out of alphabetical order. Moving it to its sorted place would change
            /// its value from 19, the value named as the default document image.
            /// </summary>
            Picture,
            Exit,
            Export,
            FitPage,
            FitToWindow,
            FitWidth,
            Flip,
            Forward,
            FullScreen,
            Grid,
            Group,
            Help,
            ImageLab,
            Info,
            Label,
            Last,
            Layout,
            List,
            Marker,
            MeasureRuler,
            New,
            Next,
            NightVision,
            Offset,
            Open,
            PenDot,
            PixelFormat,
            Previous,
            Print,
            ProcessingProfile,
            Pseudocolor,
            Recorder,
            RectangleSelection,
            Refresh,
            ResetView,
            Restore,
            Rotate,
            RotateLeft,
            Save,
            Search,
            Settings,
            Share,
            ShowGrid,
            ShowLabels,
            ShowLabelsActive,
            Slot74,
            Slot79,
            Slot82,
            Tool,
            ToolWindows,
            Trigger,
            ViewImage,
            ViewMode,
            ViewModeActive,
            VirtualChannels,
            WindowList,
            ZoomIn,
            ZoomOut,
        }

        /// <summary>The window state that full screen (F11) left, restored when it ends.</summary>
        private enum DragMode
        {
            /// <summary>
            /// Normal is 0, so a DragMode field that was never assigned reads as Normal.
            /// </summary>
            Normal,
            Maximized,
            FullScreen,
        }
    }
}
