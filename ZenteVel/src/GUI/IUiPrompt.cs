/*
 * Declares showing a prompt object and closing it again.
 */
namespace ZenteVel.GUI
{
    public interface IUiPrompt
    {
        void ShowPrompt(object Prompt);

        void ClosePrompt();
    }
}
