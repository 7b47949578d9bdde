// Stand-in for IDockContentListImageProvider of the DockPanelSuite VS2015 theme package, which is
// not served here. The image documents implement it; no code of the program calls a member of it.
namespace WeifenLuo.WinFormsUI.Docking
{
    public interface IDockContentListImageProvider
    {
    }
}
