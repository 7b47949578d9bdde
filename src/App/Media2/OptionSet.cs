/*
 * Stores eight independent on/off options. Each Is method and Set method reads or writes only its
 * own field, so no option affects another. All options are false after construction, and the
 * constructor runs the bootstrap call before the creation hook.
 */
namespace App.Media2
{
    public sealed partial class OptionSet
    {
        private bool optionA;
        private bool optionB;
        private bool optionC;
        private bool optionD;
        private bool optionE;
        private bool optionF;
        private bool optionG;
        private bool optionH;
        public bool IsOptionA() => optionA;
        public void SetOptionA(bool value) => optionA = value;
        public bool IsOptionB() => optionB;
        public void SetOptionB(bool value) => optionB = value;
        public bool IsOptionC() => optionC;
        public void SetOptionC(bool value) => optionC = value;
        public bool IsOptionD() => optionD;
        public void SetOptionD(bool value) => optionD = value;
        public bool IsOptionE() => optionE;
        public void SetOptionE(bool value) => optionE = value;
        public bool IsOptionF() => optionF;
        public void SetOptionF(bool value) => optionF = value;
        public bool IsOptionG() => optionG;
        public void SetOptionG(bool value) => optionG = value;
        public bool IsOptionH() => optionH;
        public void SetOptionH(bool value) => optionH = value;

        /// <summary>
        /// Because OnCreated is empty, the bootstrap call is the only work done here apart from the
        /// fields taking their default false values.
        /// </summary>
        public OptionSet() { Initialize(); OnCreated(this); }

        internal static bool AlwaysTrue() => true;
        internal static bool AlwaysFalse() => false;
        internal static void Initialize() { Diagnostics2.Bootstrapper.EnsureInitialized(); }
        internal static void OnCreated(object options) { }
    }
}
