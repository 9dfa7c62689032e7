using System.ComponentModel;
using System.Windows.Forms;

namespace CommunicationSimulator
{
    /// <summary>
    /// A tool strip button that can be data bound, as a ToolStripButton is only on newer .NET.
    /// </summary>
    public class BindableToolStripButton : ToolStripButton, IBindableComponent
    {
        private ControlBindingsCollection mDataBindings;
        private BindingContext mBindingContext;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ControlBindingsCollection DataBindings
        {
            get { return mDataBindings ?? (mDataBindings = new ControlBindingsCollection(this)); }
        }

        [Browsable(false)]
        public BindingContext BindingContext
        {
            get { return mBindingContext ?? (mBindingContext = new BindingContext()); }
            set { mBindingContext = value; }
        }
    }
}
