/*
 * Defines the user role enum and a parser from loosely typed values.
 */
using Newtonsoft.Json;
using System;

namespace BackUp.App.Library.Types
{
    public class UserType
    {
        public enum Type
        {
            Admin = 1,
            Branch = 2,
            User = 3
        };

        /// <summary>
        /// Maps 1, 2 and 3 to Admin, Branch and User. Any other integer, or non-numeric text,
        /// returns default(Type), which is the unnamed value 0. A null typeValue throws
        /// NullReferenceException.
        /// </summary>
        public static UserType.Type GetType(object typeValue)
        {
            int _type = 0;
            UserType.Type resultType = default(Type);
            if (int.TryParse(typeValue.ToString(), out _type))
            {
                if (_type == 1)
                {
                    resultType = Type.Admin;
                }
                else if (_type == 2)
                {
                    resultType = Type.Branch;
                }
                else if (_type == 3)
                {
                    resultType = Type.User;
                }
            }
            return resultType;
        }
    }
}
