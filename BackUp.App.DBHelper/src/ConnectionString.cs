/*
 * Holds a connection string that DBHelper's first constructor copies into its own field.
 */
namespace BackUp.App.DBHelper
{
    public class ConnectionString
    {
        private string _Connection;
        public string Connection
        {
            get { return _Connection; }
            set { _Connection = value; }
        }
    }
}
