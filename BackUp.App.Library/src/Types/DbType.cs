/*
 * Defines the record state enum and parses loosely typed values into it.
 */
using Newtonsoft.Json;
using System;

namespace BackUp.App.Library.Types
{
    public class DbType
    {
        public enum Type
        {
            Undefined = -2,
            Delete = -1,
            Passive = 0,
            Active = 1

        };

        /// <summary>
        /// Parses typeValue.ToString() as an integer. The values 0, 1 and -1 map directly, and any
        /// other integer, including -2 or 7, gives Undefined. Text that is not an integer gives
        /// Passive, and a null typeValue throws NullReferenceException.
        /// </summary>
        public static DbType.Type GetType(object typeValue)
        {
            int _type = 0;
            DbType.Type resultType = Type.Passive;
            if (int.TryParse(typeValue.ToString(), out _type))
            {
                if (_type == 0)
                {
                    resultType = Type.Passive;
                }
                else if (_type == 1)
                {
                    resultType = Type.Active;
                }
                else if (_type == -1)
                {
                    resultType = Type.Delete;
                }
                else
                {
                    resultType = Type.Undefined;
                }
            }
            return resultType;
        }
    }
}
