/*
 * Decides which actions to apply to a UI item from its trigger groups. Groups are fetched by the
 * item's key. In each group the triggers are tested in document order, and the actions of the
 * first trigger whose condition holds go to Act.Process. Items implementing IEmptyAction then also
 * get to react. The return value reports whether any of these steps changed something.
 */
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Action;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.ConfigSettings.Settings;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace EvlaLinConfigurator.UiCore.Triggers
{
    public static class TriggerGroups
    {
        public static bool ProcessTriggerGroups(ISettingTriggerGroupSource source, ConfigUiHost host, ConfigUiItem item)
        {
            // Changes are OR-ed together, so a change in any group or in the empty action makes
            // the call return true; every group is still processed after a change.
            var triggerGroups = source.GetAllTriggerGroups(item.Key);
            bool changed = false;
            if (triggerGroups.Count != 0)
            {
                foreach (var tgroup in triggerGroups)
                {
                    var processedGroup = ProcessTriggerGroup(host, tgroup);
                    // A group in which no trigger matches still reaches Act.Process, with an empty
                    // list.
                    if (processedGroup != null)
                        changed |= Act.Process(item, processedGroup);
                }
            }

            // set the state of this control to default if no actions were processed in the possible empty action group.
            var actOnEmptyProp = item as IEmptyAction;
            if (actOnEmptyProp != null)
                changed |= actOnEmptyProp.EmptyAction(item.Key);

            return changed;
        }

        /// <summary>
        /// Process a TriggerGroup
        /// </summary>
        /// <returns>list of actions. If no actions, the list will be empty.</returns>
        public static List<string> ProcessTriggerGroup(IFindControl host, XElement filteredGroup)
        {
            var returnVal = new List<string>();
            // Descendants also finds Trigger elements nested below direct children; the break
            // means each group contributes the actions of at most one trigger.
            foreach (var curTrigger in GetTriggers(filteredGroup))
            {
                if (ProcessTrigger(host, curTrigger))
                {
                    returnVal.AddRange(GetActions(curTrigger));
                    break;
                }
            }
            return returnVal;
        }

        private static bool ProcessTrigger(IFindControl host, XElement trigger)
        {
            // A Condition attribute takes priority, and Condition child elements are read only
            // when it is absent, combined according to EvalType. A trigger with neither always
            // matches, so when placed last it acts as a default.
            var conditionAttribute = trigger.GetAttribute("Condition");
            if (conditionAttribute != null)
                return Eval.Attribute(host, conditionAttribute);

            if (trigger.Elements("Condition").Any())
            {
                var conditions = trigger.Elements("Condition").ToArray();
                var evalType = trigger.GetAttribute("EvalType");
                return Eval.Element(host, conditions, evalType);
            }

            return true; // trigger with no condition. Set action only.
        }

        private static List<XElement> GetTriggers(XElement triggerGroup)
        {
            return triggerGroup == null
                ? new List<XElement>()
                : new List<XElement>(triggerGroup.Descendants("Trigger"));
        }

        private static List<string> GetActions(XElement trigger)
        {
            var actions = new List<string>();
            // A Result attribute on the trigger wins; Result child elements are read only without
            // it, and children with an empty or missing Result are skipped.
            var resultAttr = trigger.GetAttribute("Result");
            if (!string.IsNullOrEmpty(resultAttr)) // Yield element result
                actions.Add(resultAttr);
            else
            {
                var results = new List<XElement>(trigger.Elements("Result"));
                if (results.Count > 0)
                {
                    for (var i = 0; i < results.Count; i++)
                    {
                        resultAttr = results[i].GetAttribute("Result");
                        if (!string.IsNullOrEmpty(resultAttr))
                           actions.Add(resultAttr);
                    }
                }
            }
            return actions;
        }
    }
}
