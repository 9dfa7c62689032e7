/*
 * A dockable window titled Web Client, with no content of its own.
 */
using WeifenLuo.WinFormsUI.Docking;

namespace WebHttpClient
{
    public class WebHttpClientDockableWindow : DockContent
    {
        public WebHttpClientDockableWindow()
        {
            Text = "Web Client";
        }
    }
}
