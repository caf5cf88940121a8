using System.Threading.Tasks;

namespace Print2Fax.Interface
{
    /// <summary>
    /// One way of signing in (user name and password, or SSO) that LoginService drives.
    /// </summary>
    public interface ILoginService
    {
        string Username { get; set; }

        string Password { get; set; }

        bool RememberLogin { get; set; }

        bool IsAutoLogin { get; set; }

        Task<bool> InitiateLogin(ILoginViewModel viewModel);

        Task<bool> ProcessLogin();

        Task<bool> ProcessAutoLogin();

        Task<bool> ValidateAccessToken(bool showExpiryPopup = true);

        Task<bool> GetNewAccessToken();

        bool LogOut();
    }
}
