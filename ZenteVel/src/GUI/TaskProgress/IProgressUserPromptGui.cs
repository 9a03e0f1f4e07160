/*
 * Declares registering a callback that receives a bool when the prompt closes.
 */
namespace ZenteVel.GUI.TaskProgress
{
    public interface IProgressUserPromptGui
    {
        void RegisterCloseCallback(System.Action<bool> Callback);
    }
}
