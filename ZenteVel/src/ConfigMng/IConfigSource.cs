/*
 * Declares a lookup that returns the setting memory map for a given key.
 */
using System;
using ZenteVel.Memory;

namespace ZenteVel.ConfigMng
{
    public interface IConfigSource
    {
        ISettingMemMapSource GetMemoryMap(String Key);
    }
}
