using System;

namespace ZenteVel.Package.Culture
{
   /// <summary>
   ///  <para>Single culture element</para>
   /// </summary>
   public class CultureXmlInfo
   {
      private readonly string _type;
      private readonly string _memMapKey;
      private readonly string _version;
      private readonly int _rank;

      /// <param name="type">Physical device type</param>
      /// <param name="memMapKey">Memory map key string</param>
      /// <param name="version">Version string</param>
      /// <param name="rank">Rank order. If not specified it will either be 50 or 100 depending on weather memMapkey is specified.</param>
      public CultureXmlInfo(string type, string memMapKey, string version, Nullable<int> rank)
      {
         _type = type;
         _memMapKey = memMapKey;
         _version = version;
         if ( null != rank )
         {
            _rank = (int) rank;
         }
         else
         {
            // The default rank depends only on whether a memory map key was given: 100 with a key,
            // 50 without. The shorter constructor always passes a null key.
            _rank = (null != _memMapKey) ? 100 : 50;
         }
      }

      /// <param name="type">Physical device type</param>
      /// <param name="version">Version string</param>
      /// <param name="rank">Rank order. If not specified it will either be 50 or 100 depending on weather memMapkey is specified.</param>
      public CultureXmlInfo(string type, string version, Nullable<int> rank)
         : this(type, null, version, rank)
      {}

      public string Type
      {
         get { return _type; }
      }

      public string MemMapKey
      {
         get { return _memMapKey; }
      }

      public string Version
      {
         get { return _version; }
      }

      public int Rank
      {
         get { return _rank; }
      }
   }
}
