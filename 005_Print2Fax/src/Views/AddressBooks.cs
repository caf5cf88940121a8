/*
 * A child window with no content or behaviour of its own.
 */
namespace Print2Fax.Views
{
    using P2FChildWindow;

    public class AddressBooks : ChildWindow
    {
    }
}
