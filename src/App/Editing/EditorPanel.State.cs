using System;
using System.Windows.Forms;

namespace App.Editing
{
    /// <summary>
    /// The panel's state. Controls are held as object, as every member that reads them casts to
    /// the control type it needs.
    /// </summary>
    public partial class EditorPanel : UserControl
    {
        // Sections, in the order of the general layout.
        private object RootNode;      // raw decode
        private object ImageNode;     // levels
        private object TextNode;      // white balance
        private object FileNode;      // demosaic
        private object NumberNode;    // tone curve
        private object DefaultNode;   // sharpen (licensed)
        private object FolderNode;    // YUV decode

        // Raw decode.
        private object StatusLabel;   // width and height
        private object ValueText;     // Bayer pattern
        private object TooltipText;   // byte order
        private object HintText;      // bit depth
        private object NoteText;      // storage format
        private object SummaryText;   // header offset
        private object BufferA;       // explicit row stride
        private object BufferB;       // row stride bytes
        private object BufferC;       // frames per second

        // Demosaic.
        private object ExtraA;        // render mode
        private object ExtraB;        // demosaic mode
        private object ExtraC;        // edge

        // YUV decode.
        private object TitleLabel;    // width and height
        private object SubtitleLabel; // format
        private object ToolbarItem;   // matrix standard
        private object ToolbarHost;   // manual matrix
        private object CaptionText;   // the nine matrix cells
        private object BufferD;       // row strides
        private object LabelText;     // frames per second

        // Levels and white balance.
        private object ItemA;
        private object ItemB;
        private object ItemC;
        private object ItemD;
        private object ItemE;

        // Tone curve.
        private object ItemG;         // curve mode
        private object ItemH;         // gamma
        private object SelectedItem;  // curve editor

        // Sharpen.
        private object ItemI, ItemJ, ItemK, ItemL, ItemM, ItemN, ItemO, ItemP, ItemQ, ItemR, ItemS, ItemT, ItemU, ItemV, ItemW, ItemX, ItemY, ItemZ;
        private object ItemAa, ItemAb, ItemAc, ItemAd, ItemAe, ItemAf, ItemAg, ItemAh, ItemAi, ItemAj, ItemAk, ItemAl, ItemAm, ItemAn, ItemAo, ItemAp, ItemAq, ItemAr, ItemAs, ItemAt, ItemAu, ItemAv, ItemAw, ItemAx, ItemAy, ItemAz;
        private object ItemBa, ItemBb, ItemBc, ItemBd, ItemBe, ItemBf, ItemBg, ItemBh, ItemBi, ItemBj, ItemBk, ItemBl, ItemBm, ItemBn, ItemBo, ItemBp, ItemBq, ItemBr, ItemBs;

        // Layout: the scrolling host, the header and footer rows, the context menu.
        private object scrollHost;
        private object HeaderControl;
        private object FooterControl;
        private object ScrollControl;
        private new object ContextMenu;

        // Timers: edit debounce (Bt), YUV edit (Bu), layout (Bv), bitrate (Bw), curve refresh (Bx),
        // scroll request (By), child refresh, deferred layout and smooth scrolling.
        private object ItemBt, ItemBu, ItemBv, ItemBw, ItemBx, ItemBy;
        private object AutoRefreshTimer;
        private object RefreshTimer;
        private object SplitterControl;

        // The main window, the document shown, and documents waiting for a deferred step.
        private object ItemBz;
        private object currentItem;
        private object ItemCb, ItemCc, ItemCd, ItemCe;

        private bool isUpdating, isReadOnly, isBusy, isSuspended;
        private bool IsExpanded, IsLoaded, IsPinned, IsInitialized, IsEnabledFlag, IsCollapsed, IsRefreshPending, IsLayoutValid;
        private bool IsMenuOpen, IsHighlighted, IsZoomed, IsAnimating, IsSorted, IsDirty, IsDragging, IsVisibleFlag;

        // Levels in samples and the three channel multipliers, as last written to the controls.
        private decimal MarginLeft, MarginTop, MarginRight, MarginBottom, ThresholdValue;
        // Values waiting for a deferred render of ItemCd or ItemCe.
        private decimal ScaleX, ScaleY, OffsetX, OffsetY, PaddingValue;
        private int ColumnCount;

        private double AnimationSpeed;
        private int RowCount;
        private int ResizeIndex;
        private int DragIndex;
        private int ItemSpacing;

        /// <summary>Base frame sizes (width, height rows) tried first when guessing a frame size.</summary>
        private static readonly object ClickEventKey = new int[0, 2];
        /// <summary>Divisors offered for each base size.</summary>
        private static readonly object ChangedEventKey = new int[] { 1 };
        /// <summary>The YUV format choices, by format number (0 to 11).</summary>
        private static readonly object SelectionKey = new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11" };
    }
}
