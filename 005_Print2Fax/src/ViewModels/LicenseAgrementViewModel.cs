/*
 * Shows the license agreement, stored as an HTML resource embedded in the assembly, in a Telerik
 * rich text box, and records whether the user accepts it. The view invokes OnLoadWindowCommand
 * with its RadRichTextBox. OnLoaded keeps that control, reads the resource through
 * GetLicenseAgreement and imports the bytes into the control as HTML. Agree sets
 * ConfigSettings.AgreeLicenseAgreement to true and closes the window, while Cancel only closes it.
 * IsAgree reads that stored flag afterwards.
 */
using log4net;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using P2FDataAccess;
using Print2Fax.Models;
using P2FModels;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.FormatProviders.Html;

namespace Print2Fax.ViewModels
{
    public class LicenseAgrementViewModel : BindableBase
    {

        #region Data Members
        /// <summary>
        /// Only OnLoaded sets this field, and LoadDocument writes into it, so the load command has
        /// to run before a document can be shown.
        /// </summary>
        private RadRichTextBox RichControl;
        private DelegateCommand<RadRichTextBox> onLoadWindowCommand;
        public DelegateCommand<Window> AgreeCommand { get; set; }
        public DelegateCommand<Window> CancelCommand { get; set; }


        private readonly IEventAggregator _eventAggregator;
        private LicenseAgreementModel licenseAgreementModel;

        #endregion

        #region Constructor
        public LicenseAgrementViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;

            AgreeCommand = new DelegateCommand<Window>(RaiseAgreeCommand);
            CancelCommand = new DelegateCommand<Window>(RaiseCancelCommand);
        }
        #endregion

        #region Events Implementation

        #region "On Load" Window Command

        /// <summary>
        /// 'On Load' Window Command
        /// On Load event of the Window. calls OnLoaded method
        /// </summary>
        public DelegateCommand<RadRichTextBox> OnLoadWindowCommand
        {

            get
            {
                // The command is built on first read and then reused, so every binding gets the
                // same command instance.
                if (onLoadWindowCommand == null)
                {
                    onLoadWindowCommand = new DelegateCommand<RadRichTextBox>(OnLoaded);
                }
                return onLoadWindowCommand;
            }

        }

        /// <summary>
        /// On Load event handler for Window
        /// </summary>
        /// <param name="bodyControl"></param>
        private void OnLoaded(RadRichTextBox bodyControl)
        {
            RichControl = bodyControl;

            LoadDocument(GetLicenseAgreement());
        }

        /// <summary>
        /// Loads the rich document from byte array
        /// </summary>
        /// <param name="document"></param>
        private void LoadDocument(byte[] document)
        {
            try
            {
                var provider = new HtmlFormatProvider();
                // Import runs before the assignment, so if it throws, the control keeps its
                // previous document. The error is shown as a message instead of reaching the view.
                RichControl.Document = provider.Import(document);
                RichControl.UpdateLayout();
            }
            catch (Exception ex)
            {
                Messages.ShowErrorMessage("Unhandled error while attempting to load document: " + ex.Message, false);
            }
          
        }

        #endregion
        private void RaiseAgreeCommand(Window win)
        {
            Agree();
            // The window closes without a DialogResult, so ShowDialog returns false for both
            // buttons. The outcome lives in ConfigSettings.AgreeLicenseAgreement.
            win.Close();
           
        }

        private void RaiseCancelCommand(Window win)
        {
            win.Close();
        }

        #endregion

        #region Properties
        public LicenseAgreementModel LicenseAgreementModel
        {
            get { return licenseAgreementModel; }
            set { SetProperty(ref licenseAgreementModel, value); }
        }

        public bool IsAgree
        {
            get { return ConfigSettings.AgreeLicenseAgreement; }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Get License Agreement
        /// </summary>
        /// <returns></returns>
        public byte[] GetLicenseAgreement()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            LicenseAgreementModel = new LicenseAgreementModel();
            try
            {
                // If the resource name does not match, GetManifestResourceStream returns null and
                // the StreamReader constructor throws. That lands in the catch below, which shows
                // the error and returns null.
                using (var stream = assembly.GetManifestResourceStream("Print2Fax.Resources.LicenseAgreement.htm"))
                { 
                    using (var sr = new StreamReader(stream))
                    {
                        // The text is also kept in LicenseAgreementModel, then turned back into
                        // bytes because LoadDocument imports from a byte array.
                        LicenseAgreementModel.LicenseAgreementContent = sr.ReadToEnd();
                        return Encoding.Default.GetBytes(LicenseAgreementModel.LicenseAgreementContent);
                    }
                }
            }
            catch (Exception error)
            {
                Messages.ShowErrorMessage(error.ToString(), false);
                return null;
            }
        }

        /// <summary>
        /// Agree Click
        /// </summary>
        public void Agree()
        {
            ConfigSettings.AgreeLicenseAgreement = true;
        }




        #endregion
    }
}
