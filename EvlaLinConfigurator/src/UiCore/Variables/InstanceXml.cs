/*
 * Handles keys that carry an instance number in braces, such as "Temp{3}", and fills
 * instance-specific text into XML templates. ReplaceText reads the template's Variables section
 * into KeyVariable objects and removes that section from a copy. It then replaces each variable's
 * placeholder throughout the remaining text with that variable's value for the given instance.
 */
using ZenteVel.ConfigMng;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace EvlaLinConfigurator.UiCore.Variables
{
    public static class InstanceXml
    {
        /// <summary>
        /// Cuts at the last "{": "Temp{3}" gives "Temp", and a key without a brace is returned
        /// unchanged.
        /// </summary>
        public static string GetBaseKey(string Key)
        {
            var originalKeySplit = Key.LastIndexOf('{');
            return originalKeySplit < 0 ? Key : Key.Substring(0, originalKeySplit);
        }

        public static int GetInstanceIdOfKey(string Key)
        {
            var instanceStart = Key.LastIndexOf('{');
            // Expects exactly one character after the number: for "Temp{3}", instanceStart is 4
            // and the substring starts at 5 with length 7 - 4 - 2 = 1, giving 3. A key without a
            // brace gives -1.
            return instanceStart < 0 ? -1 : Convert.ToInt32(Key.Substring(instanceStart + 1, Key.Length - instanceStart - 2));
        }

        public static XElement ReplaceText(int Instance, XElement Xml)
        {
            var variables = GetKeyVariables(Xml);
            if (variables == null)
                return Xml;

            // The copy leaves the caller's element untouched, and removing Variables keeps the
            // definitions themselves from being rewritten. Replacements run over the whole
            // serialized text in Variable element order, so later ones also see text inserted by
            // earlier ones.
            var modifiedXml = new XElement(Xml);
            modifiedXml.Element("Variables").Remove();
            var xmlString = modifiedXml.ToString();
            foreach (var variable in variables)
                xmlString = xmlString.Replace(variable.Placeholder, variable.GetValue(Instance));

            return XElement.Parse(xmlString);
        }

        private static List<KeyVariable> GetKeyVariables(XElement KeyXml)
        {
            var returnList = new List<KeyVariable>();
            var variableList = GetVariableElements(KeyXml);

            if (variableList == null || variableList.Count == 0)
                return null;

            foreach (var current in variableList)
            {
                var type = current.GetAttribute("Type");
                switch (type)
                {
                    case "Offset":
                        // Gain defaults to 1 and Offset to 0 when the attribute is missing;
                        // Variable elements with any other Type are skipped.
                        var gain = 1;
                        var offset = 0;

                        var value = current.GetAttribute("Gain");
                        if (value != null)
                            gain = Convert.ToInt32(value);

                        value = current.GetAttribute("Offset");
                        if (value != null)
                            offset = Convert.ToInt32(value);

                        returnList.Add(new KeyVariable(current.GetAttribute("Name"), offset, gain));
                        break;

                    case "List":
                        var variables = current.GetAttribute("List");
                        returnList.Add(new KeyVariable(current.GetAttribute("Name"), new List<string>(variables.Split(','))));
                        break;
                }
            }

            return returnList;
        }

        private static List<XElement> GetVariableElements(XElement KeyXml)
        {
            if (KeyXml == null)
                return null;

            var variableXml = KeyXml.Element("Variables");
            if (variableXml == null)
                return null;

            var variables = variableXml.Elements("Variable");
            return variables?.ToList();
        }
    }
}
