#pragma warning disable 1591

namespace PelreNix {
    
    
    /// <summary>
    /// ScanWindow
    /// </summary>
    public partial class ScanWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        #line 66 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.TextBlock TxtModeName;
        
        #line default
        #line hidden
        
        
        #line 134 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Shapes.Ellipse ProgressRing;
        
        #line default
        #line hidden
        
        
        #line 138 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Media.RotateTransform RingRotate;
        
        #line default
        #line hidden
        
        
        #line 151 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.TextBlock TxtPercent;
        
        #line default
        #line hidden
        
        
        #line 160 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.TextBlock TxtCurrentItem;
        
        #line default
        #line hidden
        
        
        #line 175 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.Border Item1;
        
        #line default
        #line hidden
        
        
        #line 178 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.TextBlock Icon1;
        
        #line default
        #line hidden
        
        
        #line 190 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.Border Item2;
        
        #line default
        #line hidden
        
        
        #line 193 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.TextBlock Icon2;
        
        #line default
        #line hidden
        
        
        #line 205 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.Border Item3;
        
        #line default
        #line hidden
        
        
        #line 208 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.TextBlock Icon3;
        
        #line default
        #line hidden
        
        
        #line 220 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.Border Item4;
        
        #line default
        #line hidden
        
        
        #line 223 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.TextBlock Icon4;
        
        #line default
        #line hidden
        
        
        #line 235 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.Border Item5;
        
        #line default
        #line hidden
        
        
        #line 238 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.TextBlock Icon5;
        
        #line default
        #line hidden
        
        
        #line 269 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.Border Item11;
        
        #line default
        #line hidden
        
        
        #line 272 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.TextBlock Icon11;
        
        #line default
        #line hidden
        
        
        #line 281 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.TextBlock LblBenchSsd;
        
        #line default
        #line hidden
        
        
        #line 295 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.Border Item6;
        
        #line default
        #line hidden
        
        
        #line 298 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.TextBlock Icon6;
        
        #line default
        #line hidden
        
        
        #line 310 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.Border Item7;
        
        #line default
        #line hidden
        
        
        #line 313 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.TextBlock Icon7;
        
        #line default
        #line hidden
        
        
        #line 325 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.Border Item8;
        
        #line default
        #line hidden
        
        
        #line 328 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.TextBlock Icon8;
        
        #line default
        #line hidden
        
        
        #line 340 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.Border Item9;
        
        #line default
        #line hidden
        
        
        #line 343 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.TextBlock Icon9;
        
        #line default
        #line hidden
        
        
        #line 355 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.Border Item10;
        
        #line default
        #line hidden
        
        
        #line 358 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.TextBlock Icon10;
        
        #line default
        #line hidden
        
        
        #line 388 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.Border Item12;
        
        #line default
        #line hidden
        
        
        #line 391 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.TextBlock Icon12;
        
        #line default
        #line hidden
        
        
        #line 400 "..\..\..\..\..\ScanWindow.xaml"
        internal System.Windows.Controls.TextBlock LblBenchRam;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.9.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            
            #line 21 "..\..\..\..\..\ScanWindow.xaml"
            System.Windows.Application.LoadComponent(this, new System.Uri("/PelreNix;component/scanwindow.xaml", System.UriKind.Relative));

            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.9.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.TxtModeName = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 2:
            this.ProgressRing = ((System.Windows.Shapes.Ellipse)(target));
            return;
            case 3:
            this.RingRotate = ((System.Windows.Media.RotateTransform)(target));
            return;
            case 4:
            this.TxtPercent = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 5:
            this.TxtCurrentItem = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 6:
            this.Item1 = ((System.Windows.Controls.Border)(target));
            return;
            case 7:
            this.Icon1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 8:
            this.Item2 = ((System.Windows.Controls.Border)(target));
            return;
            case 9:
            this.Icon2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 10:
            this.Item3 = ((System.Windows.Controls.Border)(target));
            return;
            case 11:
            this.Icon3 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 12:
            this.Item4 = ((System.Windows.Controls.Border)(target));
            return;
            case 13:
            this.Icon4 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 14:
            this.Item5 = ((System.Windows.Controls.Border)(target));
            return;
            case 15:
            this.Icon5 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 16:
            this.Item11 = ((System.Windows.Controls.Border)(target));
            return;
            case 17:
            this.Icon11 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 18:
            this.LblBenchSsd = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 19:
            this.Item6 = ((System.Windows.Controls.Border)(target));
            return;
            case 20:
            this.Icon6 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 21:
            this.Item7 = ((System.Windows.Controls.Border)(target));
            return;
            case 22:
            this.Icon7 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 23:
            this.Item8 = ((System.Windows.Controls.Border)(target));
            return;
            case 24:
            this.Icon8 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 25:
            this.Item9 = ((System.Windows.Controls.Border)(target));
            return;
            case 26:
            this.Icon9 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 27:
            this.Item10 = ((System.Windows.Controls.Border)(target));
            return;
            case 28:
            this.Icon10 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 29:
            this.Item12 = ((System.Windows.Controls.Border)(target));
            return;
            case 30:
            this.Icon12 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 31:
            this.LblBenchRam = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
