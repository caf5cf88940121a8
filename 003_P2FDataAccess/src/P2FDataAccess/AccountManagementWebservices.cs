/*
 * Calls three document-style SOAP operations of the account service through
 * SoapHttpClientProtocol, which serializes the request classes below and deserializes the
 * responses. Every request also carries Authentication credentials in its body, while
 * GetWebRequest adds the bearer header to each HTTP request. The response types share Success,
 * Code and Message from ResponseBase.
 */
using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace P2FDataAccess.AccountManagement
{
    /// <summary>
    /// SOAP client of the account-management web service. AccessToken, when set, is sent as a
    /// bearer Authorization header.
    /// </summary>
    [WebServiceBinding(Name = "AccountManagementWebservicesSoap", Namespace = Namespace)]
    public class AccountManagementWebservices : SoapHttpClientProtocol
    {
        /// <summary>
        /// Serves as the XML namespace of requests and responses and as the prefix of each
        /// SOAPAction, e.g. urn:AccountManagement/Authenticate.
        /// </summary>
        public const string Namespace = "urn:AccountManagement";

        public string AccessToken { get; set; }

        /// <summary>
        /// Runs for every call, so a token changed between calls applies to the next one; an empty
        /// token sends no Authorization header.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest request = base.GetWebRequest(uri);
            if (!string.IsNullOrEmpty(AccessToken))
            {
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + AccessToken;
            }
            return request;
        }

        [SoapDocumentMethod(Namespace + "/Authenticate", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
        public AuthenticateResponse Authenticate(AuthenticateRequest request)
        {
            // Invoke returns the deserialized results in order; element 0 is the response object,
            // cast to the declared type. GetUserAccount and ListCoverPages follow the same
            // pattern.
            return (AuthenticateResponse)Invoke("Authenticate", new object[] { request })[0];
        }

        [SoapDocumentMethod(Namespace + "/GetUserAccount", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
        public GetUserAccountResponse GetUserAccount(GetUserAccountRequest request)
        {
            return (GetUserAccountResponse)Invoke("GetUserAccount", new object[] { request })[0];
        }

        [SoapDocumentMethod(Namespace + "/ListCoverPages", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
        public ListCoverPagesResponse ListCoverPages(ListCoverPagesRequest request)
        {
            return (ListCoverPagesResponse)Invoke("ListCoverPages", new object[] { request })[0];
        }
    }

    /// <summary>
    /// Sent inside each request body, alongside any bearer header.
    /// </summary>
    public class Authentication
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class AuthenticateRequest
    {
        public Authentication Authentication { get; set; }
    }

    public class ResponseBase
    {
        public bool Success { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
    }

    public class AuthenticateResponse : ResponseBase
    {
        public int ID { get; set; }
    }

    public class GetUserAccountRequest
    {
        public Authentication Authentication { get; set; }
        public int CustomerId { get; set; }
    }

    public class GetUserAccountResponse : ResponseBase
    {
        public UserAccount UserAccount { get; set; }
    }

    public class UserAccount
    {
        public string DepartmentName { get; set; }
        public AccountContact Contact { get; set; }
        public OutboundDefaults OutboundDefaults { get; set; }
    }

    public class AccountContact
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FaxPhone { get; set; }
        public string VoicePhone { get; set; }
    }

    public class OutboundDefaults
    {
        /// <summary>
        /// Reuses CoverPageItem, the same shape that ListCoverPages returns in its list.
        /// </summary>
        public CoverPageItem CoverPage { get; set; }
    }

    public class ListCoverPagesRequest
    {
        public Authentication Authentication { get; set; }
        public int CustomerId { get; set; }
    }

    public class ListCoverPagesResponse : ResponseBase
    {
        public CoverPageItem[] CoverPageList { get; set; }
    }

    public class CoverPageItem
    {
        public int Id { get; set; }
        public int CoverPageId { get; set; }
        public string Name { get; set; }
        public string OwnerType { get; set; }
    }
}
