/*
 * Maps a property name string to its PropertyId.
 */
using System;

namespace ZenteVel.ConfigSettings.Evaluation
{
    public static class PropertyLib
    {
        public static PropertyId ConvertFromString(String PropertyId)
        {

            // Only four names are recognised, matched case-sensitively. Any other text, and also
            // null, yields PropertyId.None rather than throwing.
            switch (PropertyId)
            {
                case "Visibility":
                    return Evaluation.PropertyId.Standard_Visibility;

                case "Value":
                    return Evaluation.PropertyId.Standard_Value;

                case "Sender_Name":
                    return Evaluation.PropertyId.Sender_Name;

                case "Sender_YUnitType":
                    return Evaluation.PropertyId.Sender_YUnitType;
                default:
                    {
                        return Evaluation.PropertyId.None;
                    }
            }
        }
    }
}
