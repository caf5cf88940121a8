using Print2Fax.Models;

namespace Print2Fax.Interface
{
    public delegate void PreferencesModelChangedEventHandler(object sender, PreferencesModelChangedEventArgs e);

    /// <summary>
    /// The user's fax preferences (PreferenceSettings).
    /// </summary>
    public interface IPreferencesModel
    {
    }
}
