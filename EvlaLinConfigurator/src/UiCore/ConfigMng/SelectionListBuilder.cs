/*
 * Visitor that builds a selection-list hierarchy from a configuration's list-group store. Each
 * started group is pushed on a stack and never popped, since GroupEnded does nothing. Each visited
 * list is initialised with the key source from VisitStarted and added to the most recently started
 * group.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using EvlaLinConfigurator.UiCore.ConfigMng.Abilities;
using ZenteVel.ConfigMng;

namespace EvlaLinConfigurator.UiCore.ConfigMng
{
    public class SelectionListBuilder : IVistConfigSource
    {
        private ISettingKeySource _KeySource = null;
        private IConfigUiHostH _HostH = null;
        private Stack<SelectionListGroup> _ListHierarchy = new Stack<SelectionListGroup>(1);
        
        public SelectionListBuilder(IConfigUiHostH HostH) { _HostH = HostH; }
        
        #region IVistConfigSource Members

            /// <summary>
            /// Non-null only when exactly one group was started. Because groups are never popped,
            /// two groups make this null.
            /// </summary>
            public SelectionListGroup Tree
            {
                get
                {
                    if (_ListHierarchy.Count != 1) { return null; }
                    return _ListHierarchy.Peek();
                }
            }

            public void VisitStarted(ConfigXmlInfo ConfigInfo, ISettingDisplaySource DisplaySource, ISettingKeySource KeySource, ISettingSenderTableSource SenderTableSource)
            {
                // Stored for SelectionList.Init in Visit, so VisitStarted must come before any
                // Visit.
                _KeySource = KeySource;
            }
            
            public bool GroupStarted(string Name, string Key, XElement Element)
            {
                // Only elements named SelectionListGroup may start a group, and any other group
                // name throws.
                if (Name != nameof(SelectionListGroup))
                {
                    throw new ArgumentException($"Not a {nameof(SelectionListGroup)}.", nameof(Name));
                }
                SelectionListGroup List = new SelectionListGroup(_HostH);
                _ListHierarchy.Push(List);
                return true;
            }
            
            public void Visit(string Name, string Key, XElement Element)
            {
                if (Name != nameof(SelectionList))
                {
                    throw new ArgumentException($"Not a {nameof(SelectionListGroup)}.", nameof(Name));
                }
                SelectionList SelList = new SelectionList
                {
                    Key = Key
                };
                SelList.Init(_KeySource);
                // A Visit before any GroupStarted throws, because Peek on an empty stack throws
                // InvalidOperationException.
                _ListHierarchy.Peek().SelectionTypes.Add(SelList);
            }
            
            public void GroupEnded(string Name, string Key, XElement Element) { }
            public void VisitEnded() { }

        #endregion
    }
}
