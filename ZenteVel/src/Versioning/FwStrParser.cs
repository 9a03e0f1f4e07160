using System;

namespace ZenteVel.Versioning
{
    /// <summary>
    /// Provides the ability to extract Firmware data from strings.
    /// </summary>
    public static class FwStrParser
    {
        /// <summary>
        /// Attempts to extract version data from an unsafe string.
        /// </summary>
        /// <param name="Untrusted">The string data to process.</param>
        /// <remarks>
        /// This method uses the parser to extract the necessary data from the string.
        /// Because of this, junk can be front or back of the string, but the version numbers are required to be in the correct place.
        /// The version must be MM.mm or MM.mm.rr.
        /// This method will only extract the first occurance found.  Essentially, it is looking for M.m@
        /// MM.mm.rr@ or MM.mm@.
        /// </remarks>
        public static FwVersion Parse(string Untrusted)
        {
            bool IsValid = true;
            string[] Split = null;

            //Verify we have a proper string.
            if (Untrusted == null)
            {
                IsValid = false;
            }

            //Verify that we have seperators to look for (eg. #.##?xx#?)
            if (IsValid)
            {
                // Any dot count other than one or two yields null, so junk text containing a dot
                // cannot be accepted.
                Split = Untrusted.Split('.');
                if (Split.Length != 2 && Split.Length != 3) IsValid = false;
            }

            int Major = 0; //Separated as we convert the major to the number based on its rear digit.
            if (IsValid)
            {
                // The major number is the run of digits at the end of the first part, so "FW
                // v12.03" gives 12; a part that ends in a non-digit gives -1.
                Major = ParseNumberFromRear(Split[0]);
                if (Major < 0 || Major > 255) IsValid = false;
            }

            int Minor = 0;  //Separated as we convert the minor to the number based on the seconds and sometimes leading digit.
            if (IsValid)
            {
                //Exception:  For some reason sometimes the firmware has a trailing character on the minor version number that is not a . but a -.
                if (Split.Length == 3)
                {
                    // With three parts the minor must be all digits, so "12.03x.04" is rejected,
                    // while a two-part string like "12.03-beta" takes its leading digits 03.
                    IsValid = int.TryParse(Split[1], out Minor);
                }
                else
                {
                    Minor = ParseNumberFromFront(Split[1]);
                    if (Minor < 0) IsValid = false;
                }

                if (IsValid && Minor > 255) IsValid = false;
            }

            //This is the only exceptional input on the string.
            int Revision = 0;
            if(IsValid && Split.Length == 3)
            {
                // The revision takes its leading digits, so "1.02.05 build" gives 5; no leading
                // digit gives -1 and invalidates the result.
                Revision = ParseNumberFromFront(Split[2]);
                if (Revision < 0 || Revision > 255) IsValid = false;
            }


            FwVersion Output = null;
            if (IsValid && Split.Length == 3)
            {
                Output = new FwVersion((byte) Major, (byte) Minor, (byte) Revision);
            }
            else if (IsValid && Split.Length == 2)
            {
                Output = new FwVersion((byte) Major, (byte) Minor);
            }
            // Returns null instead of an invalid FwVersion when anything fails, so callers must
            // check for null rather than for IsValid.
            return Output;
        }

        private static int ParseNumberFromRear(string Input)
        {
            bool IsValid = true;
            int Output = -1;
            int StopIndex = Input.Length - 1;

            //Parse this from the back....the last number, and the way back to the front.
            for (; StopIndex >= 0; StopIndex--)
            {
                if (!char.IsDigit(Input[StopIndex]))
                {
                    break;
                }
            }

            //Attempt the conversion and only update if its ok.
            if(IsValid) IsValid = int.TryParse(Input.Substring(StopIndex + 1, Input.Length - StopIndex - 1), out Output);
            
            //Overwrite the default value as we weren't able to parse anything.
            if (IsValid == false) Output = -1;

            return Output;
        }

        private static int ParseNumberFromFront(string Input)
        {
            int Output = -1;
            int StopIndex = 0;

            //Parse this from the front....the first number, and the way to the back.
            for (; StopIndex < Input.Length; StopIndex++)
            {
                if (!char.IsDigit(Input[StopIndex]))
                {
                    break;
                }
            }

            //Attempt the conversion and only update if its ok.
            if (int.TryParse(Input.Substring(0, StopIndex), out Output) == false)
            {
                Output = -1;
            }

            return Output;
        }
    }
}
