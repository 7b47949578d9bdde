using System.Drawing;
using System.Windows.Forms;

namespace Ui.Fonts {
    /// <summary>
    /// Every member builds a new Font on each call, so the caller owns it and should dispose it;
    /// two reads of Default or Mono give two separate objects.
    /// </summary>
    static class AppFonts {
        public static Font Default { get { return new Font("Microsoft Sans Serif", 9.00f, FontStyle.Regular, GraphicsUnit.Point); } }  //System.Drawing.Font Microsoft Sans Serif, 9pt
        public static Font CreateRegularFont() { return new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point); }  //System.Drawing.Font Microsoft Sans Serif, 8.25pt
        public static Font CreateBoldFont() { return new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point); }  //System.Drawing.Font Microsoft Sans Serif, 8.25pt
        public static Font CreateSmallFont() { return new Font("Microsoft Sans Serif", 7f, FontStyle.Regular, GraphicsUnit.Point); }  //System.Drawing.Font Microsoft Sans Serif, 7pt

        /// <summary>
        /// Consolas keeps every glyph the same width, so columns of numbers stay aligned.
        /// </summary>
        public static Font Mono { get { return new Font("Consolas", 8.25f, FontStyle.Regular, GraphicsUnit.Point); } }
        public static Font CreateMonoSmallFont() { return new Font("Consolas", 7.5f, FontStyle.Regular, GraphicsUnit.Point); }
    }
}
