namespace BackUp.App.DBHelper
{
    public static class Tools
    {

        /// <summary>
        /// Gönderilen parametredeki ' işaretleri kaldırıyor. (SQL Injection için önlem.)
        /// </summary>
        public static string SecureInput(string input)
        {
            // Removes every single quote and leaves all other characters as they are. A null input
            // throws.
            return input.Replace("'", "");
        }

    }
}
