/*
 * Static wrappers forward image-filter computations to other FilterPanel methods and set single
 * WinForms or DockPanel Suite properties on controls passed in as plain objects, and nested
 * classes hold the per-operation state those filters use. Every wrapper casts its object arguments
 * to the control type it needs, so a wrong type throws InvalidCastException and a null target
 * throws NullReferenceException. The nested classes call Bootstrapper.Initialize and then
 * InitializeFields(this) when they are built, and they pre-size small bin arrays and large scratch
 * buffers. ToneMapWorker and BitmapWriter each process one image row per call through the owning
 * panel's ComputeScaled.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Diagnostics2;
using Resources2;

namespace ImageFilters2
{
    public partial class FilterPanel : DockContent
    {
        /// <summary>
        /// Passes every argument unchanged to ComputeWindowVariance and returns its float.
        /// NoInlining keeps this wrapper as its own call frame, like every other wrapper here.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static float ComputeSample(object source, int x, int y, int width, int height, float factor)
        {
            return ComputeWindowVariance(source, x, y, width, height, factor);
        }

        /// <summary>
        /// Returns ComputeGradientMagnitudes for the same window. Unlike ComputeSample it takes no
        /// factor.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static float ComputeLevel(object source, int x, int y, int width, int height)
        {
            return ComputeGradientMagnitudes(source, x, y, width, height);
        }

        /// <summary>
        /// Calls FilterRows with source, target, size and amount unchanged. It writes nothing
        /// itself, so any result lands in whatever FilterRows writes, presumably target.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ApplyOffset(object source, object target, int width, int height, double amount)
        {
            FilterRows(source, target, width, height, amount);
        }

        /// <summary>
        /// Same shape as ApplyOffset but routes to FilterBlocks instead of FilterRows.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ApplyScale(object source, object target, int width, int height, double amount)
        {
            FilterBlocks(source, target, width, height, amount);
        }

        /// <summary>
        /// Dispose(bool) is protected, so it can only be called from inside FilterPanel, which is
        /// why the form is cast to FilterPanel here. Passing true follows the dispose pattern's
        /// path for releasing managed components as well.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void DisposeForm(object form, bool disposing)
        {
            ((FilterPanel)form).Dispose(disposing);
        }

        /// <summary>
        /// Turns a RuntimeTypeHandle into its Type through Type.GetTypeFromHandle.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static Type ResolveType(RuntimeTypeHandle handle)
        {
            return Type.GetTypeFromHandle(handle);
        }

        /// <summary>
        /// SuspendLayout raises the control's suspend count. Each call must be balanced by a
        /// ResumeControlLayout or ResumeHostLayout call on the same control, or layout stays
        /// frozen.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SuspendPanelLayout(object control)
        {
            ((Control)control).SuspendLayout();
        }

        /// <summary>
        /// Does exactly what SuspendPanelLayout does. The separate name only lets callers pair it
        /// with ResumeHostLayout.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SuspendHostLayout(object control)
        {
            ((Control)control).SuspendLayout();
        }

        /// <summary>
        /// Tag stores any object on the ToolTip without affecting its behaviour.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetToolTipTag(object toolTip, object tag)
        {
            ((ToolTip)toolTip).Tag = tag;
        }

        /// <summary>
        /// TabIndex decides the control's place in keyboard Tab order among its siblings.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetControlTabIndex(object control, int tabIndex)
        {
            ((Control)control).TabIndex = tabIndex;
        }

        /// <summary>
        /// With UseVisualStyleBackColor true, the button takes its background from the visual style
        /// instead of BackColor.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetButtonVisualStyle(object button, bool value)
        {
            ((ButtonBase)button).UseVisualStyleBackColor = value;
        }

        /// <summary>
        /// When AutoCheck is on, setting Checked to true on a RadioButton unchecks the other radio
        /// buttons in the same container.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetRadioChecked(object radioButton, bool value)
        {
            ((RadioButton)radioButton).Checked = value;
        }

        /// <summary>
        /// TabStop decides whether the Tab key can move focus to this radio button.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetRadioTabStop(object radioButton, bool value)
        {
            ((RadioButton)radioButton).TabStop = value;
        }

        /// <summary>
        /// The handler must really be an EventHandler, or the cast throws. Adding the same handler
        /// twice makes it run twice per MouseEnter.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void BindMouseEnter(object control, object handler)
        {
            ((Control)control).MouseEnter += (EventHandler)handler;
        }

        /// <summary>
        /// The cast to TextBoxBase means both TextBox and RichTextBox are accepted.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetTextReadOnly(object textBox, bool value)
        {
            ((TextBoxBase)textBox).ReadOnly = value;
        }

        /// <summary>
        /// AutoScaleDimensions records the design-time scaling base that AutoScaleMode compares
        /// against the current display.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetAutoScaleSize(object container, SizeF size)
        {
            ((ContainerControl)container).AutoScaleDimensions = size;
        }

        /// <summary>
        /// Usually set together with SetAutoScaleSize so the container knows both the base
        /// dimensions and the scaling method.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetAutoScaleModeValue(object container, AutoScaleMode mode)
        {
            ((ContainerControl)container).AutoScaleMode = mode;
        }

        /// <summary>
        /// DockAreas is a flags value that limits where DockPanel Suite lets this content be docked
        /// or floated.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetDockAreas(object content, DockAreas areas)
        {
            ((DockContent)content).DockAreas = areas;
        }

        /// <summary>
        /// DoubleBuffered is protected on Control. C# only allows access to it through a reference
        /// of the accessing class's type, so the cast is to FilterPanel rather than Control.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetDoubleBuffering(object control, bool value)
        {
            ((FilterPanel)control).DoubleBuffered = value;
        }

        /// <summary>
        /// Sets the window border style, which also decides whether the user can resize the form.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetBorderStyle(object form, FormBorderStyle style)
        {
            ((Form)form).FormBorderStyle = style;
        }

        /// <summary>
        /// With HideOnClose true, closing the dock content hides it instead of disposing it, so the
        /// same instance can be shown again.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetHideOnCloseFlag(object content, bool value)
        {
            ((DockContent)content).HideOnClose = value;
        }

        /// <summary>
        /// ResourceManager.GetObject returns null when no resource has that name, so callers get
        /// null instead of an exception. A non-string name throws InvalidCastException.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object LookupResource(object resourceManager, object name)
        {
            return ((ResourceManager)resourceManager).GetObject((string)name);
        }

        /// <summary>
        /// With KeyPreview true, the form sees key events before the focused control does, so a
        /// KeyDown handler bound to the form catches keys pressed anywhere inside it.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetKeyPreview(object form, bool value)
        {
            ((Form)form).KeyPreview = value;
        }

        /// <summary>
        /// Shows or hides the maximize button in the caption.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetMaximizeBox(object form, bool value)
        {
            ((Form)form).MaximizeBox = value;
        }

        /// <summary>
        /// Shows or hides the minimize button in the caption.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetMinimizeBox(object form, bool value)
        {
            ((Form)form).MinimizeBox = value;
        }

        /// <summary>
        /// The name arrives as object and is cast to string. Null is allowed through, but anything
        /// else that is not a string throws.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetControlName(object control, object name)
        {
            ((Control)control).Name = (string)name;
        }

        /// <summary>
        /// ShowHint is the DockState that DockPanel Suite uses when the content is shown without an
        /// explicit state.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetShowHintState(object content, DockState state)
        {
            ((DockContent)content).ShowHint = state;
        }

        /// <summary>
        /// Load fires once, before the form is first shown, so handlers bound later than that never
        /// run.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void BindLoad(object form, object handler)
        {
            ((Form)form).Load += (EventHandler)handler;
        }

        /// <summary>
        /// The handler must be a KeyEventHandler. A plain EventHandler throws InvalidCastException.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void BindKeyDown(object control, object handler)
        {
            ((Control)control).KeyDown += (KeyEventHandler)handler;
        }

        /// <summary>
        /// Lowers the suspend count raised by SuspendPanelLayout or SuspendHostLayout. With
        /// performLayout false, pending layout waits for a later PerformPanelLayout or
        /// PerformHostLayout call.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ResumeControlLayout(object control, bool performLayout)
        {
            ((Control)control).ResumeLayout(performLayout);
        }

        /// <summary>
        /// Forces an immediate layout pass. It is normally called after ResumeControlLayout(…,
        /// false).
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void PerformPanelLayout(object control)
        {
            ((Control)control).PerformLayout();
        }

        /// <summary>
        /// Does exactly what ResumeControlLayout does. It is the partner of SuspendHostLayout.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ResumeHostLayout(object control, bool performLayout)
        {
            ((Control)control).ResumeLayout(performLayout);
        }

        /// <summary>
        /// Does exactly what PerformPanelLayout does. It is the partner of ResumeHostLayout.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void PerformHostLayout(object control)
        {
            ((Control)control).PerformLayout();
        }

        /// <summary>
        /// Lets callers check whether a control was disposed before they touch it again. Disposed
        /// controls throw ObjectDisposedException for most operations.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsControlDisposed(object control)
        {
            return ((Control)control).IsDisposed;
        }

        private sealed partial class ChunkState
        {
            /// <summary>
            /// Four-entry bin array. It is readonly, so its size cannot change, but its contents
            /// can.
            /// </summary>
            public readonly int[] ChannelBins = default;

            public readonly int[] LevelBins = default;

            /// <summary>
            /// Eight entries, twice as many as ChannelBins and LevelBins.
            /// </summary>
            public readonly int[] WideBins = default;

            /// <summary>
            /// Five rows of five ints each, allocated as separate arrays in the constructor.
            /// </summary>
            public readonly int[][] RowBuffers = default;

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public ChunkState()
            {
                // Bootstrapper.Initialize runs before any field is allocated, just as in every
                // other nested type's constructor.
                WarmUp();
                ChannelBins = new int[4];
                LevelBins = new int[4];
                WideBins = new int[8];
                RowBuffers = new int[][]
                {
                    new int[5],
                    new int[5],
                    new int[5],
                    new int[5],
                    new int[5]
                };
                // Runs after all four arrays exist, so anything it does with the fields finds them
                // non-null.
                InitializeFields(this);
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void WarmUp()
            {
                Bootstrapper.Initialize();
            }
        }

        public sealed partial class RawImageInfo
        {
            /// <summary>
            /// Selects which of two resource strings ToString shows as its first argument.
            /// </summary>
            public bool IsEnabled = default;

            public int Width = default;

            public int Height = default;

            public int Top = default;

            public int Left = default;

            public int Right = default;

            public int Bottom = default;

            public int Margin = default;

            public int Offset = default;

            /// <summary>
            /// All int fields default to zero and are public and mutable, so callers fill them in
            /// directly.
            /// </summary>
            public int Stride = default;

            public int Depth = default;

            public int Scale = default;

            public int Gain = default;

            public int Level = default;

            /// <summary>
            /// Any object. ToString swaps null for an empty string so the format never receives
            /// null for it.
            /// </summary>
            public object Label = default;

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override string ToString()
            {
                // Builds a fifteen-argument array, indexes 0 to 14, and formats it with a resource
                // format string. The order is not the declaration order: Offset and Stride come
                // before Bottom and Margin. So a placeholder such as {6} gets Offset, not Bottom,
                // and a placeholder index of 15 or more throws FormatException.
                return (string)FormatText(
                    LookupString(268838),
                    new object[]
                    {
                        this.IsEnabled ? LookupString(158540) : LookupString(269448),
                        this.Width,
                        this.Height,
                        this.Top,
                        this.Left,
                        this.Right,
                        this.Offset,
                        this.Stride,
                        this.Bottom,
                        this.Margin,
                        this.Depth,
                        this.Scale,
                        this.Gain,
                        this.Level,
                        this.Label ?? string.Empty
                    });
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public RawImageInfo()
            {
                // InitializeFields runs after Bootstrapper.Initialize, the same order as in the
                // other helper types.
                WarmUp();
                InitializeFields(this);
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object LookupString(int key)
            {
                // Returns whatever ResourceStrings yields for the numeric key, typed as object.
                // FormatText later casts it to string.
                return ResourceStrings.GetString(key);
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object FormatText(object format, object arguments)
            {
                // The format must be a string and the arguments an object[], or the casts throw
                // InvalidCastException before string.Format runs.
                return string.Format((string)format, (object[])arguments);
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void WarmUp()
            {
                Bootstrapper.Initialize();
            }
        }

        private sealed partial class CacheNode
        {
            /// <summary>
            /// Row and Column default to zero. The four object slots below start as null and must
            /// be cast by whoever reads them.
            /// </summary>
            public int Row = default;

            public int Column = default;

            public object Source;

            public object Target;

            public object Scratch;

            public object Output;

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public CacheNode()
            {
                WarmUp();
                InitializeFields(this);
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void WarmUp()
            {
                Bootstrapper.Initialize();
            }
        }

        private sealed partial class ColorBuffers
        {
            /// <summary>
            /// RgbBuffer gets three floats per element, the pair buffers two and ByteBuffer one.
            /// With a size of 44944, that is 134832, 89888, 89888 and 44944 entries.
            /// </summary>
            public readonly object RgbBuffer = default;

            public readonly object PairBufferA = default;

            public readonly object PairBufferB = default;

            public readonly object ByteBuffer = default;

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public ColorBuffers()
            {
                WarmUp();
                // Here InitializeFields runs before the four buffers are allocated, unlike in
                // ChunkState, so at that point every buffer field is still null.
                InitializeFields(this);
                int size = 44944;
                RgbBuffer = new float[size * 3];
                PairBufferA = new float[size * 2];
                PairBufferB = new float[size * 2];
                ByteBuffer = new byte[size];
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void WarmUp()
            {
                Bootstrapper.Initialize();
            }
        }

        private sealed partial class ChannelBuffers
        {
            /// <summary>
            /// The thirteen buffers, A through M, are typed object but hold float[] once
            /// AllocateBuffers has run, and they start as null.
            /// </summary>
            public object BufferA = default;

            public object BufferB = default;

            public object BufferC = default;

            public object BufferD = default;

            public object BufferE = default;

            public object BufferF = default;

            public object BufferG = default;

            public object BufferH = default;

            public object BufferI = default;

            public object BufferJ = default;

            public object BufferK = default;

            public object BufferL = default;

            public object BufferM = default;

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void AllocateBuffers(int length)
            {
                // Nine buffers, A to I, plus M are sized to length. J and K get three times length
                // and L gets four times. For a length of 1000, that means 1000, 3000 and 4000
                // floats.
                BufferA = EnsureArray(BufferA, length);
                BufferB = EnsureArray(BufferB, length);
                BufferC = EnsureArray(BufferC, length);
                BufferD = EnsureArray(BufferD, length);
                BufferE = EnsureArray(BufferE, length);
                BufferF = EnsureArray(BufferF, length);
                BufferG = EnsureArray(BufferG, length);
                BufferH = EnsureArray(BufferH, length);
                BufferI = EnsureArray(BufferI, length);
                BufferJ = EnsureArray(BufferJ, length * 3);
                BufferK = EnsureArray(BufferK, length * 3);
                BufferL = EnsureArray(BufferL, length * 4);
                BufferM = EnsureArray(BufferM, length);
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private static float[] EnsureFloatArray(object array, int length)
            {
                // A buffer is reused when it already holds at least the requested length, so
                // buffers only grow and never shrink. A reused array keeps its old contents, and a
                // replaced one is not copied into the new array.
                if (array == null || ((Array)array).Length < length)
                {
                    return new float[length];
                }

                // Returns the existing array unchanged, which may be longer than length, so
                // callers must not use Length as the logical size.
                return (float[])array;
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public ChannelBuffers()
            {
                WarmUp();
                InitializeFields(this);
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object EnsureArray(object array, int length)
            {
                // Wraps EnsureFloatArray so the result can be stored in the object-typed fields.
                return EnsureFloatArray(array, length);
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void WarmUp()
            {
                Bootstrapper.Initialize();
            }
        }

        [global::System.Serializable]
        private sealed partial class DelegateCache
        {
            /// <summary>
            /// Set once in the static constructor and readonly from then on.
            /// </summary>
            public static readonly DelegateCache Instance = default;

            /// <summary>
            /// The static delegate fields start null. Their signatures match the instance methods
            /// below, for example Func&lt;ChunkState&gt; matches CreateScratch.
            /// </summary>
            public static Func<ChunkState> ScratchFactory = default;

            public static Action<ChunkState> ScratchRecycler = default;

            public static Func<ColorBuffers> BufferSetFactory = default;

            public static Action<ColorBuffers> BufferSetRecycler = default;

            public static Func<float[]> FloatFactory = default;

            public static Action<float[]> FloatRecycler = default;

            public static Func<float[]> RowFactory = default;

            public static Action<float[]> RowRecycler = default;

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            static DelegateCache()
            {
                WarmUp();
                // Runs Bootstrapper.Initialize first, then builds the single instance. The
                // instance constructor calls Initialize again.
                Instance = new DelegateCache();
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public DelegateCache()
            {
                WarmUp();
                InitializeFields(this);
            }

            /// <summary>
            /// Returns a new ChunkState on every call, with no pooling.
            /// </summary>
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal ChunkState CreateScratch()
            {
                return new ChunkState();
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void RecycleScratch(ChunkState state)
            {
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal ColorBuffers CreateBufferSet()
            {
                // Each call allocates the full set of four large ColorBuffers arrays.
                return new ColorBuffers();
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void RecycleBufferSet(ColorBuffers buffers)
            {
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal float[] CreateFloatArray()
            {
                // Four floats, the same count as ChunkState.ChannelBins.
                return new float[4];
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void RecycleFloatArray(float[] array)
            {
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal float[] CreateWideFloatArray()
            {
                // Eight floats, the same count as ChunkState.WideBins.
                return new float[8];
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void RecycleWideFloatArray(float[] array)
            {
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void WarmUp()
            {
                Bootstrapper.Initialize();
            }
        }

        private sealed partial class ToneMapWorker
        {
            /// <summary>
            /// Holds the inputs for ConvertRawRow. All fields must be set before the first row is
            /// processed.
            /// </summary>
            public DecodeRequest config = default;

            /// <summary>
            /// Needs at least four entries, because ConvertRawRow indexes it with values 0 to 3.
            /// Each entry is in turn used as an index into blackLevels, whiteGains and gain.
            /// </summary>
            public int[] channelMap = default;

            public ushort[] outputRaw = default;

            public FilterPanel Owner = default;

            public ushort[] decodedRaw = default;

            public int max = default;

            public int[] blackLevels = default;

            public long[] whiteGains = default;

            public ushort[] gain = default;

            public bool swapBytes = default;

            public bool applyToneCurveBeforeDemosaic = default;

            public int bit = default;

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public ToneMapWorker()
            {
                WarmUp();
                InitializeFields(this);
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void ConvertRawRow(int row)
            {
                // Row start and row length are both taken from config.RawHeight, so row r covers
                // indexes r·RawHeight to r·RawHeight + RawHeight − 1 in decodedRaw and outputRaw.
                int rowStart = row * this.config.RawHeight;
                // The row's low bit becomes bit 1 and the column's low bit becomes bit 0, giving a
                // 2×2 repeating index. For example, row 3 and column 4 give 2 | 0 = 2, so
                // channelMap[2] is used.
                int rowParity = (row & 1) << 1;
                for (int column = 0; column < this.config.RawHeight; column++)
                {
                    int index = rowStart + column;
                    int channel = this.channelMap[rowParity | (column & 1)];
                    // Reads one raw sample, scales it with the per-channel black level, white gain
                    // and gain through ComputeScaled, and writes the result at the same index.
                    // Rows touch separate index ranges, so each row can be handled on its own.
                    this.outputRaw[index] = this.Owner.ComputeScaled(this.decodedRaw[index], this.max, this.blackLevels[channel], this.whiteGains[channel], this.gain[channel], this.swapBytes, this.applyToneCurveBeforeDemosaic, this.bit);
                }
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void WarmUp()
            {
                Bootstrapper.Initialize();
            }
        }

        private sealed partial class BitmapWriter
        {
            /// <summary>
            /// Row length for WriteBitmapRow. result, Owner.Output and bmpBuffer are all indexed as
            /// row·width + column.
            /// </summary>
            public int width = default;

            public int[] channelMap = default;

            public FilterPanel Owner = default;

            /// <summary>
            /// Read as ushort and then overwritten in place with the scaled value, so calling
            /// WriteBitmapRow twice on the same row scales it twice.
            /// </summary>
            public short[] result = default;

            public int max = default;

            public int[] blackLevels = default;

            public long[] whiteGains = default;

            public ushort[] gain = default;

            public bool swapBytes = default;

            public bool applyToneCurveBeforeDemosaic = default;

            public int bit = default;

            /// <summary>
            /// Optional. When it is null, only result and Owner.Output are written.
            /// </summary>
            public byte[] bmpBuffer = default;

            public int previewMask = default;

            public int shift = default;

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public BitmapWriter()
            {
                WarmUp();
                InitializeFields(this);
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void WriteBitmapRow(int row)
            {
                // Uses the same 2×2 channel selection as ToneMapWorker.ConvertRawRow. Here width
                // is used for both row start and row length.
                int rowStart = row * this.width;
                int rowParity = (row & 1) << 1;
                for (int column = 0; column < this.width; column++)
                {
                    int index = rowStart + column;
                    int channel = this.channelMap[rowParity | (column & 1)];
                    // Casting short to ushort keeps the bit pattern, so a stored −1 is read as
                    // 65535.
                    ushort value = this.Owner.ComputeScaled((ushort)this.result[index], this.max, this.blackLevels[channel], this.whiteGains[channel], this.gain[channel], this.swapBytes, this.applyToneCurveBeforeDemosaic, this.bit);
                    this.result[index] = (short)value;
                    ((ushort[])this.Owner.Output)[index] = value;
                    if (this.bmpBuffer != null)
                    {
                        // Keeps the masked bits and shifts them down into a byte. For example,
                        // value 0x1234 with previewMask 0xFF00 and shift 8 gives 0x12. Bits left
                        // above 8 after the shift are cut off by the byte cast.
                        this.bmpBuffer[index] = (byte)((value & this.previewMask) >> this.shift);
                    }
                }
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void WarmUp()
            {
                Bootstrapper.Initialize();
            }
        }

        private sealed partial class FrameState
        {
            public FilterPanel Owner = default;

            /// <summary>
            /// raw_addr and the byte pointers below are unmanaged addresses, so they stay usable
            /// only while the memory they point to is still allocated and not moved.
            /// </summary>
            public IntPtr raw_addr = default;

            public int width = default;

            public int height = default;

            public uint filters = default;

            public unsafe byte* red_p = default;

            public unsafe byte* raw_p = default;

            public unsafe byte* green_p = default;

            public unsafe byte* blue_p = default;

            /// <summary>
            /// Kept alongside width and height.
            /// </summary>
            public int inputWidth = default;

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public FrameState()
            {
                // Calls Initialize rather than WarmUp, then InitializeFields(this), the same
                // two-step start as the other helper types.
                Initialize();
                InitializeFields(this);
            }
        }
    }
}
