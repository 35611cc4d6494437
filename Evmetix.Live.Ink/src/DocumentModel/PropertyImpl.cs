using System.Linq;
using System.Collections.Generic;

namespace Evmetix.Live.Ink.DocumentModel
{
  /// <summary>
  /// Class containing implementation of interface IProperty. Objects of ink framework can inherit from it
  /// not to have to implement the whole interface.
  /// </summary>
  internal class PropertyImpl : IProperties
  {
    #region public methods and properties
    public Property[] Properties
    {
      get { return _Properties.ToArray(); }
      internal set { _Properties.AddRange(value); }
    }

    public object GetProperty(string propertyName)
    {
      var prop = (from pr in _Properties
                  where pr.Name == propertyName
                  select pr).FirstOrDefault();

      return prop;

    }
    #endregion

    #region private
    private List<Property> _Properties = new List<Property>();
    #endregion
  }
}
