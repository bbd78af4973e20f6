// Stands in for SQLite-Net Extensions' relationship attributes (SQLiteNetExtensions.Attributes),
// which no package registry here serves. A relationship property is not a column, so each
// relationship attribute is also sqlite-net's Ignore.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>Marks the column holding the primary key of a row of ForeignType.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; private set; }
    }

    /// <summary>A related row (or rows) loaded through a foreign key instead of stored.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        protected RelationshipAttribute(string foreignKey)
        {
            ForeignKey = foreignKey;
        }

        /// <summary>Name of the foreign key property; null means the one marked [ForeignKey] to the other type.</summary>
        public string ForeignKey { get; private set; }
    }

    /// <summary>The row this one points at through its own foreign key.</summary>
    public class ManyToOneAttribute : RelationshipAttribute
    {
        public ManyToOneAttribute(string foreignKey = null) : base(foreignKey) { }
    }

    /// <summary>The rows of the list's type whose foreign key points at this one.</summary>
    public class OneToManyAttribute : RelationshipAttribute
    {
        public OneToManyAttribute(string inverseForeignKey = null) : base(inverseForeignKey) { }
    }

    /// <summary>One related row: through this row's foreign key when it has one, else through the other row's.</summary>
    public class OneToOneAttribute : RelationshipAttribute
    {
        public OneToOneAttribute(string foreignKey = null) : base(foreignKey) { }
    }
}
