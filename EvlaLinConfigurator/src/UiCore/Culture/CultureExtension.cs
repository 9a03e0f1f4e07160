using System;
using System.Windows;
using System.Windows.Markup;
using EvlaLinConfigurator.UiCore.ConfigMng;

namespace EvlaLinConfigurator.UiCore.Culture
{
    /// <summary>
    /// XAML markup extension that resolves a culture key to display text when the markup is loaded.
    /// Later culture changes do not update the value.
    /// </summary>
    public class CultureExtension : MarkupExtension
    {
        /// <summary>Custom markup extension ctor.</summary>
        public CultureExtension(string cultureKey)
        {
            CultureKey = cultureKey;
        }

        /// <summary>culture key</summary>
        public string CultureKey { get; }

        /// <summary>method for providing source values for xaml items that are using
        /// this class</summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // make certain the parameter isn't null
            if (serviceProvider == null)
            {
                throw new ArgumentNullException(nameof(serviceProvider));
            }

            // get the type of the property that this markup gets applied to
            var endPoint =
                (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            // The cast assumes the target is a dependency property; a plain CLR property gives
            // null here and the Name access below throws.
            var dp = endPoint.TargetProperty as DependencyProperty;

            // extract the user friendly name from the culture
            string value = CultureMng.Get().Factory().GetCulture().GetUserName(CultureKey);

            // return a uri if the target property is 'NavigateUri' else return a string
            if (dp!.Name == "NavigateUri")
            {
                // Hyperlink targets need a Uri object. The text must be an absolute URI, or the
                // constructor throws.
                return new Uri(value);
            }
            else
            {
                return value;
            }
        }
    }
}
