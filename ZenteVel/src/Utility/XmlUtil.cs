using System;
using System.Collections.Generic;
using System.Xml;

namespace ZenteVel.Utility
{
    /// <summary>
    /// Provides helpful methods for working with xml.
    /// </summary>
    public static class XmlUtil
    {
        /// <summary>
        /// Returns an enumerable of XML Reader entries for each child element matching ElementName.
        /// </summary>
        /// <param name="Reader">The Reader to scan for child elements.</param>
        /// <param name="ElementName">The element name to scan for.</param>
        public static IEnumerable<XmlReader> ElementsNamed(XmlReader Reader, string ElementName)
        {
            if (Reader == null) throw new ArgumentNullException(nameof(Reader));

            // Steps to the root element and then into its first child, so the root itself is never
            // matched.
            Reader.MoveToContent();
            Reader.Read();
            while (!Reader.EOF && Reader.ReadState == System.Xml.ReadState.Interactive)
            {
                //Look for XML start tags.
                if (Reader.NodeType == XmlNodeType.Element)
                {
                    //Process only elements matching the name above
                    if (Reader.Name.Equals(ElementName, StringComparison.InvariantCulture))
                    {
                        //We've found the element of interest, create a sub-tree and return it.
                        using (XmlReader Subtree = Reader.ReadSubtree())
                        {
                            // The caller must finish with each subtree before asking for the next
                            // one, because disposing it moves the parent reader to the element's
                            // end tag.
                            Subtree.MoveToContent();
                            yield return Subtree;
                        }
                        // Moves past the end tag that disposing the subtree left the reader on.
                        Reader.Read();
                    }
                    else
                    {
                        //We don't need to do anything, read the next elements.
                        Reader.Read();
                    }
                }
                else
                {
                    //We don't need to do anything, read the next elements.
                    Reader.Read();
                }
            }
        }

    }
}
