using System.Windows.Forms;

namespace Common_Win_UI
{
    /// <summary>
    /// Changes controls from any thread, such as the communication threads that report
    /// connection events: the change is made on the owner's thread.
    /// </summary>
    public static class ThreadHelpers
    {
        public static void EnableControl(Control owner, Control control, bool enabled)
        {
            OnOwnerThread(owner, () => control.Enabled = enabled);
        }

        public static void EnableToolStripItem(Control owner, ToolStripItem item, bool enabled)
        {
            OnOwnerThread(owner, () => item.Enabled = enabled);
        }

        /// <summary>
        /// Runs the action on the owner's thread, waiting for it.
        /// </summary>
        public static void OnOwnerThread(Control owner, MethodInvoker action)
        {
            if (owner.InvokeRequired)
            {
                owner.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
