namespace Print2Fax.ViewModels
{
    using Prism.Mvvm;

    /// <summary>
    /// The Settings window's view model.
    /// </summary>
    public class SettingsViewModel : BindableBase
    {
    }
}
