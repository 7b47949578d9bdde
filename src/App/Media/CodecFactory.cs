using gw;
using hp;
using Imaging10;
using ImageDecoders;
using Validation;
using Validation.Rules;

namespace App.Media
{
    /// <summary>
    /// Hands out the frame codec whose kind matches the frames a source gives.
    /// </summary>
    internal static class CodecFactory
    {
        /// <summary>
        /// Candidates are checked in array order and the first whose Kind equals kind is returned.
        /// </summary>
        public static bool TryCreateCodec(ImageKind kind, out ComponentBase codec, out string error)
        {
            // Fresh instances are built on every call, so two callers never receive the same codec
            // object.
            foreach (ValidatorBase candidate in new ValidatorBase[] { new BitmapCodec(), new RawImageImporter(), new FieldValidator() })
            {
                if (candidate.Kind == kind)
                {
                    codec = candidate;
                    error = null;
                    return true;
                }
            }
            codec = null;
            // No candidate matched, so codec stays null and error takes its text from the
            // resources.
            error = Resources2.ResourceStrings.GetText(0x3FB44);
            return false;
        }
    }
}
