
/*
 * Base for checksum setting items. Every constructed instance adds a weak reference to itself to
 * one static list shared by all subclasses, so the list tracks instances without keeping them
 * alive.
 */
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings;
using System;
using System.Collections.Generic;

namespace ZenteVel.Memory.Setting {
    public class ChecksumConfigUiItemBase : ConfigUiItem {
        //--------------------------------------------------------------
        // Constructors

        public ChecksumConfigUiItemBase() {
            _ChecksumRefs.Add(new WeakReference(this));
        }
        
        //--------------------------------------------------------------
        // Protected members

        protected static List<WeakReference> _ChecksumRefs = new List<WeakReference>(1);
    }
}
