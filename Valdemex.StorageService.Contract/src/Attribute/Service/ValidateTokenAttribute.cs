/*
 * Marks a service member with the privileges allowed to use it, parsing each given string into a
 * Guid in the same order.
 */
using System;
using Valdemex.Common.Collections;

namespace Valdemex.StorageService.Contract.Attribute.Service
{
    public class ValidateTokenAttribute : System.Attribute
    {
        public ValidateTokenAttribute(params string[] listOfAllowedPrivileges)
        {
            // Throws ArgumentException when no privilege is given; a string that is not a Guid
            // makes new Guid throw FormatException.
            if (listOfAllowedPrivileges == null || listOfAllowedPrivileges.Length == 0)
            {
                throw new ArgumentException("This attribute can not be used without any permission");
            }

            ListOfAllowedPrivileges = new Guid[listOfAllowedPrivileges.Length];

            foreach (var privilege in listOfAllowedPrivileges.GetIndexedEnumerable())
            {
                ListOfAllowedPrivileges[privilege.Key] = new Guid(privilege.Value);    
            }
        }

        public Guid[] ListOfAllowedPrivileges { get; set; }
    }
}
