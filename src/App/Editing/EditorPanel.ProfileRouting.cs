/*
 * Sends a docked content item down one path, chosen by its state and by profile filter matches,
 * and closes it when no path applies; any exception goes to a failure handler.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace App.Editing
{
	public partial class EditorPanel : UserControl, Contracts.ILayoutHost
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessEvent(App.Docking3.ImageDockContent e, ProfileFiltering.ProfileFilter h)
		{
			try
			{
				if (IsReady(e))
				{
					// Saved settings win: the return skips the open and attach paths below.
					if (this.MatchesFilter(h, GetResource(128196)) && this.HasSavedSettings(e))
					{
						this.LoadSettings(e, e.Options);
						return;
					}
					// Opening needs a non-null ItemBz; otherwise, or without a filter match, the
					// item is attached directly.
					if (this.MatchesFilter(h, GetResource(128196)) && this.ItemBz != null)
					{
						string text;
						((App.Docking4.MainForm)this.ItemBz).TryOpenDocumentCore(e, e.Options, false, true, out text);
					}
					else
					{
						AttachToHost(e, this.ItemBz, false);
					}
				}
				else if (IsLoaded2(e) && this.MatchesFilter(h, GetResource(128234)))
				{
					this.CommitEntry(e, false);
				}
				else
				{
					// Items neither ready nor loaded with a matching filter are closed.
					e.RequestClose(true);
				}
			}
			catch
			{
				// Every exception is swallowed here and handed to HandleFailure.
				this.HandleFailure(e);
			}
		}
	}
}
