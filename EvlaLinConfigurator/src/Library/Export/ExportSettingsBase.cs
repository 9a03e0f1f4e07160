/*
 * Turns a visitor walk over configuration items into one text output, with subclasses supplying
 * the group header, setting line and group end line. Group headers wait on a stack and setting
 * lines wait in a pending body until a setting is actually produced inside a group. Only then are
 * the waiting headers and body appended, so groups that yield no settings are left out entirely.
 * The index tracks nesting depth and is passed to every line builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings;

using System.Collections;

namespace EvlaLinConfigurator.Library.Export
{
    public abstract class ExportSettingsBase : IVisitConfigHost
    {
        protected bool _ExportOnlyVisible;
        private int _Index;
        protected string _FinalOutput;
        private string _strInterBody;
        /// <summary>
        /// Headers of groups started but not yet written; ToArray yields the newest first, so
        /// ProcessGroupChildren walks the array backwards to write the outermost header first.
        /// </summary>
        private Stack _groupLines = new Stack(3);     // children get added between child lines and end lines.....


        #region private... CSV

        public ExportSettingsBase(bool ExportOnlyVisibleSettings, int StartingIndex = 0)
        {
            _Index = StartingIndex;
            _ExportOnlyVisible = ExportOnlyVisibleSettings;
        }

        protected virtual string CreateGroupLine(int Index, string Name)
        {
            return null;
        }
        protected virtual string CreateSettingLine(int Index, ConfigUiItem Item)
        {
            return null;
        }
        protected virtual string CreateGroupEndLine(int Index)
        {
            return null;
        }
        
        
        /// <summary>
        /// Writes the pending headers outermost first, then the pending body, and resets both so
        /// that later settings in these groups go straight to the output.
        /// </summary>
        private void ProcessGroupChildren()
        {
            object[] objs = _groupLines.ToArray();
            for (int i = objs.Length - 1; i > -1; --i)
                _FinalOutput += objs[i];
            _FinalOutput += _strInterBody;


            _groupLines.Clear();
            _strInterBody = null;
        }
        #endregion
        #region IVisitConfigHost Members

        public virtual void VistedStarted(IConfigUiHost Host, ConfigXmlInfo ConfigInfo)
        {
            
        }
        /// <summary>
        /// Only read-write items with a user name are exported; with the visible-only option both
        /// the item and its parent must be visible. A null line from CreateSettingLine adds
        /// nothing.
        /// </summary>
        public void Visit(ConfigUiItem Item)
        {
            string str = null;
            if (Item.UserName != null && Item.RwType == RWType.ReadWrite)
            {
                if (_ExportOnlyVisible == false || (Item.IsVisible == true && Item.Parent.IsVisible == true))
                {

                    str = CreateSettingLine(_Index, Item);
                }
            }

            if (str != null)
            {
                if (_groupLines.Count == 0)
                {
                    _FinalOutput += str;
                }
                else
                {
                    _strInterBody += str;
                }                   
            }
        }
        public void GroupStarted(ConfigUiItem Item)
        {
            if (_strInterBody != null)
            {
                ProcessGroupChildren();
            }

            // The header is built with the depth before the increment, so children get depth + 1,
            // and the end line, built after the decrement in GroupEnded, gets the header's depth.
            _groupLines.Push(this.CreateGroupLine(_Index, Item.UserName));
            _Index++;
        }
        public void GroupEnded(ConfigUiItem Item)
        {
            --_Index;

            if (_strInterBody != null)
            {
                ProcessGroupChildren();
                _FinalOutput += this.CreateGroupEndLine(_Index);
            }
            else
            {
                // With no pending body, a header still on the stack means the group produced
                // nothing, so it is dropped with no end line; an empty stack means a nested group
                // already flushed the header, so only the end line is written. Trace: A starts,
                // s1, B starts (flushes A and s1), s2, B ends (writes B, s2, end B), A ends
                // (writes end A).
                if (_groupLines.Count != 0)
                {
                    _groupLines.Pop();
                }   // else, its an empty group
                else
                    _FinalOutput += this.CreateGroupEndLine(_Index);
            }
                
        }
        public virtual void VisitEnded()
        {
            
        }
        #endregion


        public string GetOutput
        {
            get { return _FinalOutput; }
        }
        
    }
}
