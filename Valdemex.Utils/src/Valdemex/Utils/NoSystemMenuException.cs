#region Using directives

using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.ComponentModel.Design;


using Microsoft.Win32;

#endregion Using directives

namespace Valdemex.Utils
{
  /// <summary>
  /// Indicates the parent form does not have a system menu.
  /// </summary>
  public class NoSystemMenuException : Exception
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="NoSystemMenuException"/> class.
    /// </summary>
    public NoSystemMenuException()
    {
    }
    #endregion Constructors
  }
}
