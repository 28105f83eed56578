/*
 * Maps a stored status value to Delete, Active or Passive, falling back to Passive.
 */
namespace BackUp.App.DBHelper
{
    public static class SystemDbType
    {
        public enum DbType
        {
            Delete = -1,
            Passive = 0,
            Active = 1
        }
        public static DbType GetType(object typeValue)
        {
            int iType = 0;
            DbType mDBType = DbType.Passive;
            // Non-numeric input leaves iType at 0, and any number other than -1, 0 or 1 also
            // yields Passive.
            int.TryParse(typeValue.ToString(), out iType);
            if (iType == 0)
                mDBType = DbType.Passive;
            else if (iType == 1)
                mDBType = DbType.Active;
            else if (iType == -1)
                mDBType = DbType.Delete;
            return mDBType;
        }
    }
}
