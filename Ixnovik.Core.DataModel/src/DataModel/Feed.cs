/*
 * Model of a feed entry: timestamp text, rendered content, image URL and privacy flag.
 */
namespace Ixnovik.Core.DataModel {
    using SQLite;

    public class Feed : BaseModel {
        public string Timestamp { get; set; }
        public string Rendered { get; set; }
        public string ImageUrl { get; set; }
        public bool IsPrivate { get; set; }
    }
}
