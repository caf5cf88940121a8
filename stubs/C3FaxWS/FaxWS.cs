// Stand-in for the BlueRibbonIP.C3FaxWS.C3FaxWSProxy client library: the SOAP client of the fax
// web service with the calls WebServiceMessage makes, and the data classes they carry. It talks
// SOAP over HTTP to whatever Url is set (in this repository, the stand-in server in
// stubs/FaxServer). Custom headers are added to every request.
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace BlueRibbonIP.C3FaxWS.C3FaxWSProxy
{
    public interface ISendFaxEx : IDisposable
    {
        Dictionary<string, string> CustomHeaders { get; }
        int Timeout { get; set; }
        string Url { get; set; }

        void AddCustomHeader(string name, string value);

        bool SendFaxEx(string userName, string password, FaxJobRecipient[] recipients, FaxJobFile[] files, FaxJob faxJob,
            out FaxJobId[] faxJobIds, out long timeToFreePort, out WSError error);
    }

    [WebServiceBinding(Name = "C3FaxWSSoap", Namespace = FaxWS.Namespace)]
    public class FaxWS : SoapHttpClientProtocol, ISendFaxEx
    {
        public const string Namespace = "urn:C3FaxWS";

        /// <summary>
        /// The default address: the FaxWebServiceUrl application setting, read once.
        /// </summary>
        private static readonly string DefaultUrl = System.Configuration.ConfigurationManager.AppSettings["FaxWebServiceUrl"];

        public FaxWS()
        {
            if (DefaultUrl != null)
            {
                Url = DefaultUrl;
            }
        }

        public Dictionary<string, string> CustomHeaders { get; } = new Dictionary<string, string>();

        public void AddCustomHeader(string name, string value)
        {
            CustomHeaders[name] = value;
        }

        /// <summary>
        /// Every CustomHeaders entry is copied onto each outgoing request. AddCustomHeader replaces
        /// any value already stored under the same name, so each header is sent once with the last
        /// value given. The base SoapHttpClientProtocol adds no headers of its own choosing beyond
        /// the SOAP ones.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest request = base.GetWebRequest(uri);
            foreach (KeyValuePair<string, string> header in CustomHeaders)
            {
                request.Headers[header.Key] = header.Value;
            }
            return request;
        }

        [SoapDocumentMethod(Namespace + "/SendFaxEx", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
        public bool SendFaxEx(string userName, string password, FaxJobRecipient[] recipients, FaxJobFile[] files, FaxJob faxJob,
            out FaxJobId[] faxJobIds, out long timeToFreePort, out WSError error)
        {
            object[] results = Invoke("SendFaxEx", new object[] { userName, password, recipients, files, faxJob });
            faxJobIds = (FaxJobId[])results[1];
            timeToFreePort = (long)results[2];
            error = (WSError)results[3];
            return (bool)results[0];
        }

        [SoapDocumentMethod(Namespace + "/GetFaxCoverList", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
        public bool GetFaxCoverList(string userName, string password, out FaxCover[] covers, out WSError error)
        {
            object[] results = Invoke("GetFaxCoverList", new object[] { userName, password });
            covers = (FaxCover[])results[1];
            error = (WSError)results[2];
            return (bool)results[0];
        }
    }

    public class FaxJob
    {
        public string CoverName { get; set; }
        public string CoverSubject { get; set; }
        public string CoverText { get; set; }
        public string JobExpiryDate { get; set; }
        public string JobScheduleStartDate { get; set; }
        public int JobScheduleStartType { get; set; }
        public string ReferenceId { get; set; }
        public string Resolution { get; set; }
        public string SenderCompany { get; set; }
        public string SenderCSID { get; set; }
        public string SenderFax { get; set; }
        public string SenderName { get; set; }
        public string SenderPhone { get; set; }
        public string SoftwareClient { get; set; }
        public int NotifyType { get; set; }
        public string NotifyDestination { get; set; }
        public int NotifyIncludeDeliveredImage { get; set; }
        public string UserField1 { get; set; }
        public string UserField2 { get; set; }
        public string UserField3 { get; set; }
        public string UserField4 { get; set; }
        public string UserField5 { get; set; }
        public string UserField6 { get; set; }
        public string UserField7 { get; set; }
        public string UserField8 { get; set; }
        public string UserField9 { get; set; }
        public string UserField10 { get; set; }
        public string UserField11 { get; set; }
        public string UserField12 { get; set; }
    }

    public class FaxJobRecipient
    {
        public string RecipCompany { get; set; }
        public string RecipFaxNumber { get; set; }
        public string RecipName { get; set; }
        public string RecipFirstName { get; set; }
        public string RecipLastName { get; set; }
        public string RecipTitle { get; set; }
        public string RecipVoiceNumber { get; set; }
        public string RecipAddress1 { get; set; }
        public string RecipAddress2 { get; set; }
        public string RecipCity { get; set; }
        public string RecipState { get; set; }
        public string RecipZipcode { get; set; }
        public string RecipCountry { get; set; }
        public string RecipSecureCSID { get; set; }
        public string RecipField1 { get; set; }
        public string RecipField2 { get; set; }
        public string RecipField3 { get; set; }
        public string RecipField4 { get; set; }
        public string RecipField5 { get; set; }
        public string RecipField6 { get; set; }
        public string RecipField7 { get; set; }
        public string RecipField8 { get; set; }
        public string RecipField9 { get; set; }
        public string RecipField10 { get; set; }
        public string RecipField11 { get; set; }
        public string RecipField12 { get; set; }
    }

    public class FaxJobFile
    {
        public int FileIndex { get; set; }
        public int FileTypeId { get; set; }
        public byte[] FileData { get; set; }
    }

    public class FaxJobId
    {
        public string JobId { get; set; }
    }

    public class WSError
    {
        public int ErrorCode { get; set; }
        public string ErrorString { get; set; }
    }

    public class FaxCover
    {
        public int CoverId { get; set; }
        public string CoverName { get; set; }
    }
}
