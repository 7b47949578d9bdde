/*
 * Base for kind-specific validators: subclasses fix Kind, and CanValidate accepts only an image of
 * that kind with undisposed content. MarkDirty asks live content to close.
 */
using App.Docking3;
using App.Reporting2;
using gw;
using hp;

namespace Validation;

public abstract partial class ValidatorBase : ComponentBase
{
    protected ValidatorBase()
    {
        OnValidatorCreated(this);
    }

    /// <summary>Instance hook; nothing implements it.</summary>
    static partial void OnValidatorCreated(ValidatorBase instance);

    public abstract ImageKind Kind { get; }

    public abstract override bool TryValidate(ImageBuffer image, ImageDockContent content, out string message);

    public virtual bool CanValidate(ImageBuffer image, ImageDockContent content)
    {
        // Short-circuiting keeps image.Kind from being read when image is null.
        if (image == null || image.Kind != Kind || content == null)
        {
            return false;
        }

        // Disposed content fails even when the kind matches.
        return !content.IsDisposed;
    }

    public virtual void MarkDirty(ImageDockContent content)
    {
        if (content == null || content.IsDisposed)
        {
            return;
        }

        content.RequestClose(true);
    }
}
