using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ZenteVel.Utility
{
    /// <summary>
    /// Provides methods used to provide geo-locational support.
    /// </summary>
    public static class Location
    {
        /// <summary>
        /// Parses the Latitude and Longitude from an untrusted input.
        /// </summary>
        /// <param name="latLon">The untrusted input to process.</param>
        public static ( bool isError, double latitude, double longitude ) Parse(string latLon)
        {
            double lat = 0;
            double lon = 0;
            bool isError = true;

            //() Format the delimiter may also be a semi-colon or a whitespace.  But because we may end up with: -38.958706,-68.134375, we need to also consider the possibility
            //the comma will seperate the negative sign like: -38.958706, -68.134375.  The ability to return OK in that case is not supported.

            //() Format the Lat & Lon may be a positive number with or without a leading sign. For North and East the sign is typically omitted.
            //If the leading sign is provided with a postive value we need to remove it.
            //If the leading sign is provided with negative we need to keep it, update the delimiter correctly to be certain we have not created an invalid value, then use it.

            int positiveCount = latLon.Count(c => c == '+');
            // More than two signs of either kind, or more than two in total, means there are more
            // signs than the two values can hold.
            if (positiveCount <= 2)
            {
                int negativeCount = latLon.Count(c => c == '-');
                if (negativeCount <= 2)
                {
                    if (positiveCount + negativeCount <= 2)
                    {
                        //If it contains 2 delimiters that are not white space then we are not parsing correctly.
                        if (latLon.Count(c => c == ',') <= 1)
                        {
                            // Splits on spaces and commas, so "-38.95, -68.13" gives two tokens
                            // and "- 38.95 - 68.13" gives four.
                            List<string> latLonList = latLon.Split(new string[] { " ", "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                            if (latLonList.Count >= 2 && latLonList.Count <= 4)
                            {
                                //We can't have 3 elements without a sign being present.
                                if (latLonList.Count != 3 || positiveCount + negativeCount >= 1)
                                {
                                    //We can't have 4 elements without two signs being present.
                                    if (latLonList.Count != 4 || positiveCount + negativeCount >= 2)
                                    {
                                        //Section 4.8 requires that ++, --, and +- can not occur.
                                        //We need to check this here because it could look like "+ +-78.123" and match the other rules we have used to remove the unused plus symbol.
                                        string removeWhiteSpace = string.Join("", latLonList);
                                        // Tokens are joined without spaces, so a sign next to
                                        // another sign in any order is rejected, such as "+
                                        // +-78.1" joining to "++-78.1".
                                        if (!removeWhiteSpace.Contains("++") && !removeWhiteSpace.Contains("--") && !removeWhiteSpace.Contains("+-") && !removeWhiteSpace.Contains("-+"))
                                        {
                                            //() Remove the unused + sign.  This should be the only valid instance for a delimiter being found in the character.
                                            latLonList.RemoveAll(s => s == "+");

                                            //() If we have 4 now, we must have 2 separate -'s and we only have two values (Version 1.2 Section 2.2).
                                            //This entry is identified in both Section 5.3 and 5.4, but there is contridtion with Section 2.2.
                                            if (latLonList.Count == 4 && latLonList[0].Equals("-") && latLonList[2].Equals("-"))
                                            {
                                                //Build the +- numbers. At this point we know the string is valid (8.4), so we can add the - sign.
                                                latLonList[1] = "-" + latLonList[1];
                                                latLonList[3] = "-" + latLonList[3];

                                                //Remove the old -'s.
                                                latLonList.RemoveAt(0);
                                                // After the first removal the list is "-a", "-",
                                                // "-b", so the stray "-" is now at index 1.
                                                latLonList.RemoveAt(1);
                                            }

                                            //() If we have 3 number now, we must have 1 - sign.  If its in front we build the - along with the conditional the determines what else we should remove.
                                            else if (latLonList.Count == 3 && latLonList[0].Equals("-"))
                                            {
                                                //Build the +-, so we know the string is valid (8.2).
                                                latLonList[1] = "-" + latLonList[1];

                                                //Remove the old -'s.
                                                latLonList.RemoveAt(0);
                                            }
                                            else if (latLonList.Count == 3 && latLonList[1].Equals("-"))
                                            {
                                                //Build the -+, so we know the string is valid (8.3).
                                                latLonList[2] = "-" + latLonList[2];

                                                //Remove the old -'s.
                                                latLonList.RemoveAt(1);
                                            }

                                            //Any count other than 2 at this point is an unexpected condition, so the default values are kept.
                                            //Ok, at this point we only have the 2 required values and can attempt to process them so that we can remove the default out put values since its clearly a failure.
                                            //Sections 7.1-7.4: There isn't any provision that forces a +/- to be attached to the other value, but I'm going to need to craft it I think.
                                            if (latLonList.Count == 2 && Double.TryParse(latLonList[0], System.Globalization.NumberStyles.Any, new CultureInfo("en-US"), out double latOutput) && Double.TryParse(latLonList[1], System.Globalization.NumberStyles.Any, new CultureInfo("en-US"), out double lonOutput))
                                            {
                                                //8.7; 8.8; 8.9; 8.10: If values are outside the limits we should not remove the default values, and report the error.
                                                if (latOutput >= -89.999 && latOutput <= 89.999 && lonOutput >= -179.999 && lonOutput <= 179.999)
                                                {
                                                    lat = latOutput;
                                                    lon = lonOutput;
                                                    isError = false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return (isError, lat, lon);

        }

    }
}
