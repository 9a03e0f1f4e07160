/*
 * Supplies the About screen's bound values: a localized preamble looked up by key through the
 * culture manager, the executing assembly's informational version, and an empty image object.
 */
using EvlaLinConfigurator.UiCore.ConfigMng;
using System;
using System.Reflection;

namespace EvlaLinConfigurator.GUI.Manager
{
    public class AboutImage 
    {
    }

    class AboutMenu
    {

        public string VersionPreAmble 
        {
            get { return CultureMng.Get().Factory().GetCulture().GetUserName("com.ralsanix.evlalin.shell.gui.AboutVersionPreamble"); }
        }

        public string ConfigVersion
        {
            get
            {
                // Reads the informational version attribute compiled into the running assembly.
                return Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
            }
        }

        public Object VectorImage
        {
            get
            {
                // Each read returns a new AboutImage instance.
                return new AboutImage();
            }
        }
    }
}
