using App.Docking3;
using App.Reporting2;

namespace gw
{
    /// <summary>
    /// A frame codec: takes one decoded frame and shows it in the document. CodecFactory hands
    /// out the one for a kind of frame; the samplers call ProcessFrame on every frame they read.
    /// </summary>
    public abstract class ComponentBase
    {
        public abstract bool TryValidate(ImageBuffer image, ImageDockContent content, out string message);

        public bool ProcessFrame(ImageBuffer image, ImageDockContent content, out string message)
        {
            return TryValidate(image, content, out message);
        }
    }
}
