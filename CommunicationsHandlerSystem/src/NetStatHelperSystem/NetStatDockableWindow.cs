/*
 * A dockable window titled Net Stat, with no controls of its own.
 */
using WeifenLuo.WinFormsUI.Docking;

namespace NetStatHelperSystem
{
    public class NetStatDockableWindow : DockContent
    {
        public NetStatDockableWindow()
        {
            Text = "Net Stat";
        }
    }
}
