namespace gp
{
    /// <summary>
    /// The four samples of the 2x2 Bayer cell under a pixel, each with whether its site was found,
    /// and the mask of the bit depth.
    /// </summary>
    public struct ElementBounds
    {
        public int ValueMask;
        public int FirstValue;
        public int SecondValue;
        public int ThirdValue;
        public int FourthValue;
        public bool HasFirst;
        public bool HasSecond;
        public bool HasThird;
        public bool HasFourth;
    }
}
