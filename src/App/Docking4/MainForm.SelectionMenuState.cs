/*
 * Refreshes the selection buttons for the active image content, and rebuilds them only when the
 * selection key changes.
 */
using System;
using App.Docking3;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking4
{
    public partial class MainForm
    {
        private void UpdateMenuState()
        {
            // Without RebuildMenuItems having created Selection, nothing is updated.
            if (Selection == null) { return; }
            ImageDockContent element = FindHostContent();
            bool hasContent = element != null && GetContentActiveImage(element) != null;
            // The separator is hidden on every pass, whether content is present or not.
            SetControlVisible(Selection, false);
            if (!hasContent)
            {
                ClearButtons();
                return;
            }
            activeSlot = ResolveKind(element);
            string key = BuildSelectionKey(element);
            // An equal key only refreshes the checked states.
            if (StringsEqual(cachedSlot104, key, StringComparison.Ordinal))
            {
                SyncCheckedStates();
                return;
            }
            RebuildButtons(element);
            // The key is stored after the rebuild, so a rebuild that throws is retried on the next
            // call.
            cachedSlot104 = key;
        }
    }
}
