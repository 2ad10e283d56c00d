/*
 * Declares a single-method contract for displaying a text message.
 */
namespace LANTADEX.Classes
{
    public interface IToast
    {
        void Show(string message);
    }
}
