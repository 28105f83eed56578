/*
 * Notification record with a caption, contents, an owning user id and an integer status.
 */
namespace BackUp.App.Library.Domain
{
    public class Notification
    {
        public int ID { get; set; }
        public string Caption { get; set; }
        public string Contents { get; set; }
        public int UserID { get; set; }
        public int Status { get; set; }
    }
}
