/*
 * Command event data that adds a Cancel flag handlers can set.
 */
namespace ZenteVel.GUI
{
    public class CancelCommandEventArgs : CommandEventArgs
    {
        public bool Cancel { get; set; }
    }
}
