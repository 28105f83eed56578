/*
 * Defines server status codes and a parser from loosely typed values.
 */
using Newtonsoft.Json;
using System;

namespace BackUp.App.Library.Types
{
    public class ServerStatus
    {
        public enum Type
        {
            OK = 0,
            ERROR = 2,
            OFLINE = 3,
            ONLINE = 4
        }

        // STATUS TYPE CONTROL HELPER
        public static ServerStatus.Type GetType(object typeValue)
        {
            int _type = 0;
            // The result starts as OK and changes only for 2, 3 or 4. So 1, 0, any other integer
            // and non-numeric text all return OK, whose numeric value is 0. A null typeValue
            // throws NullReferenceException when ToString is called.
            ServerStatus.Type resultType = ServerStatus.Type.OK;
            if (int.TryParse(typeValue.ToString(), out _type))
            {
                if (_type == 1)
                {
                    resultType = Type.OK;
                }
                else if (_type == 2)
                {
                    resultType = Type.ERROR;
                }
                else if (_type == 3)
                {
                    resultType = Type.OFLINE;
                }
                else if (_type == 4)
                {
                    resultType = Type.ONLINE;
                }
            }
            return resultType;
        }
    }
}
