// Stand-in for the Develope CMS framework: the base of every stored content (one table per content name).
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Develope.Contents
{
    public abstract class ContentBase
    {
        /// <summary>A new content has its UUID from the start, so what refers to it can be stored before it.</summary>
        protected ContentBase(string contentName)
        {
            ContentName = contentName;
            UUID = Guid.NewGuid().ToString();
        }

        /// <summary>The content name: rows of one name share the table [repository.name].</summary>
        [NotMapped]
        public string ContentName { get; }

        /// <summary>Where several registered classes share a content name, the highest priority is the stored one.</summary>
        [NotMapped]
        public virtual int Priority => 1;

        [Key]
        public virtual string UUID { get; set; }
        public virtual string Repository { get; set; }
        public virtual string FolderName { get; set; }
        public virtual string ParentUUID { get; set; }
        public virtual DateTime UtcCreationDate { get; set; }
        public virtual DateTime UtcLastModificationDate { get; set; }
    }

    /// <summary>A one-to-many (IsSingle = false) or many-to-one navigation over the named UUID column.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(string name) { Name = name; }
        public string Name { get; }
        public bool IsSingle { get; set; } = true;
    }

    /// <summary>Links a content to a category (tree) under a category name.</summary>
    public class ContentCategory
    {
        [Key]
        public string UUID { get; set; }
        public string ContentUUID { get; set; }
        public string CategoryUUID { get; set; }
        public string CategoryName { get; set; }
    }

}
