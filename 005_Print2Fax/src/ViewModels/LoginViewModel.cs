namespace Print2Fax.ViewModels
{
    using System;
    using System.Windows;
    using System.Windows.Forms;
    using log4net;
    using P2FDataAccess;
    using P2FChildWindow;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Mvvm;
    using Print2Fax.Interface;
    using Print2Fax.Service;
    using Telerik.Windows.Controls;

    /// <summary>
    /// Login Window related properties and functions used in MVVM pattern
    /// </summary>
    public class LoginViewModel : BindableBase, ILoginViewModel
    {
        private DelegateCommand<RadPasswordBox> onLoadWindowCommand;
        private static readonly ILog log = LogManager.GetLogger(typeof(LoginViewModel));

        private readonly IEventAggregator _eventAggregator;
        SubscriptionToken subscriptionToken;

        string userName;
        string password;
        bool rememberLogin;
        private string focusedOn;
        private string busyContent;
        private bool enableBusyIndicator;

        private LoginService loginService;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginViewModel"/> class.
        /// </summary>
        public LoginViewModel()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginViewModel"/> class.
        /// </summary>
        public LoginViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            this.LoginCommand = new DelegateCommand<Window>(this.RaiseLoginCommand);            
            this.Initialize();            
            // Subscribed after Initialize, so the saved credentials are loaded before any login
            // service arrives. The token is kept so LoadLoginService can unsubscribe itself.
            subscriptionToken = _eventAggregator.GetEvent<LoginServiceEvent>().Subscribe(LoadLoginService);
        }

        #region Properties

        /// <summary>
        /// Gets or sets the login command.
        /// </summary>
        /// <value>The login command.</value>
        public DelegateCommand<Window> LoginCommand { get; set; }

        /// <summary>
        /// Gets the on load window command.
        /// </summary>
        /// <value>The on load window command.</value>
        public DelegateCommand<RadPasswordBox> OnLoadWindowCommand
        {
            get
            {
                if (this.onLoadWindowCommand == null)
                {
                    this.onLoadWindowCommand = new DelegateCommand<RadPasswordBox>(this.OnLoaded);
                }

                return this.onLoadWindowCommand;
            }
        }

        /// <summary>
        /// Gets or sets the focused on.
        /// </summary>
        /// <value>The focused on.</value>
        public string FocusedOn
        {
            get
            {
                return focusedOn;
            }
            set
            {
                this.SetProperty(ref focusedOn, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName
        {
            get
            {
                return userName;
            }
            set { this.SetProperty(ref userName, value); }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password
        {
            get
            {
                return password;
            }
            set { this.SetProperty(ref password, value); }
        }

        /// <summary>
        /// Gets or sets the remember login.
        /// </summary>
        /// <value>The remember login.</value>
        public bool RememberLogin
        {
            get { return rememberLogin; }
            set { this.SetProperty(ref rememberLogin, value); }
        }

        /// <summary>
        /// Gets a value indicating whether [display remember credentials].
        /// </summary>
        /// <value><c>true</c> if [display remember credentials]; otherwise, <c>false</c>.</value>
        public bool DisplayRememberCredentials
        {
            get { return ConfigSettings.DisplayRememberCredentials; }
        }

        /// <summary>
        /// Gets or sets Login Service object.
        /// </summary>
        /// <value>The Login Service object.</value>
        public LoginService LoginService
        {
            get { return loginService; }
            set { this.SetProperty(ref loginService, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enable busy indicator].
        /// </summary>
        /// <value><c>true</c> if [enable busy indicator]; otherwise, <c>false</c>.</value>
        public bool EnableBusyIndicator
        {
            get
            {
                return this.enableBusyIndicator;
            }
            set
            {
                this.SetProperty(ref this.enableBusyIndicator, value);
            }
        }

        /// <summary>
        /// Gets or sets the busy content.
        /// </summary>
        /// <value>The busy content.</value>
        public string BusyContent
        {
            get
            {
                return this.busyContent;
            }
            set
            {
                this.SetProperty(ref this.busyContent, value);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// This method sets the property values.
        /// </summary>
        private void Initialize()
        {
            // Values come from the saved configuration, so a remembered user sees the fields
            // pre-filled; Password may be null or empty when nothing was stored.
            RememberLogin = ConfigSettings.RememberCredentialsOnApplicationExit;
            UserName = ConfigSettings.WebServiceUsername;
            Password = ConfigSettings.WebServicePassword;
        }

        /// <summary>
        /// Notifies the login properties.
        /// </summary>
        public void NotifyLoginProperties()
        {
        }

        /// <summary>
        /// This method validates the user credentials.
        /// </summary>
        private bool ValidateCredentials()
        {
            // Cleared first so a later set to the same focus name is still a change and raises
            // PropertyChanged, letting the view move focus again.
            FocusedOn = string.Empty;

            // Username is checked before password, so only one warning is shown and focus goes to
            // the first empty field.
            if (string.IsNullOrEmpty(this.UserName))
            {
                log.WarnFormat("Username is empty.");
                Messages.ShowWarningMessage("Please enter user name", false);
                this.FocusedOn = "UserNameFocus";
                return false;
            }

            if (string.IsNullOrEmpty(this.Password))
            {
                log.WarnFormat("Password is empty.");
                Messages.ShowWarningMessage("Please enter password", false);
                this.FocusedOn = "PasswordFocus";
                return false;
            }

            return true;
        }

        private void LoadLoginService(object param)
        {
            try
            {
                LoginService = (LoginService)param;
            }
            finally
            {
                // Unsubscribing in finally makes this a one-shot handler: the first
                // LoginServiceEvent sets the service and later publishes are ignored. It still
                // unsubscribes if the cast of param throws, so a bad payload is not retried.
                _eventAggregator.GetEvent<LoginServiceEvent>().Unsubscribe(subscriptionToken);
            }
        }

        /// <summary>
        /// This method performs login actions
        /// </summary>
        /// <param name="win">Login window object.</param>
        private async void RaiseLoginCommand(Window win)
        {
            // Cursor.Current is the Windows Forms cursor and is reset in both catch and finally.
            // After the await below, finally runs on resumption, so the wait cursor stays up for
            // the whole network call.
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                log.InfoFormat("Initiating the login process.");
                this.EnableBusyIndicator = true;
                this.BusyContent = "Please Wait";

                if (this.ValidateCredentials())
                {
                    // Trimming happens only after validation, so input that is only spaces passes
                    // the empty check and is sent as an empty string. The trimmed values are also
                    // what gets saved on success.
                    this.UserName = this.UserName.Trim();
                    this.Password = this.Password.Trim();

                    // LoginService is null until LoginServiceEvent has been published; a login
                    // attempt before that throws here and is reported by the catch block below.
                    bool isLoggedIn = await this.LoginService.ProcessLogin(this.UserName, this.Password,
                                                          this.RememberLogin, this);
                    if (isLoggedIn)
                    {
                        log.InfoFormat("Logged in success fully.");
                        //Save last login user name.
                        ConfigSettings.WebServiceUsername = this.UserName;
                        // Credentials are written back only after a successful login, so a failed
                        // attempt never overwrites the saved values.
                        ConfigSettings.WebServicePassword = this.Password;

                        ConfigSettings.RememberCredentialsOnApplicationExit = RememberLogin;

                        this.EnableBusyIndicator = false;
                        // Setting DialogResult closes a window shown with ShowDialog; it is
                        // reached only after a successful login, so a failed login leaves the
                        // window open.
                        win.DialogResult = true;

                    }
                }
            }
            catch (Exception ex)
            {
                this.EnableBusyIndicator = false;
                Cursor.Current = Cursors.Default;
                log.Error("Unhandled error occurred while attempting to login", ex);
                Messages.ShowWarningMessage("Unhandled error occurred while attempting to login", false);
            }
            finally
            {
                // Runs on every path, including failed validation and a false login result, where
                // the dialog stays open for another try.
                this.EnableBusyIndicator = false;
                Cursor.Current = Cursors.Default;
            }
        }

        void OnLoaded(RadPasswordBox PasswordControl)
        {
            // The password box cannot be bound, so the saved password is pushed into the control
            // once when it loads. The handler below copies edits back, which keeps both sides in
            // step.
            PasswordControl.Password = Password;
            PasswordControl.PasswordChanged += PasswordControl_PasswordChanged;
        }

        void PasswordControl_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Casts OriginalSource rather than sender; this throws if the event was raised by
            // anything other than a RadPasswordBox.
            var senderObject = (RadPasswordBox)e.OriginalSource;
            Password = senderObject.Password;
        }
        #endregion
    }
}
