/*
 * Connects to Office 365 through interactive sign-in and records whether the user cancelled.
 */
namespace DorroVo
{
    public class Office365ContactProvider : ContactProvider
    {
        public Office365ContactProvider(string clientId)
        {
            (service, IsCancelled) = ExchangeUtility.ConnectToService(clientId);
        }
    }
}
