using Print2Fax.Interface;

namespace Print2Fax.Models
{
    /// <summary>
    /// Plain holder for the about-box texts. It raises no change notifications, unlike the other
    /// models here.
    /// </summary>
    public class AboutModel : IAboutModel
    {
        private string copyRightLabel;
        private string productVersionLabel;

        public string CopyRightLabel
        {
            get { return copyRightLabel; }
            set { copyRightLabel = value; }
        }

        public string ProductVersionLabel
        {
            get { return productVersionLabel; }
            set { productVersionLabel = value; }
        }
    }
}
