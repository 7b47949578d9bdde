/*
 * Keeps the main window's settings in one object: the window position and size, the display
 * options and texts, a raw-decode setup (RawDecode) and a frame setup (Device). Save and Load
 * write and read them as an XML file whose element and attribute names all come from the resource
 * string table. The file has a root element holding four child elements, written and read in a
 * fixed order: window, display, decode and device. Save first validates both setups and writes the
 * corrected values. Load reads the children in that order, then validates both setups whether or
 * not reading succeeded.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using App.Docking5;
using Diagnostics2;
using ei;
using ImageFilters2;
using Localization;
using Resources2;

namespace Settings
{
    public partial class WindowSettings
    {
        /// <summary>
        /// Load replaces Location and WindowSize together, and only when the stored width and
        /// height are both positive.
        /// </summary>
        public Point Location;
        public Size WindowSize;
        public bool IsEnabled;
        /// <summary>
        /// Save writes Title by casting it to string, with null written as an empty attribute.
        /// </summary>
        public object Title;
        public Rectangle Bounds;
        public bool ShowBorder;
        public bool ShowGrid;
        public bool ShowStatus;
        public bool IsLocked;
        /// <summary>
        /// On load, SecondaryDelay and TertiaryDelay fall back to the BaseDelay just read when
        /// their attributes are missing or unreadable.
        /// </summary>
        public int MaxRetries;
        public int BaseDelay;
        public int SecondaryDelay;
        public int TertiaryDelay;
        public double AspectRatio;
        public bool IsEnhanced;

        /// <summary>
        /// Save writes a null text as an empty attribute, and ReadStringAttribute treats empty as
        /// missing, so a null text loads back as the constructor's resource default.
        /// </summary>
        public object CaptionText;
        public object LabelText;
        public object HeaderText;
        public object FooterText;
        public object PrefixText;
        /// <summary>
        /// Always passed through CultureSettings.SelectCultureLabel, both when set here and in
        /// Load, and again when written in Save.
        /// </summary>
        public object CultureLabel;

        /// <summary>
        /// Not written by Save; Load sets it to false, so it does not survive a save and load.
        /// </summary>
        public bool IsModified;
        public bool ShowToolbar;
        public bool ShowPalette;

        /// <summary>
        /// Shared by all three decode alias properties below; it is validated only by
        /// ValidateDecodeSettings, which Save and Load call.
        /// </summary>
        public FilterPanel.DecodeRequest RawDecode;
        /// <summary>
        /// Shared by ExtendedState and PanelState; ValidateDeviceSettings runs on it in the
        /// constructor, Save and Load.
        /// </summary>
        public AnimatedImagePanel.DeviceState Device;

        // The names the main window uses for the fields above: the decode settings, the display
        // settings, the interface language, the grid view pane (shown, not kept across starts)
        // and the two filter options (a new document for each result, keeping the previous image).
        public FilterPanel.DecodeRequest CoreState { get { return RawDecode; } set { RawDecode = value; } }
        public FilterPanel.DecodeRequest FilterState { get { return RawDecode; } set { RawDecode = value; } }
        public FilterPanel.DecodeRequest SourceState { get { return RawDecode; } set { RawDecode = value; } }
        public AnimatedImagePanel.DeviceState ExtendedState { get { return Device; } set { Device = value; } }
        public AnimatedImagePanel.DeviceState PanelState { get { return Device; } set { Device = value; } }
        /// <summary>
        /// The getter casts CultureLabel to string, so it throws InvalidCastException if the field
        /// holds any other type.
        /// </summary>
        public string State { get { return (string)CultureLabel; } set { CultureLabel = value; } }
        public bool ShowActiveView { get { return IsModified; } set { IsModified = value; } }
        public bool ShowToolWindow { get { return IsModified; } set { IsModified = value; } }
        /// <summary>
        /// These read-only aliases return the same IsModified field, so setting ShowActiveView or
        /// ShowToolWindow changes what every one of them returns.
        /// </summary>
        public bool SpellCheckEnabled { get { return IsModified; } }
        public bool IsExpanded { get { return IsModified; } }
        public bool abab { get { return IsModified; } }
        /// <summary>
        /// Setting AutoSaveEnabled also changes CreateNewDocumentOnChange, because both read
        /// ShowToolbar.
        /// </summary>
        public bool AutoSaveEnabled { get { return ShowToolbar; } set { ShowToolbar = value; } }
        public bool CreateNewDocumentOnChange { get { return ShowToolbar; } }
        public bool RememberOnChange { get { return ShowPalette; } }

        /// <summary>
        /// Defaults are applied in order: plain fields first, then resource texts, then the display
        /// flags, then the decode setup. Last comes ValidateDeviceSettings, which fills the frame
        /// setup because nothing here sets it.
        /// </summary>
        public WindowSettings()
        {
            // Runs before any ResourceStrings or CultureSettings call in this constructor.
            Bootstrapper.Initialize();
            Location = new Point(100, 50);
            WindowSize = new Size(800, 600);
            Title = "";
            Bounds = Rectangle.Empty;
            AspectRatio = 0.5625;

            // Load uses these same resource ids as fallbacks when a text attribute is missing or
            // empty.
            CaptionText = ResourceStrings.GetString(177072);
            LabelText = ResourceStrings.GetString(177098);
            HeaderText = ResourceStrings.GetString(177160);
            FooterText = ResourceStrings.GetString(240924);
            PrefixText = ResourceStrings.GetString(240944);
            CultureLabel = CultureSettings.SelectCultureLabel(CultureSettings.GetUiCultureName());
            // Clears the five display flags set to false there; ShowToolbar and ShowPalette are
            // not touched and keep their default false.
            ApplyDefaults(this);

            // Each array gets four zeroed entries. ValidateDecodeSettings later replaces zero
            // CurveTable and ColorMatrix entries, and Load writes indexes 0 to 3 straight into
            // RawImage and CurveTable, so these must exist with length at least 4.
            RawDecode.RawImage = new ushort[4];
            RawDecode.CurveTable = new ushort[4];
            RawDecode.ColorMatrix = new ushort[4];
            RawDecode.Exposure = 1f;
            RawDecode.FlashMode = 1;
            RawDecode.Sharpness = 0;
            RawDecode.Exif = default(DemosaicMode);
            // Kept by validation because it is positive; 100 is used only when Saturation is zero
            // or below.
            RawDecode.Saturation = 20f;
            RawDecode.Contrast = 0;
            RawDecode.NoiseLevel = 30;
            RawDecode.HasThumbnail = true;
            RawDecode.IsLoaded = false;

            // Ensures Device has a 3x3 ColorMatrix and positive sizes; RawDecode is validated later, in
            // Save or Load.
            ValidateDeviceSettings();
        }

        /// <summary>
        /// Copies the dimension and layout fields into target, leaving every other field of target
        /// unchanged. WhiteLevel and NoiseLevel are not copied as raw values; they are derived from
        /// source through FilterPanel helpers.
        /// </summary>
        internal static void CopyCoreState(FilterPanel.DecodeRequest source, ref FilterPanel.DecodeRequest target)
        {
            target.BlackLevel = source.BlackLevel;
            // Derived through FilterPanel.GetBitCount from the whole source, as
            // ValidateDecodeSettings and Load also do, rather than copied.
            target.WhiteLevel = FilterPanel.GetBitCount(source);
            target.Pattern = source.Pattern;
            target.CropX = source.CropX;
            target.NoiseLevel = FilterPanel.GetClampedDuration(source);
            target.RawWidth = source.RawWidth;
            target.RawHeight = source.RawHeight;
            target.TopMargin = source.TopMargin;
            target.ColorCount = source.ColorCount;
            // Always reset, whatever source holds.
            target.LeftMargin = 0;
        }

        /// <summary>
        /// Copies the frame setup while resetting the row strides to 0 (worked out from the size);
        /// Scale is recomputed from Format.
        /// </summary>
        internal static void CopyExtendedState(AnimatedImagePanel.DeviceState source, ref AnimatedImagePanel.DeviceState target)
        {
            // Mode, Repeat, IsEnabled, IsVisible and IsLocked are not copied and keep target's
            // values.
            target.Format = source.Format;
            target.Width = source.Width;
            target.Height = source.Height;
            target.YRowStride = 0;
            target.UvRowStride = 0;
            target.ChromaRowStride = 0;
            target.VRowStride = 0;
            target.FrameRate = source.FrameRate;
            target.Scale = AnimatedImagePanel.GetScaleFactor(source.Format);
            target.PresetMatrix = source.PresetMatrix;
            target.ManualMatrix = source.ManualMatrix;
            target.MatrixPreset = source.MatrixPreset;
            // The matrix is cloned, so target never shares the source array; a missing or smaller
            // than 3x3 source matrix leaves target's matrix unchanged.
            if (source.ColorMatrix != null && source.ColorMatrix.GetLength(0) >= 3 && source.ColorMatrix.GetLength(1) >= 3)
            {
                target.ColorMatrix = (int[,])source.ColorMatrix.Clone();
            }
        }

        /// <summary>
        /// The display flags start off: no pane is forced open and the layout is not locked.
        /// </summary>
        private static void ApplyDefaults(WindowSettings settings)
        {
            settings.ShowBorder = settings.ShowGrid = settings.ShowStatus = settings.IsLocked = settings.IsModified = false;
        }

        /// <summary>
        /// The colour matrix of a new frame setup: 3x3, all zero, as the multi-frame panel starts it.
        /// </summary>
        private static object CreateDefaultKernel()
        {
            return new int[3, 3];
        }

        /// <summary>
        /// Every element and attribute name in the file comes from here, so Save and Load must use
        /// the same ids for the same item. The cast throws if the resource is not a string.
        /// </summary>
        internal static string LoadResource(int id)
        {
            return (string)ResourceStrings.GetString(id);
        }

        /// <summary>
        /// Writes the file from scratch; FileMode.Create truncates an existing file. Validation
        /// runs on this object first, so calling Save can change RawDecode and Device before their
        /// values are written.
        /// </summary>
        public void Save(string path)
        {
            ValidateDecodeSettings();
            ValidateDeviceSettings();
            // Both validations run before writing, so RawImage, CurveTable and ColorMatrix are non-null
            // and large enough for the fixed indexes read below.
            FileStream fileStream = new FileStream(path, FileMode.Create);
            // Encoding.Unicode writes the file as UTF-16, which the reader in Load detects when it
            // opens the stream.
            XmlTextWriter xmlTextWriter = new XmlTextWriter(fileStream, Encoding.Unicode);
            xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
            xmlTextWriter.WriteStartDocument();
            xmlTextWriter.WriteComment(LoadResource(240962));
            // Load checks for this root name and throws if it differs.
            xmlTextWriter.WriteStartElement(LoadResource(6846));

            // Window element: position, size, enabled flag, title and a bounds rectangle, written
            // as attributes in this order. Load reads them by name, so the order does not matter
            // for reading.
            xmlTextWriter.WriteStartElement(LoadResource(241024));
            xmlTextWriter.WriteAttributeString(LoadResource(115682), Location.X.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(241044), Location.Y.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(151254), WindowSize.Width.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(151268), WindowSize.Height.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(241050), IsEnabled.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(241068), Title == null ? "" : (string)Title);
            xmlTextWriter.WriteAttributeString(LoadResource(241084), Bounds.X.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(241116), Bounds.Y.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(241148), Bounds.Width.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(241188), Bounds.Height.ToString());
            xmlTextWriter.WriteEndElement();

            // Display element. IsModified and IsLocked are not written here; Load sets both to
            // false.
            xmlTextWriter.WriteStartElement(LoadResource(241230));
            xmlTextWriter.WriteAttributeString(LoadResource(178796), ShowBorder.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(241250), ShowGrid.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(241272), ShowStatus.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(241298), MaxRetries.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(241328), BaseDelay.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(241362), SecondaryDelay.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(241402), TertiaryDelay.ToString());
            // Written with the invariant culture so that ReadDoubleAttribute, which also parses
            // invariantly, reads it back whatever the UI culture.
            xmlTextWriter.WriteAttributeString(LoadResource(241442), AspectRatio.ToString(CultureInfo.InvariantCulture));
            xmlTextWriter.WriteAttributeString(LoadResource(241476), IsEnhanced.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(241530), CaptionText == null ? "" : (string)CaptionText);
            xmlTextWriter.WriteAttributeString(LoadResource(241580), LabelText == null ? "" : (string)LabelText);
            xmlTextWriter.WriteAttributeString(LoadResource(241622), HeaderText == null ? "" : (string)HeaderText);
            xmlTextWriter.WriteAttributeString(LoadResource(241666), FooterText == null ? "" : (string)FooterText);
            xmlTextWriter.WriteAttributeString(LoadResource(241702), PrefixText == null ? "" : (string)PrefixText);
            // Unlike the other texts, this value is not checked for null before the cast.
            xmlTextWriter.WriteAttributeString(LoadResource(6734), (string)CultureSettings.SelectCultureLabel(CultureLabel));
            xmlTextWriter.WriteAttributeString(LoadResource(241738), ShowToolbar.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(241764), ShowPalette.ToString());
            xmlTextWriter.WriteEndElement();

            // Decode element. Ids 151254 and 151268 are reused here and in the window and device
            // elements; this is allowed because attribute names only need to be unique within one
            // element.
            xmlTextWriter.WriteStartElement(LoadResource(171330));
            xmlTextWriter.WriteAttributeString(LoadResource(241800), RawDecode.ColorCount.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(151254), RawDecode.RawHeight.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(151268), RawDecode.TopMargin.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(241818), RawDecode.RawWidth.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(241838), RawDecode.BlackLevel.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(241860), RawDecode.CropX.ToString());
            // Pattern and Exif are written as integers, which ReadLevelAttribute and
            // ReadModeAttribute parse and range-check on load.
            xmlTextWriter.WriteAttributeString(LoadResource(241888), ((int)RawDecode.Pattern).ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(241918), ((int)RawDecode.Exif).ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(151854), RawDecode.Exposure.ToString(CultureInfo.InvariantCulture));
            // Only index 0 of each array is written; Load copies that single value into all four
            // entries.
            xmlTextWriter.WriteAttributeString(LoadResource(241938), RawDecode.RawImage[0].ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(241962), RawDecode.CurveTable[0].ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(241986), RawDecode.Contrast.ToString());
            // Writes the value derived by FilterPanel.GetClampedDuration, not NoiseLevel itself.
            xmlTextWriter.WriteAttributeString(LoadResource(242006), FilterPanel.GetClampedDuration(RawDecode).ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(242016), RawDecode.HasThumbnail.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(242032), RawDecode.IsLoaded.ToString());
            xmlTextWriter.WriteEndElement();

            // Device element. The 3x3 ColorMatrix is written as nine attributes in row order,
            // [0,0] through [2,2], which the validation before this guarantees can be indexed.
            xmlTextWriter.WriteStartElement(LoadResource(242068));
            xmlTextWriter.WriteAttributeString(LoadResource(117842), Device.Mode.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(242086), Device.Format.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(151254), Device.Width.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(151268), Device.Height.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(242006), Device.FrameRate.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(242016), Device.Repeat.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(242104), Device.PresetMatrix.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(242134), Device.ManualMatrix.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(242162), Device.MatrixPreset.ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(242188), Device.ColorMatrix[0, 0].ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(242202), Device.ColorMatrix[0, 1].ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(242216), Device.ColorMatrix[0, 2].ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(242230), Device.ColorMatrix[1, 0].ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(242244), Device.ColorMatrix[1, 1].ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(242258), Device.ColorMatrix[1, 2].ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(242272), Device.ColorMatrix[2, 0].ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(242286), Device.ColorMatrix[2, 1].ToString());
            xmlTextWriter.WriteAttributeString(LoadResource(242300), Device.ColorMatrix[2, 2].ToString());
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteEndElement();
            xmlTextWriter.Close();
        }

        /// <summary>
        /// Repairs RawDecode field by field, so that each field is either in range or replaced by a
        /// fixed default. The order matters: RawWidth is fixed before Pattern and maxValue are
        /// derived from it, and WhiteLevel is recomputed after Pattern.
        /// </summary>
        private void ValidateDecodeSettings()
        {
            // A zero or negative width becomes 12, which also keeps the shift below positive.
            if (RawDecode.RawWidth <= 0)
            {
                RawDecode.RawWidth = 12;
            }
            if (RawDecode.RawHeight <= 0)
            {
                RawDecode.RawHeight = 1920;
            }
            if (RawDecode.TopMargin <= 0)
            {
                RawDecode.TopMargin = 1080;
            }
            // Accepts 0 through 4; anything else becomes 1.
            if (RawDecode.ColorCount < 0 || RawDecode.ColorCount > 4)
            {
                RawDecode.ColorCount = 1;
            }
            if (RawDecode.BlackLevel < 0 || RawDecode.BlackLevel > 1)
            {
                RawDecode.BlackLevel = 0;
            }
            // A default Pattern is replaced by FilterPanel.ToDepthClass of the already corrected
            // RawWidth.
            if (RawDecode.Pattern == default(FilterPanel.BayerPattern))
            {
                RawDecode.Pattern = FilterPanel.ToDepthClass(RawDecode.RawWidth);
            }
            // Recomputed on every call, whatever value was stored, so it reflects the corrections
            // above.
            RawDecode.WhiteLevel = FilterPanel.GetBitCount(RawDecode);
            if (RawDecode.Exposure <= 0f)
            {
                RawDecode.Exposure = 1f;
            }
            // Accepts numeric values 0 to 2; anything else becomes the default DemosaicMode.
            if ((int)RawDecode.Exif < 0 || (int)RawDecode.Exif > 2)
            {
                RawDecode.Exif = default(DemosaicMode);
            }
            if (RawDecode.Saturation <= 0f)
            {
                RawDecode.Saturation = 100f;
            }
            // A null or short array is replaced by a new zeroed one of length 4. The loop below
            // then fills its zero entries.
            if (RawDecode.RawImage == null || RawDecode.RawImage.Length < 4)
            {
                RawDecode.RawImage = new ushort[4];
            }
            if (RawDecode.CurveTable == null || RawDecode.CurveTable.Length < 4)
            {
                RawDecode.CurveTable = new ushort[4];
            }
            if (RawDecode.ColorMatrix == null || RawDecode.ColorMatrix.Length < 4)
            {
                RawDecode.ColorMatrix = new ushort[4];
            }
            // maxValue is the largest number RawWidth bits can hold: RawWidth 12 gives (1 << 12) -
            // 1 = 4095. At 16 or more it is 65535, so the shift never goes past the ushort range.
            ushort maxValue;
            if (RawDecode.RawWidth < 16)
            {
                maxValue = (ushort)((1 << RawDecode.RawWidth) - 1);
            }
            else
            {
                maxValue = ushort.MaxValue;
            }
            // Only zero entries are replaced, so nonzero values loaded or set earlier are kept.
            // For example, a CurveTable of {0, 500, 0, 0} with RawWidth 12 becomes {4095, 500,
            // 4095, 4095}.
            for (int index = 0; index < 4; index++)
            {
                if (RawDecode.CurveTable[index] == 0)
                {
                    RawDecode.CurveTable[index] = maxValue;
                }
                if (RawDecode.ColorMatrix[index] == 0)
                {
                    RawDecode.ColorMatrix[index] = 1024;
                }
            }
            // Only the lower bound is checked here; Load also caps NoiseLevel at 300.
            if (RawDecode.NoiseLevel < 1)
            {
                RawDecode.NoiseLevel = 30;
            }
            if (RawDecode.Contrast < 0 || RawDecode.Contrast > 2)
            {
                // Contrast accepts 0 to 2, the same range Load checks.
                RawDecode.Contrast = 0;
            }
        }

        /// <summary>
        /// Also switches the setup on (enabled, visible, locked), and takes the preset matrix when
        /// neither the preset nor the manual matrix
        /// is set.
        /// </summary>
        private void ValidateDeviceSettings()
        {
            if (Device.Width <= 0)
            {
                Device.Width = 1920;
            }
            if (Device.Height <= 0)
            {
                Device.Height = 1080;
            }
            if (Device.FrameRate <= 0.0)
            {
                Device.FrameRate = 30.0;
            }
            // Format is corrected before Scale is derived from it, so a negative Format leads to
            // the scale factor for format 1.
            if (Device.Format < 0)
            {
                Device.Format = 1;
            }
            // Only a zero or negative Scale is replaced, so Load sets Scale to 0 to force the
            // recomputation.
            if (Device.Scale <= 0.0)
            {
                Device.Scale = AnimatedImagePanel.GetScaleFactor(Device.Format);
            }
            // These three flags are set to true on every call, whatever value they had.
            Device.IsEnabled = true;
            Device.IsVisible = true;
            Device.IsLocked = true;
            if (Device.Mode < 0 || Device.Mode > 2)
            {
                Device.Mode = 0;
            }
            // A null matrix, or one smaller than 3x3 in either dimension, is replaced by a zeroed
            // 3x3 matrix. This keeps the nine fixed-index reads in Save in range.
            if (Device.ColorMatrix == null || Device.ColorMatrix.GetLength(0) < 3 || Device.ColorMatrix.GetLength(1) < 3)
            {
                Device.ColorMatrix = (int[,])CreateDefaultKernel();
            }
            if (!Device.PresetMatrix && !Device.ManualMatrix)
            {
                Device.PresetMatrix = true;
            }
        }

        /// <summary>
        /// Returns true only when the file exists and every element and attribute was read without
        /// an exception. It reads into this object's fields as it goes, so a failure partway leaves
        /// the fields read so far with file values and the rest unchanged. Both validations then
        /// run in every case.
        /// </summary>
        public bool Load(string path)
        {
            bool result = false;
            if (File.Exists(path))
            {
                FileStream fileStream = null;
                XmlTextReader xmlTextReader = null;
                try
                {
                    fileStream = new FileStream(path, FileMode.Open);
                    xmlTextReader = new XmlTextReader(fileStream);
                    // With no resolver, the reader does not fetch any external DTD or entity that
                    // the file refers to.
                    xmlTextReader.XmlResolver = null;
                    xmlTextReader.WhitespaceHandling = WhitespaceHandling.None;
                    // Skips the XML declaration and comment that Save writes, landing on the root
                    // element.
                    xmlTextReader.MoveToContent();
                    if (xmlTextReader.Name != LoadResource(6846))
                    {
                        throw new ApplicationException("");
                    }
                    // Moves to the next element. If an element was written with a separate closing
                    // tag, one extra Read skips that end tag; each later element step does the
                    // same.
                    xmlTextReader.Read();
                    if (xmlTextReader.NodeType == XmlNodeType.EndElement)
                    {
                        xmlTextReader.Read();
                    }
                    if (xmlTextReader.Name != LoadResource(241024))
                    {
                        throw new ApplicationException("");
                    }
                    // Convert.ToBoolean and Convert.ToInt32 return false and 0 for a missing
                    // attribute, but throw on malformed text, which ends the load and makes it
                    // return false.
                    IsEnabled = Convert.ToBoolean(xmlTextReader.GetAttribute(LoadResource(241050)));
                    int num = Convert.ToInt32(xmlTextReader.GetAttribute(LoadResource(115682)));
                    int num2 = Convert.ToInt32(xmlTextReader.GetAttribute(LoadResource(241044)));
                    int num3 = Convert.ToInt32(xmlTextReader.GetAttribute(LoadResource(151254)));
                    int num4 = Convert.ToInt32(xmlTextReader.GetAttribute(LoadResource(151268)));
                    string text = xmlTextReader.GetAttribute(LoadResource(241068));
                    int x = ReadIntAttribute(xmlTextReader, LoadResource(241084), 0);
                    int y = ReadIntAttribute(xmlTextReader, LoadResource(241116), 0);
                    int width = ReadIntAttribute(xmlTextReader, LoadResource(241148), 0);
                    int height = ReadIntAttribute(xmlTextReader, LoadResource(241188), 0);
                    // A stored size of 0, for example from a missing attribute, keeps the current
                    // Location and WindowSize instead of applying an empty window.
                    if (num3 > 0 && num4 > 0)
                    {
                        Location = new Point(num, num2);
                        WindowSize = new Size(num3, num4);
                    }
                    Title = ((text == null) ? "" : text);
                    if (width > 0 && height > 0)
                    {
                        Bounds = new Rectangle(x, y, width, height);
                    }
                    xmlTextReader.Read();
                    if (xmlTextReader.NodeType == XmlNodeType.EndElement)
                    {
                        xmlTextReader.Read();
                    }
                    if (xmlTextReader.Name != LoadResource(241230))
                    {
                        throw new ApplicationException("");
                    }
                    // IsModified and IsLocked are not read from the file; they always start false
                    // after a load.
                    IsModified = false;
                    ShowBorder = ReadBoolAttribute(xmlTextReader, LoadResource(178796), false);
                    ShowGrid = ReadBoolAttribute(xmlTextReader, LoadResource(241250), false);
                    ShowStatus = ReadBoolAttribute(xmlTextReader, LoadResource(241272), false);
                    IsLocked = false;
                    ShowToolbar = Convert.ToBoolean(xmlTextReader.GetAttribute(LoadResource(241738)));
                    ShowPalette = Convert.ToBoolean(xmlTextReader.GetAttribute(LoadResource(241764)));
                    MaxRetries = ReadIntAttribute(xmlTextReader, LoadResource(241298), 0);
                    BaseDelay = ReadIntAttribute(xmlTextReader, LoadResource(241328), 0);
                    // Must come after BaseDelay is read so that it can serve as the fallback. For
                    // example, BaseDelay "500" with no secondary attribute gives SecondaryDelay
                    // 500.
                    SecondaryDelay = ReadIntAttribute(xmlTextReader, LoadResource(241362), BaseDelay);
                    TertiaryDelay = ReadIntAttribute(xmlTextReader, LoadResource(241402), BaseDelay);
                    AspectRatio = ReadDoubleAttribute(xmlTextReader, LoadResource(241442), 0.5625);
                    IsEnhanced = ReadBoolAttribute(xmlTextReader, LoadResource(241476), false);
                    CaptionText = ReadStringAttribute(xmlTextReader, LoadResource(241530), LoadResource(177072));
                    LabelText = ReadStringAttribute(xmlTextReader, LoadResource(241580), LoadResource(177098));
                    HeaderText = ReadStringAttribute(xmlTextReader, LoadResource(241622), LoadResource(177160));
                    FooterText = ReadStringAttribute(xmlTextReader, LoadResource(241666), LoadResource(240924));
                    PrefixText = ReadStringAttribute(xmlTextReader, LoadResource(241702), LoadResource(240944));
                    // The stored name, or the current UI culture name when it is missing, is
                    // mapped through SelectCultureLabel, the same call the constructor makes.
                    CultureLabel = CultureSettings.SelectCultureLabel(ReadStringAttribute(xmlTextReader, LoadResource(6734), (string)CultureSettings.GetUiCultureName()));
                    xmlTextReader.Read();
                    if (xmlTextReader.NodeType == XmlNodeType.EndElement)
                    {
                        xmlTextReader.Read();
                    }
                    if (xmlTextReader.Name != LoadResource(171330))
                    {
                        throw new ApplicationException("");
                    }
                    // Values are parsed as 16-bit integers, so text outside the Int16 range throws
                    // OverflowException and ends the load.
                    RawDecode.ColorCount = Convert.ToInt16(xmlTextReader.GetAttribute(LoadResource(241800)));
                    RawDecode.RawHeight = Convert.ToInt16(xmlTextReader.GetAttribute(LoadResource(151254)));
                    RawDecode.TopMargin = Convert.ToInt16(xmlTextReader.GetAttribute(LoadResource(151268)));
                    RawDecode.RawWidth = Convert.ToInt16(xmlTextReader.GetAttribute(LoadResource(241818)));
                    RawDecode.BlackLevel = Convert.ToInt16(xmlTextReader.GetAttribute(LoadResource(241838)));
                    RawDecode.CropX = ReadIntAttribute(xmlTextReader, LoadResource(241860), 0);
                    // The fallback uses the RawWidth read just above, so these two lines cannot be
                    // swapped. WhiteLevel is then recomputed from the updated struct.
                    RawDecode.Pattern = ReadLevelAttribute(xmlTextReader, LoadResource(241888), FilterPanel.ToDepthClass(RawDecode.RawWidth));
                    RawDecode.WhiteLevel = FilterPanel.GetBitCount(RawDecode);
                    RawDecode.Exif = ReadModeAttribute(xmlTextReader, LoadResource(241918), default(DemosaicMode));
                    // The single saved value is written into all four entries of the existing
                    // arrays. This relies on the arrays having length 4, which the constructor and
                    // earlier validation ensure.
                    RawDecode.RawImage[0] = Convert.ToUInt16(xmlTextReader.GetAttribute(LoadResource(241938)));
                    RawDecode.RawImage[1] = Convert.ToUInt16(xmlTextReader.GetAttribute(LoadResource(241938)));
                    RawDecode.RawImage[2] = Convert.ToUInt16(xmlTextReader.GetAttribute(LoadResource(241938)));
                    RawDecode.RawImage[3] = Convert.ToUInt16(xmlTextReader.GetAttribute(LoadResource(241938)));
                    RawDecode.CurveTable[0] = Convert.ToUInt16(xmlTextReader.GetAttribute(LoadResource(241962)));
                    RawDecode.CurveTable[1] = Convert.ToUInt16(xmlTextReader.GetAttribute(LoadResource(241962)));
                    RawDecode.CurveTable[2] = Convert.ToUInt16(xmlTextReader.GetAttribute(LoadResource(241962)));
                    RawDecode.CurveTable[3] = Convert.ToUInt16(xmlTextReader.GetAttribute(LoadResource(241962)));
                    RawDecode.Contrast = ReadIntAttribute(xmlTextReader, LoadResource(241986), 0);
                    // The same 0 to 2 range that ValidateDecodeSettings enforces.
                    if (RawDecode.Contrast < 0 || RawDecode.Contrast > 2)
                    {
                        RawDecode.Contrast = 0;
                    }
                    // Clamped to 1 to 300: a missing value gives 30, "0" gives 1, and "500" gives
                    // 300.
                    RawDecode.NoiseLevel = ReadIntAttribute(xmlTextReader, LoadResource(242006), 30);
                    if (RawDecode.NoiseLevel < 1)
                    {
                        RawDecode.NoiseLevel = 1;
                    }
                    if (RawDecode.NoiseLevel > 300)
                    {
                        RawDecode.NoiseLevel = 300;
                    }
                    RawDecode.HasThumbnail = ReadBoolAttribute(xmlTextReader, LoadResource(242016), true);
                    RawDecode.IsLoaded = ReadBoolAttribute(xmlTextReader, LoadResource(242032), false);
                    // Read last, although Save writes it earlier; reading by attribute name makes
                    // the order irrelevant.
                    RawDecode.Exposure = ReadFloatAttribute(xmlTextReader, LoadResource(151854), 1f);
                    xmlTextReader.Read();
                    if (xmlTextReader.NodeType == XmlNodeType.EndElement)
                    {
                        xmlTextReader.Read();
                    }
                    if (xmlTextReader.Name != LoadResource(242068))
                    {
                        throw new ApplicationException("");
                    }
                    Device.Mode = Convert.ToInt16(xmlTextReader.GetAttribute(LoadResource(117842)));
                    Device.Format = Convert.ToInt16(xmlTextReader.GetAttribute(LoadResource(242086)));
                    // The factor is worked out again from the loaded format in ValidateDeviceSettings.
                    Device.Scale = 0.0;
                    Device.Width = Convert.ToInt16(xmlTextReader.GetAttribute(LoadResource(151254)));
                    // Height comes from id 151268, or else from the attribute with id 242314. If
                    // neither is present, Convert.ToInt16(null) gives 0, which validation replaces
                    // with 1080.
                    Device.Height = Convert.ToInt16(ReadStringAttribute(xmlTextReader, LoadResource(151268), xmlTextReader.GetAttribute(LoadResource(242314))));
                    // Forced on here and again by ValidateDeviceSettings, so the file cannot
                    // switch them off.
                    Device.IsEnabled = true;
                    Device.IsVisible = true;
                    Device.IsLocked = true;
                    Device.FrameRate = Convert.ToDouble(xmlTextReader.GetAttribute(LoadResource(242006)));
                    Device.Repeat = Convert.ToBoolean(xmlTextReader.GetAttribute(LoadResource(242016)));
                    Device.PresetMatrix = Convert.ToBoolean(xmlTextReader.GetAttribute(LoadResource(242104)));
                    Device.ManualMatrix = Convert.ToBoolean(xmlTextReader.GetAttribute(LoadResource(242134)));
                    string text2 = xmlTextReader.GetAttribute(LoadResource(242162));
                    // A missing or empty attribute gives 0 instead of an error.
                    Device.MatrixPreset = ((!string.IsNullOrEmpty(text2)) ? Convert.ToInt16(text2) : 0);
                    // A new matrix is allocated on every load, so Device never keeps the array it
                    // held before.
                    Device.ColorMatrix = new int[3, 3];
                    Device.ColorMatrix[0, 0] = Convert.ToInt16(xmlTextReader.GetAttribute(LoadResource(242188)));
                    Device.ColorMatrix[0, 1] = Convert.ToInt16(xmlTextReader.GetAttribute(LoadResource(242202)));
                    Device.ColorMatrix[0, 2] = Convert.ToInt16(xmlTextReader.GetAttribute(LoadResource(242216)));
                    Device.ColorMatrix[1, 0] = Convert.ToInt16(xmlTextReader.GetAttribute(LoadResource(242230)));
                    Device.ColorMatrix[1, 1] = Convert.ToInt16(xmlTextReader.GetAttribute(LoadResource(242244)));
                    Device.ColorMatrix[1, 2] = Convert.ToInt16(xmlTextReader.GetAttribute(LoadResource(242258)));
                    Device.ColorMatrix[2, 0] = Convert.ToInt16(xmlTextReader.GetAttribute(LoadResource(242272)));
                    Device.ColorMatrix[2, 1] = Convert.ToInt16(xmlTextReader.GetAttribute(LoadResource(242286)));
                    Device.ColorMatrix[2, 2] = Convert.ToInt16(xmlTextReader.GetAttribute(LoadResource(242300)));
                    // Reached only when no step above threw; the empty catch below turns any
                    // exception into a false result.
                    result = true;
                }
                catch
                {
                }
                finally
                {
                    // Only the reader is closed here. If the FileStream constructor throws, the
                    // reader is still null and nothing is closed.
                    if (xmlTextReader != null)
                    {
                        xmlTextReader.Close();
                    }
                }
            }
            // Runs even when the file is missing or reading failed, so fields left unset or out of
            // range by a partial load are repaired before returning.
            ValidateDecodeSettings();
            ValidateDeviceSettings();
            return result;
        }

        /// <summary>
        /// Returns fallback for a missing or empty attribute and for any text Convert.ToInt32
        /// rejects. For example, "abc", or "99999999999" (overflow), both give fallback.
        /// </summary>
        private static int ReadIntAttribute(XmlTextReader reader, string name, int fallback)
        {
            string text = reader.GetAttribute(name);
            if (string.IsNullOrEmpty(text))
            {
                return fallback;
            }
            try
            {
                return Convert.ToInt32(text);
            }
            catch
            {
                return fallback;
            }
        }

        /// <summary>
        /// Parses with the invariant culture, so "0.5625" reads the same in every UI culture,
        /// matching how Save writes AspectRatio.
        /// </summary>
        private static double ReadDoubleAttribute(XmlTextReader reader, string name, double fallback)
        {
            string text = reader.GetAttribute(name);
            if (string.IsNullOrEmpty(text))
            {
                return fallback;
            }
            try
            {
                return Convert.ToDouble(text, CultureInfo.InvariantCulture);
            }
            catch
            {
                return fallback;
            }
        }

        /// <summary>
        /// Parses with the invariant culture, matching Save's invariant formatting of Exposure.
        /// </summary>
        private static float ReadFloatAttribute(XmlTextReader reader, string name, float fallback)
        {
            string text = reader.GetAttribute(name);
            if (string.IsNullOrEmpty(text))
            {
                return fallback;
            }
            try
            {
                return Convert.ToSingle(text, CultureInfo.InvariantCulture);
            }
            catch
            {
                return fallback;
            }
        }

        /// <summary>
        /// Both checks must pass: the number must be a defined BayerPattern value and also lie
        /// between 1 and 3. A missing attribute gives the fallback's own number, which then passes
        /// through the same checks.
        /// </summary>
        private static FilterPanel.BayerPattern ReadLevelAttribute(XmlTextReader reader, string name, FilterPanel.BayerPattern fallback)
        {
            int num = ReadIntAttribute(reader, name, (int)fallback);
            if (!Enum.IsDefined(typeof(FilterPanel.BayerPattern), num))
            {
                return fallback;
            }
            // For example, 0 returns fallback even if BayerPattern defines a member with value 0.
            if (num < 1 || num > 3)
            {
                return fallback;
            }
            return (FilterPanel.BayerPattern)num;
        }

        /// <summary>
        /// Only checks that the number is a defined DemosaicMode; ValidateDecodeSettings later
        /// resets values outside 0 to 2.
        /// </summary>
        private static DemosaicMode ReadModeAttribute(XmlTextReader reader, string name, DemosaicMode fallback)
        {
            int num = ReadIntAttribute(reader, name, (int)fallback);
            if (!Enum.IsDefined(typeof(DemosaicMode), num))
            {
                return fallback;
            }
            return (DemosaicMode)num;
        }

        /// <summary>
        /// An empty attribute counts as missing, so a text saved as "" loads as fallback.
        /// </summary>
        private static string ReadStringAttribute(XmlTextReader reader, string name, string fallback)
        {
            string text = reader.GetAttribute(name);
            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }
            return fallback;
        }

        /// <summary>
        /// Convert.ToBoolean accepts "True" and "False" in any letter case, which covers what
        /// bool.ToString writes in Save. Any other text returns fallback.
        /// </summary>
        private static bool ReadBoolAttribute(XmlTextReader reader, string name, bool fallback)
        {
            string text = reader.GetAttribute(name);
            if (string.IsNullOrEmpty(text))
            {
                return fallback;
            }
            try
            {
                return Convert.ToBoolean(text);
            }
            catch
            {
                return fallback;
            }
        }
    }
}
