using System;
using System.Collections.Generic;
using System.Linq;

namespace Evmetix.Live.Ink.DocumentModel
{
   /// <summary>
   /// Property of various entities. Property is a name and value pair.
   /// </summary>
   public class Property
   {
      /// <summary>
      /// Name of the property.
      /// </summary>
      public string Name { get { return _name; } internal set { _name = value; } }
      private string _name = "";

      /// <summary>
      /// Value of the property.
      /// </summary>
      public Object Value { get { return _value; } internal set { _value = value; } }
      private Object _value = "";
   }

   /// <summary>
   /// Represents a property read from an area of a PAD document. The property is a name/value pair.
   /// </summary>
   internal class PadPropertyImpl : Property
   {
      /// <summary>
      /// internal construction
      /// </summary>
      /// <param name="padProp"></param>
      internal PadPropertyImpl(nPadReader.AreaProperty padProp)
      {
         this.Name = padProp.Name;
         this.Value = padProp.Value;
      }

      /// <summary>
      /// Initialize list of InkFramework properties, from underlaying nPadReader propert(y)ies.
      /// </summary>
      /// <param name="padProperties"></param>
      /// <returns></returns>
      internal static List<Property> InitializeProperties(nPadReader.AreaProperty[] padProperties)
      {
         List<Property> retSet = new List<Property>();
         foreach (var padProp in padProperties)
         {
            retSet.Add(new PadPropertyImpl(padProp));
         }

         return retSet;
      }
   }
}
