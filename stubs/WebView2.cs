// Stand-in for the Edge WebView2 control (Microsoft.Web.WebView2.WinForms.WebView2). The real control needs
// the Windows-only Edge WebView2 runtime; this one renders no page and shows the URL of its Source.
// Only the members that the kiosk form sets are here.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Label, ISupportInitialize
    {
        private Uri source;

        public WebView2()
        {
            TextAlign = ContentAlignment.MiddleCenter;
        }

        public bool AllowExternalDrop { get; set; }
        public object CreationProperties { get; set; }
        public double ZoomFactor { get; set; }

        public Color DefaultBackgroundColor
        {
            get { return BackColor; }
            set { BackColor = value; }
        }

        public Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                Text = value.ToString();
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
