/*
 * Defines the log category enum and a parser from loosely typed values.
 */
using Newtonsoft.Json;
using System;

namespace BackUp.App.Library.Types
{
    public class LogType
    {
        public enum Type
        {
            Error = 1,
            Log = 2,
            Process = 3
        };

        /// <summary>
        /// Maps 1, 2 and 3 to their members. Any other integer, or non-numeric text, returns
        /// default(Type), which is the unnamed value 0. A null typeValue throws
        /// NullReferenceException.
        /// </summary>
        public static LogType.Type GetType(object typeValue)
        {
            int _type = 0;
            LogType.Type resultType = default(Type);
            if (int.TryParse(typeValue.ToString(), out _type))
            {
                if (_type == 1)
                {
                    resultType = Type.Error;
                }
                else if (_type == 2)
                {
                    resultType = Type.Log;
                }
                else if (_type == 3)
                {
                    resultType = Type.Process;
                }
            }
            return resultType;
        }
    }
}
