/*
 * Abstract base for package parts: subclasses supply their content as a memory stream and set the
 * identifier exposed read-only as UniqueId.
 */
using System;
using System.IO;
using System.IO.Packaging;

namespace EvlaLinConfigurator.Library.IO
{
    public abstract class BasePart
    {
        protected String _UniqueId;

        protected BasePart()
        {
        }

        public abstract MemoryStream GetPartStream();

        public String UniqueId
        {
            get
            {
                return _UniqueId;
            }
        }
    }
}
