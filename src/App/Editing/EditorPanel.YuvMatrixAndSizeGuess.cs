/*
 * Keeps a 3x3 integer grid in fixed point scaled by 1024, copying it into and out of the
 * CaptionText spinner cells and switching those cells on or off, and guesses a frame's width and
 * height from a content's byte size. TryBrowseAndApply divides that size by a per-format factor to
 * get a pixel count. It then gathers candidate sizes from the content's own size, from the
 * ClickEventKey presets reduced by each ChangedEventKey divisor, and from five fixed aspect
 * ratios. It either applies the size PickBestFrame chooses or lets the user choose one in a
 * dialog. The chosen size goes through ApplyDimensions, which writes it to TitleLabel and then
 * validates.
 */
namespace App.Editing {
public partial class EditorPanel : System.Windows.Forms.UserControl, Contracts.ILayoutHost {
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
 private static int[,] BuildTemplate(int mode) {
  int[,] matrix=new int[3,3];
  if(mode==1) {
   SetArrayItem(matrix,0,0,1024);
   SetArrayItem(matrix,0,1,0);
   SetArrayItem(matrix,0,2,1582);
   SetArrayItem(matrix,1,0,1024);
   SetArrayItem(matrix,1,1,-188);
   SetArrayItem(matrix,1,2,-469);
   SetArrayItem(matrix,2,0,1024);
   SetArrayItem(matrix,2,1,1856);
   SetArrayItem(matrix,2,2,0);
   return matrix;
  }
  if(mode==2) {
   SetArrayItem(matrix,0,0,1024);
   SetArrayItem(matrix,0,1,0);
   SetArrayItem(matrix,0,2,1509);
   SetArrayItem(matrix,1,0,1024);
   SetArrayItem(matrix,1,1,-169);
   SetArrayItem(matrix,1,2,-585);
   SetArrayItem(matrix,2,0,1024);
   SetArrayItem(matrix,2,1,1926);
   SetArrayItem(matrix,2,2,0);
   return matrix;
  }
  SetArrayItem(matrix,0,0,1024);
  SetArrayItem(matrix,0,1,0);
  SetArrayItem(matrix,0,2,1435);
  SetArrayItem(matrix,1,0,1024);
  SetArrayItem(matrix,1,1,-352);
  SetArrayItem(matrix,1,2,-731);
  SetArrayItem(matrix,2,0,1024);
  SetArrayItem(matrix,2,1,1815);
  SetArrayItem(matrix,2,2,0);
  return matrix;
 }
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
 private void FillCells(int[,] matrix) {
  if(CaptionText==null) { return; }
  // A null or non-3x3 matrix is replaced by the default from ToGlsObject(0) before filling.
  if(matrix==null||GetArrayLength(matrix,0)!=3||GetArrayLength(matrix,1)!=3) {
   matrix=(int[,])ToGlsObject(0);
  }
  for(int index=0; index<((System.Array)CaptionText).Length; index++) {
   if(((object[])CaptionText)[index]==null) { continue; }
   int row=index/3;
   int column=index%3;
   // Each stored integer is divided by 1024 and then clamped into -8..8 before it reaches the
   // cell, so 1582 shows as 1.544921875 and -188 shows as -0.18359375. Cell index 5 maps to row 1,
   // column 2.
   decimal value=DivideAmount(ConvertIntToDecimal(GetArrayItem(matrix,row,column)),new decimal(1024));
   SetDecimalValue(((object[])CaptionText)[index],ClampDecimal(value,new decimal(-8),new decimal(8)));
  }
 }
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
 private int[,] ReadCellValues() {
  // Does the inverse of FillCells and always fills all nine slots; a null CaptionText or a missing
  // cell yields 0. A cell reading -0.1836 gives -188.0064, which rounds away from zero to -188.
  int[,] matrix=new int[3,3];
  for(int index=0; index<9; index++) {
   int row=index/3;
   int column=index%3;
   SetArrayItem(matrix,row,column,(((CaptionText==null||((object[])CaptionText)[index]==null)?0:ToInt32Value(RoundAmountMode(MultiplyDecimal(GetSpinnerValue(((object[])CaptionText)[index]),new decimal(1024)),0,System.MidpointRounding.AwayFromZero)))));
  }
  return matrix;
 }
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
 private void SetCellsEnabled(bool enabled) {
  if(CaptionText==null) { return; }
  for(int index=0; index<((System.Array)CaptionText).Length; index++) {
   if(((object[])CaptionText)[index]==null) { continue; }
   SetActivated(((object[])CaptionText)[index],enabled);
  }
  if(ToolbarItem!=null) {
   SetShown(ToolbarItem,(!enabled));
  }
 }
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
 private static bool IsSameGrid(object first,object second) {
  if(first==null) { return second==null; }
  if(second==null) { return false; }
  if(GetArrayLength(first,0)!=3||GetArrayLength(first,1)!=3||GetArrayLength(second,0)!=3||GetArrayLength(second,1)!=3) { return false; }
  for(int row=0; row<3; row++) {
   for(int column=0; column<3; column++) {
    if(GetArrayItem(first,row,column)!=GetArrayItem(second,row,column)) { return false; }
   }
  }
  return true;
 }
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
 private static double GetRatioFactor(int index) {
  switch(index) {
   case 0: return 1;
   case 1:
   case 2:
   case 3:
   case 4: return 1.5;
   case 5:
   case 6:
   case 7:
   case 8:
   case 9:
   case 10: return 2;
   case 11: return 3;
   default: return 1.5;
  }
 }
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
 private bool TryBrowseAndApply(App.Docking3.ImageDockContent content,int format,bool showDialog) {
  if(content==null) { return false; }
  long fileSize=ToGmkLong(content);
  double factor=ToGlxValue(format);
  // A size of 3,110,400 with a factor of 1.5 gives 2,073,600 pixels, which 1920x1080 divides
  // exactly as a single frame.
  if(fileSize<=0L) { return false; }
  if(factor<=0.0) { return false; }
  long pixelCount=((long)RoundValue(fileSize/factor));
  if(pixelCount<=0L) { return false; }
  App.Docking5.AnimatedImagePanel.DeviceState metrics=content.Metrics;
  int width=metrics.Width;
  int height=metrics.Height;
  bool singleFrame=IsActive(content);
  System.Collections.Generic.List<global::Rendering.FrameInfo> candidates=new System.Collections.Generic.List<global::Rendering.FrameInfo>();
  // The content's current size is tried first under its own label, and it is added only if it
  // passes the parity check and divides the pixel count.
  AddOrUpdateEntry(candidates,width,height,pixelCount,format,CastValue(GetResource(135908)),singleFrame);
  // ClickEventKey is read as rows of width and height; each row is tried at every divisor in
  // ChangedEventKey.
  int presetCount=GetArrayLength(ClickEventKey,0);
  for(int index=0; index<presetCount; index++) {
   AddScaledEntries(candidates,GetArrayItem(ClickEventKey,index,0),GetArrayItem(ClickEventKey,index,1),pixelCount,format,singleFrame);
  }
  AddStandardRatios(candidates,pixelCount,format,singleFrame);
  if(GetItemCount(candidates)==0) { return false; }
  if(!showDialog) {
   global::Rendering.FrameInfo best=PickBestFrame(candidates);
   if(best==null) { return false; }
   return ApplyDimensions(GetFrameWidth(best),GetItemHeight(best));
  }
  // The dialog is made topmost only when the owning form is topmost, so the two stay on the same
  // layer.
  ResolutionPicker.ResolutionDialog dialog=new ResolutionPicker.ResolutionDialog((string)CastValue(GetResource(135978)),candidates,width,height);
  try {
   System.Windows.Forms.Form ownerForm=(System.Windows.Forms.Form)FindParentForm(this);
   SetFormTopMost(dialog,((ownerForm!=null)&&IsFormTopMost(ownerForm)));
   if(ShowFormDialog(dialog,GetDialogOwner())!=System.Windows.Forms.DialogResult.OK) { return false; }
   if(GetOsbValue(dialog)==null) { return false; }
   return ApplyDimensions(GetFrameWidth(GetOsbValue(dialog)),GetItemHeight(GetOsbValue(dialog)));
  } finally {
   // The dialog is released on every path, including cancel, an empty selection and exceptions.
   if(dialog!=null) { ReleaseResource(dialog); }
  }
 }
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
 private System.Windows.Forms.IWin32Window GetDialogOwner() {
  if(ItemBz!=null&&IsHandleAllocated(ItemBz)) {
   return (System.Windows.Forms.IWin32Window)ItemBz;
  }
  System.Windows.Forms.Form form=((System.Windows.Forms.Form)FindParentForm(this));
  if(form!=null&&IsHandleAllocated(form)) {
   return form;
  }
  return this;
 }
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
 private static global::Rendering.FrameInfo PickBestFrame(System.Collections.Generic.List<global::Rendering.FrameInfo> frames) {
  if(frames==null||frames.Count==0) { return null; }
  if(frames.Count==1) { return frames[0]; }
  global::Rendering.FrameInfo best=null;
  double bestScore=double.MaxValue;
  for(int index=0; index<frames.Count; index++) {
   global::Rendering.FrameInfo frame=frames[index];
   if(frame==null||frame.FrameCount!=1L) { continue; }
   double score=ComputeFrameScore(frame);
   if(best==null||score<bestScore||(System.Math.Abs(score-bestScore)<0.0001D&&frame.Width>best.Width)) {
    best=frame;
    bestScore=score;
   }
  }
  return best;
 }
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
 private static double ComputeFrameScore(object frame) {
  // A width or height of zero or less scores double.MaxValue and ranks last, but it can still be
  // picked if no other entry qualifies.
  if(frame==null||GetFrameWidth(frame)<=0||GetItemHeight(frame)<=0) { return double.MaxValue; }
  return ComputeGmc(GetFrameWidth(frame),GetItemHeight(frame))+ComputeGme(GetFrameWidth(frame),GetItemHeight(frame));
 }
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
 private static double FindClosestRatio(int width,int height) {
  double ratio=((double)width)/((double)height);
  double closest=double.MaxValue;
  UpdateClosest(ref closest,ratio,4,3);
  UpdateClosest(ref closest,ratio,3,2);
  UpdateClosest(ref closest,ratio,16,9);
  UpdateClosest(ref closest,ratio,17,9);
  UpdateClosest(ref closest,ratio,1,1);
  return closest;
 }
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
 private static void UpdateClosest(ref double closest,double ratio,int numerator,int denominator) {
  double target=((double)numerator)/((double)denominator);
  // Measuring the distance as the absolute log of the quotient makes being twice and half the
  // target equally far.
  double distance=AbsValue(LogValue(ratio/target));
  if(distance<closest) {
   closest=distance;
  }
 }
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
 private static double GetTolerance(int width,int height) {
  if(width%4==0&&height%4==0) { return 0.0; }
  if(width%2!=0||height%2!=0) { return 0.01; }
  return 0.002;
 }
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
 private bool ApplyDimensions(int width,int height) {
  // isUpdating is held true while width and then height are written, and the finally block
  // restores its earlier value, even after an exception. The return value is the result of
  // ValidateEdit.
  bool wasUpdating=isUpdating;
  isUpdating=true;
  try {
   SetLevelQ(TitleLabel,ConvertIntToDecimal(width));
   SetLevelS(TitleLabel,ConvertIntToDecimal(height));
  } finally {
   isUpdating=wasUpdating;
  }
  return ValidateEdit(true);
 }
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
 private static void AddOrUpdateEntry(System.Collections.Generic.List<global::Rendering.FrameInfo> frames,int width,int height,long pixelCount,int format,object label,bool singleFrame) {
  // Size, parity for the format, and an exact division of the pixel count must all pass. With
  // singleFrame set, only a count of exactly one frame is kept, so 4,147,200 pixels at 1920x1080
  // (two frames) is dropped.
  if(frames==null||width<=0||height<=0) { return; }
  if(!CheckParity(width,format,true)||!CheckParity(height,format,false)) { return; }
  long area=((long)width*(long)height);
  if(area<=0L||pixelCount<=0L||pixelCount%area!=0L) { return; }
  long frameCount=pixelCount/area;
  if(singleFrame&&frameCount!=1L) { return; }
  // A size that is already listed never gets a second entry. Its title instead gains the new label
  // after a separator, unless the title already contains that label, compared without regard to
  // case.
  for(int index=0; index<frames.Count; index++) {
   if(frames[index].Width!=width||frames[index].Height!=height) { continue; }
   if(!string.IsNullOrEmpty((string)label)&&frames[index].GetTitle().IndexOf((string)label,System.StringComparison.OrdinalIgnoreCase)<0) {
    frames[index].SetTitle(frames[index].GetTitle()+Resources2.ResourceStrings.agwv(136032)+((string)label));
   }
   return;
  }
  System.Collections.Generic.List<global::Rendering.FrameInfo> target=frames;
  global::Rendering.FrameInfo entry=new global::Rendering.FrameInfo() {
   Width=width,
   Height=height,
   FrameCount=frameCount
  };
  entry.SetTitle((string)label);
  target.Add(entry);
 }
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
 private static void AddScaledEntries(System.Collections.Generic.List<global::Rendering.FrameInfo> frames,int width,int height,long pixelCount,int format,bool singleFrame) {
  for(int index=0; index<((System.Array)ChangedEventKey).Length; index++) {
   int divisor=((int[])ChangedEventKey)[index];
   // Both dimensions must divide evenly, so 3840x2160 with divisor 2 becomes 1920x1080, while
   // divisor 7 is skipped. Divisor 1 uses its own label, and any other divisor is formatted into
   // its label.
   if(width%divisor!=0||height%divisor!=0) { continue; }
   string label=divisor==1?ToText(Resources2.ResourceStrings.agwv(136122)):string.Format(ToText(Resources2.ResourceStrings.agwv(136040)),divisor);
   AddOrUpdateEntry(frames,width/divisor,height/divisor,pixelCount,format,label,singleFrame);
  }
 }
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
 private static void AddStandardRatios(System.Collections.Generic.List<global::Rendering.FrameInfo> frames,long pixelCount,int format,bool singleFrame) {
  // The order decides which ratio label a size shared by several ratios gets first; later ratios
  // are appended to it.
  AddEntriesForRatio(frames,pixelCount,format,4,3,singleFrame);
  AddEntriesForRatio(frames,pixelCount,format,3,2,singleFrame);
  AddEntriesForRatio(frames,pixelCount,format,16,9,singleFrame);
  AddEntriesForRatio(frames,pixelCount,format,17,9,singleFrame);
  AddEntriesForRatio(frames,pixelCount,format,1,1,singleFrame);
 }
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
 private static void AddEntriesForRatio(System.Collections.Generic.List<global::Rendering.FrameInfo> frames,long pixelCount,int format,int ratioWidth,int ratioHeight,bool singleFrame) {
  if(pixelCount<=0L||ratioWidth<=0||ratioHeight<=0) { return; }
  // For 2,073,600 pixels at 16:9 the estimate is sqrt(3,686,400) = 1920 and the margin is max(512,
  // 154) = 512, so widths 1408 to 2432 are scanned.
  double estimate=System.Math.Sqrt(((double)pixelCount)*((double)ratioWidth)/((double)ratioHeight));
  int margin=System.Math.Max(512,((int)System.Math.Round(estimate*0.08D)));
  int minWidth=System.Math.Max(1,((int)System.Math.Round(estimate))-margin);
  int maxWidth=((int)System.Math.Round(estimate))+margin;
  double targetRatio=((double)ratioWidth)/((double)ratioHeight);
  string label=string.Format(ToText(Resources2.ResourceStrings.agwv(136188)),ratioWidth,ratioHeight);
  for(int width=minWidth; width<=maxWidth; width++) {
   if(pixelCount%width!=0L) { continue; }
   long height=pixelCount/width;
   if(height<=0L||height>2147483647L) { continue; }
   double ratio=((double)width)/((double)height);
   double deviation=System.Math.Abs(System.Math.Log(ratio/targetRatio));
   // A natural-log deviation of 0.035 allows about 3.6 percent either way. 1920x1080 passes with
   // deviation 0, while 2400x864 gives about 0.446 and is rejected.
   if(deviation>0.035D) { continue; }
   AddOrUpdateEntry(frames,width,((int)height),pixelCount,format,label,singleFrame);
  }
 }
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
 private static long GetFileLength(object content) {
  // The content must be an ImageDockContent. FilePath is used if it is non-empty and exists, then
  // the first FileNames entry if it exists, and otherwise the length is 0.
  App.Docking5.AnimatedImagePanel.DeviceState metrics=((App.Docking3.ImageDockContent)content).Metrics;
  if(!IsNullOrEmptyText(metrics.FilePath)&&System.IO.File.Exists(metrics.FilePath)) { return GetFileLength2(new System.IO.FileInfo(metrics.FilePath)); }
  if(metrics.FileNames!=null&&metrics.FileNames.Length>0&&!IsNullOrEmptyText(metrics.FileNames[0])&&System.IO.File.Exists(metrics.FileNames[0])) { return GetFileLength2(new System.IO.FileInfo(metrics.FileNames[0])); }
  return 0L;
 }
}
}
