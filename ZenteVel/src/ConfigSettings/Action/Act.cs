/*
 * Parses action strings and hands them to StandardActs. A plain string is the action name alone,
 * while a bracketed form carries name, operand and value.
 */
using System;
using System.Collections.Generic;
using ZenteVel.ConfigSettings.Settings;

namespace ZenteVel.ConfigSettings.Action
{
    public class Act
    {
        #region Public Static Methods

        /// <summary>
        /// Uses a non-short-circuit OR so every action runs even after one fails. Returns true if
        /// any action succeeded; an empty list gives false.
        /// </summary>
        public static bool Process(ConfigUiItem Item, List<String> Actions)
        {
            bool flag = false;
            foreach (String s in Actions)
                flag |= Process(Item, s);
            return flag;
        }

        public static bool Process(ConfigUiItem Item, String Action)
        {
            if (!Action.StartsWith("["))
                return StandardActs.Process(Item, Action, null, null);

            String[] Actions = Action.Split(new string[] { "][" }, System.StringSplitOptions.None);
            
            // Any other count of parts, such as a string with only two bracketed parts, is
            // rejected with false.
            if (Actions.Length != 3)
                return false;

            // Example: "[Value][x][42]" splits on "][" into "[Value", "x" and "42]"; trimming the
            // outer brackets gives action Value, operand x and value 42.
            return StandardActs.Process(Item, Actions[0].Substring(1), Actions[1], Actions[2].Substring(0, Actions[2].Length - 1));
        }
        #endregion
    }
}
