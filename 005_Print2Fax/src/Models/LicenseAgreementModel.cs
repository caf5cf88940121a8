/*
 * Holds a license agreement's file location, update date and text for data binding. Every setter
 * goes through Prism's SetProperty, which stores the value and raises PropertyChanged only when
 * the new value differs from the old one.
 */
using Prism.Mvvm;
using Print2Fax.Interface;
using System;

namespace Print2Fax.Models
{
    public class LicenseAgreementModel : BindableBase, ILicenseAgreementModel
    {
        private string fileLocation;
        private DateTime updateDate;
        private string licenseAgreementContent;

        public string FileLocation 
        {
            get { return fileLocation;  } 
            set { SetProperty(ref fileLocation, value); }
        }

        /// <summary>
        /// Exposed as UpdatedDate, though its backing field is named updateDate.
        /// </summary>
        public DateTime UpdatedDate 
        {   
            get { return updateDate; } 
            set { SetProperty(ref updateDate, value); } 
        }

        public string LicenseAgreementContent
        {
            get { return licenseAgreementContent; }
            set { SetProperty(ref licenseAgreementContent, value); }
        }
    }
}
