using System.Threading;
using System.Threading.Tasks;
using IdentityModel.OidcClient.Browser;
using Print2Fax.Views;

namespace Print2Fax.Helpers
{
    /// <summary>
    /// The browser the OIDC client signs in with: the SSOLogin window and its WebView2.
    /// </summary>
    public class EmbeddedBrowserHelper : IBrowser
    {
        private readonly SSOLogin window;

        public EmbeddedBrowserHelper(SSOLogin window)
        {
            this.window = window;
        }

        public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default(CancellationToken))
        {
            window.BrowserOptions = options;
            return window.InvokeWebBrowser();
        }
    }
}
