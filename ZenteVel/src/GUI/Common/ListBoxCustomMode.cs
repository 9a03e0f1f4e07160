/*
 * List box selection modes, single or multiple; single is the default.
 */
namespace ZenteVel.GUI.Common
{
    public enum ListBoxCustomMode
    {
        SingleSelection,
        MultipleSelection
    }
}
