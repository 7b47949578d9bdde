using System.Drawing;

namespace App.Docking5
{
    // The member the editor panel reads: the frame that the last render produced.
    public partial class AnimatedImagePanel
    {
        public Bitmap Image => (Bitmap)currentImage;
    }
}
