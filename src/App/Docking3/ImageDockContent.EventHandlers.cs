/*
 * Handles keyboard, drag-and-drop, scroll, activation, mouse and close events for a docked image
 * document. Ctrl+Shift chords and Ctrl+D call selection helpers that edit the ActiveTool list and
 * DropTarget, then raise an image-changed notification and refresh the handles. Most handlers
 * reach the host through dockHost2 and check it for null first. Closing removes this content from
 * the host, shows a neighbouring image document and disposes this one, then cleans up the labelled
 * file by extension. The static constructor reads settings once into shared static fields.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using AForge.Imaging.Filters;

using App.Docking4;
using DockingEvents;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking3
{
   public partial class ImageDockContent : DockContent, IDockContentListImageProvider
   {
      /// <summary>
      /// Runs once, before the type is first used. InitializeRuntime is called before any of the
      /// setting reads. DebugLayout is negated, so it is true whenever the stored setting differs
      /// from the compared text. The other three flags are true only on a case-insensitive match.
      /// </summary>
      static ImageDockContent()
      {
         InitializeRuntime();
         ActiveTabColor = ColorFromRgb(60, 60, 60);
         Format24Bpp = PixelFormat.Format24bppRgb;
         DebugLayout = !StringEquals(ReadSetting(DecodeString(193126)), DecodeString(124858), StringComparison.OrdinalIgnoreCase);
         verboseLogging = StringEquals(ReadSetting(DecodeString(193180)), DecodeString(124864), StringComparison.OrdinalIgnoreCase);
         EnableAnimation = StringEquals(ReadSetting(DecodeString(193234)), DecodeString(124864), StringComparison.OrdinalIgnoreCase);
         EnableCaching = StringEquals(ReadSetting(DecodeString(193288)), DecodeString(124864), StringComparison.OrdinalIgnoreCase);
         DefaultOptions = GetRootObject();
         DefaultResource = GetIcon(MainForm.IconKind.Picture);
         SyncRoot = new object();
      }

      /// <summary>
      /// Ctrl+Shift chords are tested first, so Ctrl+Shift+D resets the whole selection while
      /// Ctrl+D alone only removes the current drop target. Handled shortcuts set Handled and
      /// SuppressKeyPress so the key does not reach child controls.
      /// </summary>
      private void HandleKeyDown(object sender, KeyEventArgs e)
      {
         if (IsControlPressed(e) && IsShiftPressed(e))
         {
            if (GetKeyCode(e) == Keys.D)
            {
               ResetSelection();
               SetKeyHandled(e, true);
               SetSuppressKeyPress(e, true);
               return;
            }

            if (GetKeyCode(e) == Keys.C)
            {
               ApplyCrop(this, EventArgs.Empty);
               SetKeyHandled(e, true);
               SetSuppressKeyPress(e, true);
               return;
            }

            if (GetKeyCode(e) == Keys.R)
            {
               HandleUpdateRequest(this, EventArgs.Empty);
               SetKeyHandled(e, true);
               SetSuppressKeyPress(e, true);
               return;
            }
         }

         if (GetKeyCode(e) == Keys.D && IsControlPressed(e) && !IsShiftPressed(e))
         {
            RefreshPreview();
            SetKeyHandled(e, true);
            SetSuppressKeyPress(e, true);
            return;
         }

         // Ctrl+W needs Control as the only modifier, and it closes the form without marking the
         // key handled.
         if (GetKeyCode(e) == Keys.W && GetKeyModifiers(e) == Keys.Control)
         {
            CloseForm(this);
            return;
         }

         // Every other key except Ctrl+Tab ends here.
         if (GetKeyCode(e) != Keys.Tab || !IsControlPressed(e))
         {
            return;
         }

         // The direction is backward if Shift is set either in the event or in the live modifier
         // state.
         bool backward = IsShiftPressed(e) || (GetCurrentModifiers() & Keys.Shift) == Keys.Shift;

         // The key is consumed only when the host reports success; otherwise Ctrl+Tab keeps its
         // normal processing.
         if (dockHost2 != null && ConfirmContent(dockHost2, this, backward))
         {
            SetKeyHandled(e, true);
            SetSuppressKeyPress(e, true);
         }
      }

      /// <summary>
      /// Only file-drop payloads are accepted. Any other payload gets the None effect, so WinForms
      /// never raises HandleDragDrop for it.
      /// </summary>
      private void HandleDragEnter(object sender, DragEventArgs e)
      {
         if (HasDragFormat(GetDragData(e), DataFormats.FileDrop))
         {
            SetDragEffect(e, DragDropEffects.All);
         }
         else
         {
            SetDragEffect(e, DragDropEffects.None);
         }
      }

      private void HandleDragDrop(object sender, DragEventArgs e)
      {
         // This document is activated before the drop is forwarded, so the host handles the drop
         // with this content active.
         ActivateDockContent(this);
         HandleDrop(dockHost2, sender, e);
      }

      private void HandleScroll(object sender, ScrollEventArgs e)
      {
         // While isHeaderVisible is set, scroll events are ignored completely.
         if (isHeaderVisible)
         {
            return;
         }

         // In this mode the new scroll value moves a computed origin applied through
         // ApplyLocation, not the form's auto-scroll position.
         if (isAutoHide)
         {
            Point location = ComputeOrigin();

            if (GetScrollOrientation(e) == ScrollOrientation.HorizontalScroll)
            {
               location.X = GetScrollNewValue(e);
            }
            else if (GetScrollOrientation(e) == ScrollOrientation.VerticalScroll)
            {
               location.Y = GetScrollNewValue(e);
            }

            ApplyLocation(location);
            return;
         }

         if (GetScrollOrientation(e) == ScrollOrientation.HorizontalScroll)
         {
            // AutoScrollPosition reads back negative offsets but is set with positive ones, so the
            // untouched axis is negated. For example, a read of (-40, -120) and a horizontal
            // scroll to 60 sets (60, 120).
            SetAutoScrollPosition(this, new Point(GetScrollNewValue(e), -GetAutoScrollPosition(this).Y));
         }
         else if (GetScrollOrientation(e) == ScrollOrientation.VerticalScroll)
         {
            SetAutoScrollPosition(this, new Point(-GetAutoScrollPosition(this).X, GetScrollNewValue(e)));
         }

         // Client bounds are recomputed only when a Buffer exists.
         if (Buffer != null)
         {
            UpdateClientBounds();
            IsReady2();
         }

         // A repaint is requested only when there is no Overlay.
         if (Overlay == null)
         {
            InvalidateControl(this);
         }
      }

      private void HandleActivated(object sender, EventArgs e)
      {
         ((MainForm)dockHost2).PreviewContent = this;

         // OnStateChanged is raised with (-1, -1) only when there are several layers, this content
         // is active, there are subscribers and the host reports no unsaved changes. The cast
         // above assumes dockHost2 is a MainForm.
         if (HasMultipleLayers() && IsActive2() && OnStateChanged != null && dockHost2 != null && !HasUnsavedChanges(dockHost2))
         {
            RaiseEvent(OnStateChanged, this, new PositionEventArgs(new Point(-1, -1)));
         }
      }

      /// <summary>
      /// Removes only the current DropTarget from ActiveTool. With no target it returns without
      /// raising a change.
      /// </summary>
      private void RefreshPreview()
      {
         if (DropTarget == null)
         {
            return;
         }

         RemoveFromList(ActiveTool, DropTarget);
         DropTarget = null;

         // The bitmap is dropped once no items remain.
         if (GetItemCount(ActiveTool) == 0)
         {
            Bitmap = null;
         }

         RaiseImageChanged();
         RefreshHandles();
      }

      /// <summary>
      /// Unlike RefreshPreview, this empties all of ActiveTool and raises the change even when
      /// nothing was selected.
      /// </summary>
      private void ResetSelection()
      {
         ClearList(ActiveTool);
         DropTarget = null;

         if (GetItemCount(ActiveTool) == 0)
         {
            Bitmap = null;
         }

         RaiseImageChanged();
         RefreshHandles();
      }

      /// <summary>
      /// Crops the image to DropTarget's bounds through ApplyFilter2, then clears the whole
      /// selection and passes false to UpdateDocumentStates.
      /// </summary>
      private void ApplyCrop(object sender, EventArgs e)
      {
         if (DropTarget == null)
         {
            return;
         }

         ApplyFilter2(new Crop(GetBounds(DropTarget)));
         ClearList(ActiveTool);
         DropTarget = null;
         UpdateDocumentStates(false);
         RefreshHandles();
      }

      private void HandlePreviewRefresh(object sender, EventArgs e)
      {
         RefreshPreview();
      }

      private void HandleSelectionReset(object sender, EventArgs e)
      {
         ResetSelection();
      }

      private void HandleUpdateRequest(object sender, EventArgs e)
      {
         RefreshDockLayout();
      }

      /// <summary>
      /// Enqueues this content with the host, while HandleStateChanged dequeues it; both then
      /// refresh the tooltips.
      /// </summary>
      private void HandleSettingsChanged(object sender, EventArgs e)
      {
         if (dockHost2 != null)
         {
            EnqueueContent(dockHost2, this);
         }

         RefreshTooltips();
      }

      private void HandleStateChanged(object sender, EventArgs e)
      {
         if (dockHost2 != null)
         {
            DequeueContent(dockHost2, this);
         }

         RefreshTooltips();
      }

      private void HandleDetach(object sender, EventArgs e)
      {
         if (dockHost2 != null)
         {
            ResetLayout(dockHost2);
         }
      }

      private void HandleAttach(object sender, EventArgs e)
      {
         if (dockHost2 != null)
         {
            RefreshPanes(dockHost2);
         }
      }

      /// <summary>
      /// Defers fully to the base class; shortcut handling lives in HandleKeyDown.
      /// </summary>
      protected override bool ProcessDialogKey(Keys keyData)
      {
         return base.ProcessDialogKey(keyData);
      }

      /// <summary>
      /// A left click in crop mode hit-tests the rendered item under the cursor, in image
      /// coordinates, and adds it to PreviewMask. A right click replaces ActiveTool with the
      /// PreviewMask contents and empties the mask. After either branch, and for any other button,
      /// a viewer window opens.
      /// </summary>
      private void HandleMouseDown(object sender, MouseEventArgs e)
      {
         if (GetMouseButton(e) == MouseButtons.Left)
         {
            if (CropEnabled)
            {
               Point imagePoint;
               Point screenPoint;
               ComputeImagePoint(new Point(MouseX(e), MouseY(e)), out imagePoint, out screenPoint);
               Layout2.SpatialNode node = (Layout2.SpatialNode)GetRenderedItem(ActiveTool, imagePoint.X, imagePoint.Y);

               if (node != null)
               {
                  AddToArrayList(PreviewMask, node);
               }
            }

            RaiseImageChanged();
         }
         else if (GetMouseButton(e) == MouseButtons.Right)
         {
            if (GetItemCount(PreviewMask) != 0)
            {
               ClearList(ActiveTool);

               for (int index = 0; index < GetItemCount(PreviewMask); index++)
               {
                  AddToArrayList(ActiveTool, GetItemAt(PreviewMask, index));
               }

               ClearList(PreviewMask);
            }

            RaiseImageChanged();
         }

         // These three exception types are swallowed, and the viewer falls back to SourceImage.
         // The last constructor argument tells the viewer whether it got the processed copy.
         System.Drawing.Bitmap processed = null;

         try
         {
            processed = CloneImageProcessed(true);
         }
         catch (ArgumentException)
         {
         }
         catch (InvalidOperationException)
         {
         }
         catch (ExternalException)
         {
         }

         object source = processed;

         if (processed == null)
         {
            source = SourceImage;
         }

         ImageViewer4.ImageViewerForm viewer = new ImageViewer4.ImageViewerForm((System.Drawing.Bitmap)source, (string)GetControlText(this), processed != null);
         // The viewer is placed on the same screen as this control before it is shown and focused.
         Screen screen = (Screen)GetControlScreen(this);
         MoveToScreen(viewer, screen);
         ShowControl(viewer);
         FocusControl2(viewer);
      }

      private void HandleFormClosed(object sender, FormClosedEventArgs e)
      {
         // The index and count are read before removal so the loop can search backward from the
         // closed tab's old position.
         DockPanel panel = (DockPanel)((MainForm)dockHost).dockPanel;
         int index = IndexInCollection(GetPanelContents(panel), this);
         int remaining = CollectionCount(GetPanelContents(panel));

         ((MainForm)dockHost2).DockPanes.Remove(this);
         ClearContentItem(dockHost2, this);
         SelectContent(dockHost2, this);

         // The first ImageDockContent found is shown and focused. The index clamps at 0, so
         // starting at 3 with 5 tries tests positions 2, 1, 0, 0, 0.
         while (remaining-- > 0)
         {
            index = index - 1 < 0 ? 0 : index - 1;
            ImageDockContent neighbour = GetContentAt(GetPanelContents(panel), index) as ImageDockContent;

            if ((object)neighbour != null)
            {
               ShowInPanel(neighbour, panel);
               FocusControl2(neighbour);
               break;
            }
         }

         // Disposal comes before the file cleanup, which still reads GetLabel afterwards.
         DisposeComponent(this, true);

         // The cleanup depends on the label's lowercased extension. One extension persists
         // Options.Model to that path, and three others release the handle for it. Any exception
         // is swallowed so the close still finishes and garbage collection runs.
         try
         {
            if (!IsEmptyText(GetLabel()))
            {
               string extension = (string)ToLowerText(GetFileExtension(GetLabel()));

               if (TextEquals(extension, DecodeString(117392)))
               {
                  PersistValue(GetLabel(), Options.Model);
               }
               else if (TextEquals(extension, DecodeString(117404))
                  || TextEquals(extension, DecodeString(117444))
                  || TextEquals(extension, DecodeString(193114)))
               {
                  ReleaseHandle(GetLabel());
               }
            }
         }
         catch
         {
         }

         CollectGarbage();
      }

      /// <summary>
      /// Does nothing once the control is disposed or disposing; otherwise it requests a close with
      /// true.
      /// </summary>
      private void HandleResize()
      {
         if (IsControlDisposed(this) || IsControlDisposing(this))
         {
            return;
         }

         RequestClose(true);
      }

      /// <summary>
      /// Recalculates the layout, then sets a named index of 500 on the host when one is attached.
      /// </summary>
      private void ScheduleRefresh2()
      {
         RecalculateLayout();

         if (dockHost2 != null)
         {
            SetNamedIndex(dockHost2, DecodeString(193340), 500);
         }
      }

      /// <summary>
      /// isInitialized is always cleared, but the rest runs only while IsAutoHideActive is set. The
      /// locked and pending values are saved before being reset so ArrangeDocuments receives the
      /// earlier state.
      /// </summary>
      private void ResetFlags()
      {
         isInitialized = false;

         if (!IsAutoHideActive)
         {
            return;
         }

         bool locked = IsLocked2;
         bool layoutPending = isLayoutPending;
         IsAutoHideActive = false;
         IsLocked2 = false;
         isLayoutPending = false;
         ArrangeDocuments(locked, layoutPending);
      }

      /// <summary>
      /// These helpers take plain objects and cast them, so a wrong type throws
      /// InvalidCastException. CreateParams is a reference type, so setting Style writes into the
      /// instance that was passed in.
      /// </summary>
      internal static object GetFormCreateParams(object form)
      {
         return ((ImageDockContent)form).CreateParams;
      }

      internal static int GetCreateParamsStyle(object createParams)
      {
         return ((CreateParams)createParams).Style;
      }

      internal static void SetCreateParamsStyle(object createParams, int style)
      {
         ((CreateParams)createParams).Style = style;
      }
   }
}
