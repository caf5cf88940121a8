namespace Print2Fax.Interface
{
    /// <summary>
    /// The view model that shows the login's progress.
    /// </summary>
    public interface ILoginViewModel
    {
        bool EnableBusyIndicator { get; set; }

        string BusyContent { get; set; }

        void NotifyLoginProperties();
    }
}
