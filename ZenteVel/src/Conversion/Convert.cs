/*
 * Declares an empty class: no fields, and a constructor that does nothing.
 */
using System;

namespace ZenteVel.Conversion
{
    public class Convert
    {
        #region Constructors (1) 

        public Convert()
        {

        }

        #endregion Constructors 
    }
}
