/*
 * Licence record with key, hardware key, owner and date fields, status and product type.
 * Licence.Control fills only licenceKey, companyName, status, hardwareKey and productType; the
 * rest keep their defaults there.
 */
using System;

namespace BackUp.App.Library.Domain.Licence
{
    public class Licence
    {
        public int id { get; set; }
        public Guid licenceKey { get; set; }
        /// <summary>
        /// After Control this holds the EncrptAES form, which callers pass back through DecriptAES.
        /// </summary>
        public string hardwareKey { get; set; }
        public int userID { get; set; }
        public DateTime beginDate { get; set; }
        public DateTime expireDate { get; set; }
        public DateTime createDate { get; set; }
        public Types.DbType.Type status { get; set; }
        public string companyName { get; set; }
        public string name { get; set; }
        public string surname { get; set; }
        public string email { get; set; }
        public DateTime lastLoginDate { get; set; }
        public BackUp.App.Library.Types.ProdutType.Type productType { get; set; }
    }
}
