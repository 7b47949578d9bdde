namespace bw
{
    /// <summary>A labelled on/off setting of the editor panel: the labelled toggle under its panel name.</summary>
    internal class BoolSetting : LabeledToggle
    {
        public BoolSetting(string caption, bool isChecked) : base(caption, isChecked)
        {
        }

        public bool IsSet() => GetChecked();

        public void ApplyName(string name) => Name = name;
    }
}
