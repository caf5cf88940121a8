/*
 * Wraps an Exchange service reached with an email and password as a contact provider, keeping the
 * credentials only when a connection was actually obtained.
 */
namespace DorroVo
{
    public class ExchangeContactProvider : ContactProvider
    {
        public ExchangeContactProvider(string email, string password)
        {
            UserCredential user = new UserCredential();
            user.UserName = email;
            user.Password = password;
            // Blank credentials skip the connection attempt entirely.
            if (!string.IsNullOrWhiteSpace(email) && !string.IsNullOrWhiteSpace(password))
            {
                service = ExchangeUtility.ConnectToService(user, null);
            }
            if (service != null)
            {
                EmailAddress = email;
                Password = password;
            }
        }
    }
}
