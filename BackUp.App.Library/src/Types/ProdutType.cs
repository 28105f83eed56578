/*
 * Defines the product kind enum with a lookup from integer ids.
 */
using System;
namespace BackUp.App.Library.Types
{
    public class ProdutType
    {
        public enum Type
        {
            Undefined = -2,
            SqlBackUp = 1,
            FileBackUp = 2,
            SqlBackUpAndFileBackUp = 3
        };

        /// <summary>
        /// Returns the member for 1, 2 or 3, and Undefined for every other id, including -2, 0 or
        /// 4. The result is therefore always one of the four named members.
        /// </summary>
        public static ProdutType.Type GetType(int id)
        {
            if (id == (int)ProdutType.Type.SqlBackUp)
                return ProdutType.Type.SqlBackUp;
            else if (id == (int)ProdutType.Type.FileBackUp)
                return ProdutType.Type.FileBackUp;
            else if (id == (int)ProdutType.Type.SqlBackUpAndFileBackUp)
                return ProdutType.Type.SqlBackUpAndFileBackUp;
            else if (id == (int)ProdutType.Type.Undefined)
                return ProdutType.Type.Undefined;
            else
                return ProdutType.Type.Undefined;
        }
    }
}
