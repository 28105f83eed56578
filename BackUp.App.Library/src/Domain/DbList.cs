/*
 * Pairs a database name with a boolean selection flag.
 */
namespace BackUp.App.Library.Domain
{
    public class DBList
    {
        public string Name { get; set; }

        public bool isSelected { get; set; }
    }
}
