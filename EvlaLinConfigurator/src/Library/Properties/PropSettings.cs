/*
 * Holds the search contents string, set by the constructor and changeable through the property.
 */
namespace EvlaLinConfigurator.Library.Properties
{
    public class PropSettings
    {
        public PropSettings(string SearchContentsString)
        {
            SearchContents = SearchContentsString;
        }

        public string SearchContents
        {
            get;
            set;
        }
    }
}
