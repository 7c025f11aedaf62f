namespace Docu_Generator.View {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;

    /// <summary>
    /// AboutView
    /// </summary>
    public partial class AboutView : System.Windows.Window, System.Windows.Markup.IComponentConnector {

        #line 15 "..\..\..\View\AboutView.xaml"
        internal System.Windows.Controls.RowDefinition serialRow;

        #line default

        #line 16 "..\..\..\View\AboutView.xaml"
        internal System.Windows.Controls.RowDefinition detailRow;

        #line default

        #line 50 "..\..\..\View\AboutView.xaml"
        internal System.Windows.Controls.TextBlock tbVersion;

        #line default

        #line 60 "..\..\..\View\AboutView.xaml"
        internal System.Windows.Controls.TextBox serialTB;

        #line default

        #line 71 "..\..\..\View\AboutView.xaml"
        internal System.Windows.Controls.GroupBox regInfo;

        #line default

        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Docu Generator;component/view/aboutview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\View\AboutView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.serialRow = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 2:
            this.detailRow = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 3:
            this.tbVersion = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 4:
            this.serialTB = ((System.Windows.Controls.TextBox)(target));
            return;
            case 5:
            this.regInfo = ((System.Windows.Controls.GroupBox)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
