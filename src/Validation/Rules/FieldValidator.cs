/*
 * Validates field-kind images through ordered checks: base preconditions, then engagement, then
 * the content's own load, whose message passes through.
 */
using App.Docking3;
using App.Reporting2;
using hp;
using ir;

namespace Validation.Rules;

public sealed class FieldValidator : ValidatorBase
{
    public override ImageKind Kind => ImageKind.Field;

    public override bool TryValidate(ImageBuffer image, ImageDockContent content, out string message)
    {
        message = null;

        // Runs first so IsEngaged is never called on null or disposed content.
        if (!CanValidate(image, content))
        {
            message = (string)ResourceStrings.agwv(258226);
            return false;
        }

        if (!content.IsEngaged())
        {
            message = (string)ResourceStrings.agwv(258330);
            return false;
        }

        return content.TryLoadImage(image, out message);
    }
}
