/*
 * Edits and checks Exchange sign-in details held in an OutlookExchangeCredential that the caller
 * passes in and keeps. The constructor decrypts the stored email and password for editing.
 * ConnectCommand validates them and tries GetExchangeProvider; only on success does it encrypt the
 * edited values back into the same object, set HasConnected and close the window. The password box
 * is not bound: the view runs OnLoadWindowCommand with its RadPasswordBox, which seeds the box and
 * subscribes to its changes so Password stays current.
 */
namespace Print2Fax.ViewModels
{
    using log4net;
    using P2FDataAccess;
    using P2FModels;
    using Prism.Commands;
    using Prism.Mvvm;
    using System;
    using System.Windows;
    using System.Windows.Forms;
    using Telerik.Windows.Controls;

    public class ExchangeCredentialViewModel : BindableBase
    {
        #region Public Constructors

        /// <summary>
        /// Initializes new instance of ExchangeCredentialViewModel for the given credential
        /// </summary>
        public ExchangeCredentialViewModel(OutlookExchangeCredential Credential)
        {
            // Kept by reference, so the encrypted values written on success are seen by whoever
            // supplied the credential.
            this.OutlookExchangeCredential = Credential;

            // Decrypt here and Encrypt in RaiseConnectCommand use the same second argument. The
            // two must stay in step, or saved values cannot be read back.
            this.Email = Cryptography.Decrypt(this.OutlookExchangeCredential.Email, "cpf");
            this.Password = Cryptography.Decrypt(this.OutlookExchangeCredential.Password, "cpf");

            // Starts false; only a successful connection sets it true.
            this.HasConnected = false;

            this.ConnectCommand = new DelegateCommand<Window>(this.RaiseConnectCommand);
        }

        #endregion Public Constructors

        #region Commands

        /// <summary>
        /// Gets or sets the exchange server connect command
        /// </summary>
        public DelegateCommand<Window> ConnectCommand { get; set; }

        /// <summary>
        /// Created on first read and cached, so every later read returns the same command instance.
        /// </summary>
        public DelegateCommand<RadPasswordBox> OnLoadWindowCommand
        { get => this.onLoadWindowCommand ?? (this.onLoadWindowCommand = new DelegateCommand<RadPasswordBox>(this.OnLoaded)); }

        #endregion Commands

        #region Public Properties

        /// <summary>
        /// Set to "EmailFocus" or "PasswordFocus" by ValidationLogin to name the field that failed
        /// validation.
        /// </summary>
        public string FocusedOn
        {
            get => this.focusedOn;
            set => this.SetProperty(ref this.focusedOn, value);
        }

        /// <summary>
        /// Gets or sets the exchange connect email id.
        /// </summary>
        public string Email
        {
            get => this.email;
            set => this.SetProperty(ref this.email, value);
        }

        /// <summary>
        /// Gets or sets the exchange connect password
        /// </summary>
        public string Password
        {
            get => this.password;
            set => this.SetProperty(ref this.password, value);
        }

        /// <summary>
        /// Gets if exchange server has been connected or not
        /// </summary>
        public bool HasConnected { get; private set; }

        #endregion Public Properties

        /// <summary>
        /// Initialize Exchange Credential
        /// </summary>
        private P2FModels.OutlookExchangeCredential OutlookExchangeCredential;

        private DelegateCommand<RadPasswordBox> onLoadWindowCommand;
        private string email;
        private string password;
        private string focusedOn;

        /// <summary>
        /// Email is checked first, so when both fields are empty only the email warning shows and
        /// focus goes to email. Email rejects whitespace-only text, while the password only has to
        /// be non-empty, so a password made of spaces passes.
        /// </summary>
        private bool ValidationLogin()
        {
            if (string.IsNullOrWhiteSpace(this.Email))
            {
                log.WarnFormat("Email Id is empty");

                Messages.ShowWarningMessage("Please enter e-mail", false);
                this.FocusedOn = "EmailFocus";
                return false;
            }

            if (string.IsNullOrEmpty(this.Password))
            {
                log.WarnFormat("Password is empty");

                Messages.ShowWarningMessage("Please enter password", false);
                this.FocusedOn = "PasswordFocus";
                return false;
            }

            return true;
        }

        private void RaiseConnectCommand(Window win)
        {
            try
            {
                log.InfoFormat("Initiating the process to connect exchange server.");

                if (this.ValidationLogin())
                {
                    // The wait cursor covers only the synchronous call below; the UI thread blocks
                    // until GetExchangeProvider returns.
                    Cursor.Current = Cursors.WaitCursor;

                    bool connected = P2FDataAccessService.GetExchangeProvider(this.Email, this.Password);

                    Cursor.Current = Cursors.Default;

                    if (connected)
                    {
                        log.InfoFormat("Exchange server connected successfully.");

                        this.HasConnected = true;

                        // Written back only after a successful connection, so a failed attempt
                        // leaves the stored credential as it was.
                        this.OutlookExchangeCredential.Email = Cryptography.Encrypt(this.Email, "cpf");
                        this.OutlookExchangeCredential.Password = Cryptography.Encrypt(this.Password, "cpf");

                        win.Close();
                    }
                    else
                    {
                        log.InfoFormat("Exchange server connection failed.");

                        this.HasConnected = false;
                        Messages.ShowInformationMessage("Could not connect to exchange, either your internet is down or you have provided wrong credentials", false);
                    }
                }
            }
            catch (Exception exception)
            {
                // The cursor is reset and the user told, as when the server refuses the
                // credentials.
                Cursor.Current = Cursors.Default;
                log.Error("Unknown error while connecting to exchange server.");

                /* in case of unknown exception */
                log.Error("Error Info : ", exception);
                Messages.ShowInformationMessage("Could not connect to exchange, either your internet is down or you have provided wrong credentials", false);
            }
        }

        #region Other Methods

        /// <summary>
        /// Pushes the decrypted password into the box and subscribes to PasswordChanged. Each load
        /// adds another subscription.
        /// </summary>
        private void OnLoaded(RadPasswordBox PasswordControl)
        {
            PasswordControl.Password = this.Password;
            PasswordControl.PasswordChanged += this.PasswordControl_PasswordChanged;
        }

        private void PasswordControl_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // OriginalSource is cast, so the event must come from a RadPasswordBox. Copying its
            // text keeps Password current for ValidationLogin and the connect call.
            var txt = (RadPasswordBox)e.OriginalSource;
            this.Password = txt.Password;
        }

        #endregion Other Methods

        #region Logger

        /// <summary>
        /// The logger property
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(ExchangeCredentialViewModel));

        #endregion Logger
    }
}
