extern alias kiosk;
using System;
using System.Linq;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace JalteRio.Tests
{
    public class KioskUITests
    {
        [Fact]
        public void KioskFormHandsItsUrlToTheWebView()
        {
            // The kiosk alias refers to the UI program's own AldaTra.Settings, not the client's
            // class used by the other tests.
            kiosk::AldaTra.Settings.webViewSource = "http://127.0.0.1/?tid=1";
            using (kiosk::AldaTra.UI form = new kiosk::AldaTra.UI())
            {
                form.Show();
                Assert.Equal(new Uri("http://127.0.0.1/?tid=1"), form.Controls.OfType<WebView2>().Single().Source);
            }
        }
    }
}
