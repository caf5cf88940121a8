/*
 * Hosts an embedded WebView2 browser for an OidcClient sign-in. InvokeWebBrowser shows this window
 * over the main window, disables the main window, navigates to BrowserOptions.StartUrl and awaits
 * a semaphore, then returns whatever _browserResult holds. A navigation whose URL begins with
 * BrowserOptions.EndUrl is cancelled, stored as a Success result and followed by closing the
 * window. Closing re-enables the main window and releases the semaphore, and the result stays
 * UserCancel if no redirect was seen. BrowserOptions must be set before InvokeWebBrowser is
 * called.
 */
namespace Print2Fax.Views
{
    using IdentityModel.OidcClient;
    using IdentityModel.OidcClient.Browser;
    using log4net;
    using Microsoft.Web.WebView2.Core;
    using P2FDataAccess;
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    public partial class SSOLogin : Window
    {
        #region Public Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SSOLogin"/> class which is one time sign-in
        /// </summary>
        public SSOLogin()
        {
            this.InitializeComponent();

            if (this.InitializeWebViewAsync() == null)
            {
                log.DebugFormat("Issue in method InitializeWebViewAsync");
            }
        }

        #endregion Public Constructor

        #region Public Fields

        public IdentityModel.OidcClient.OidcClient OidcClient;

        public IdentityModel.OidcClient.Browser.BrowserOptions BrowserOptions;

        #endregion Public Fields

        private SemaphoreSlim _semaphoreSlimSignal;
        private BrowserResult _browserResult;
        /// <summary>
        /// The folder name is appended directly to GetAccountPath()'s result, so that result must
        /// supply any trailing separator.
        /// </summary>
        private string accountPath = GlobalData.GetAccountPath() + @"Webview2UserData";

        #region Invoke web browser for SSO sign-in

        /// <summary>
        /// Invokes the web browser.
        /// </summary>
        /// <returns>Web browser result</returns>
        public async Task<BrowserResult> InvokeWebBrowser()
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", nameof(InvokeWebBrowser));

                // A fresh semaphore starting at zero with a maximum of one, so WaitAsync below
                // waits until a handler releases it.
                this._semaphoreSlimSignal = new SemaphoreSlim(0, 1);
                // Defaults to UserCancel, so closing the window before EndUrl is reached reports a
                // cancellation.
                this._browserResult = new BrowserResult
                {
                    ResultType = BrowserResultType.UserCancel
                };

                // Attached here rather than in the constructor, so the handlers act only during a
                // sign-in started by this method.
                this.webView.NavigationStarting += this.WebView_NavigationStarting;
                this.Closing += this.SSOLogin_Closing;

                // Ownership keeps the window above the main window. Because Show returns at once,
                // disabling the main window is what makes the sign-in behave modally.
                this.Owner = Application.Current.MainWindow;
                Application.Current.MainWindow.IsEnabled = false;
                this.Show();

                // Navigation starts only after the handlers are attached, so the redirect cannot
                // slip past them.
                this.webView.Source = new Uri(this.BrowserOptions.StartUrl);

                await this._semaphoreSlimSignal.WaitAsync();

                return this._browserResult;
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", nameof(InvokeWebBrowser));
            }
        }

        #endregion Invoke web browser for SSO sign-in

        #region Private Methods

        /// <summary>
        /// Initializes the web view asynchronous.
        /// </summary>
        /// <returns></returns>
        private async Task InitializeWebViewAsync()
        {
            // The user data folder has to be set before EnsureCoreWebView2Async creates the core,
            // because it cannot change afterwards.
            this.webView.CreationProperties.UserDataFolder = accountPath;

            await this.webView.EnsureCoreWebView2Async();

            this.webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            // Cookies are cleared each time the core is created, so no earlier session cookie
            // reaches the sign-in pages.
            this.webView.CoreWebView2.CookieManager.DeleteAllCookies();

            this.webView.Focusable = true;
            this.webView.Focus();
        }

        /// <summary>
        /// Occurs when [web view navigating]
        /// </summary>
        /// <param name="sender">The web view raising the event.</param>
        /// <param name="e">
        /// The <see cref="CoreWebView2NavigationStartingEventArgs"/> instance containing the event data.
        /// </param>
        private void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", nameof(WebView_NavigationStarting));

                // This is a prefix match: EndUrl followed by a query string with the sign-in
                // response matches, and any other page loads normally.
                if (this.BrowserIsNavigatingToRedirectUri(e.Uri))
                {
                    // Cancelling stops the browser from loading the redirect target. The full URL,
                    // query included, is handed back as Response.
                    e.Cancel = true;
                    log.DebugFormat("Browser navigating successful");
                    this._browserResult = new BrowserResult
                    {
                        ResultType = BrowserResultType.Success,
                        Response = e.Uri,
                    };
                    this._semaphoreSlimSignal.Release();

                    this.Close();
                }
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", nameof(WebView_NavigationStarting));
            }
        }

        /// <summary>
        /// SSOs the login closing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">
        /// The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the
        /// event data.
        /// </param>
        private void SSOLogin_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", nameof(SSOLogin_Closing));

                // Runs for every close, so the main window is re-enabled whether sign-in succeeded
                // or was cancelled.
                Application.Current.MainWindow.IsEnabled = true;
                this._semaphoreSlimSignal.Release();
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", nameof(SSOLogin_Closing));
            }
        }

        /// <summary>
        /// Browsers the is navigating to redirect uri.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <returns></returns>
        private bool BrowserIsNavigatingToRedirectUri(string uri)
        {
            return uri.StartsWith(this.BrowserOptions.EndUrl);
        }

        #endregion Private Methods

        #region Logger

        /// <summary>
        /// The logger property
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(SSOLogin));

        #endregion Logger
    }
}
