/*
 * Describes an extra information field by title, name, type, specification text and display order,
 * with declared maximum lengths on the first three.
 */
namespace Ixnovik.Core.DataModel {
    using SQLite;

    public class ExtraInfoMetadata : BaseModel {
        [MaxLength (512)]
        public string Title { get; set; }

        [MaxLength (512)]
        public string Name { get; set; }

        [MaxLength (128)]
        public string InfoType { get; set; }

        public string Specification { get; set; }

        public int DisplayOrder { get; set; }
    }
}
