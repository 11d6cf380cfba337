// Stand-in for the Develope CMS framework: the content repository over SQLite (EF Core).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Develope.Contents.CMS;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Develope.Contents.CMS
{
    /// <summary>The content classes stored in the repository, registered at the start.</summary>
    public static class ContentTypes
    {
        private static readonly List<Type> types = new() { typeof(ContentCategory) };
        public static IReadOnlyList<Type> All => types;

        public static void Register(params Type[] contentTypes)
        {
            lock (types)
                foreach (var t in contentTypes)
                    if (!types.Contains(t)) types.Add(t);
        }
    }
}

namespace Develope.Contents
{
    public class RepositoryDbContext : DbContext
    {
        public static string ConnectionString { get; set; } = "Data Source=garrarex.db";

        private readonly string repositoryName;
        private readonly SqliteConnection connection;

        public RepositoryDbContext(string repositoryName = "base")
        {
            this.repositoryName = repositoryName ?? "base";
            // navigations share UUID columns across tables (ParentUUID), so SQLite does not enforce them
            connection = new SqliteConnection(new SqliteConnectionStringBuilder(ConnectionString) { ForeignKeys = false }.ToString());
            // text is ordered and compared as Czech does, case-insensitively, and lower() knows Czech letters
            connection.CreateCollation(Collation, (a, b) => czech.CompareInfo.Compare(a, b, CompareOptions.IgnoreCase));
            connection.CreateFunction("lower", (string text) => text?.ToLowerInvariant(), isDeterministic: true);
        }

        private const string Collation = "CZECH_CI";
        private static readonly CultureInfo czech = CultureInfo.GetCultureInfo("cs-CZ");

        public static RepositoryDbContext Create(string repositoryName = "base") => new RepositoryDbContext(repositoryName);

        public string RepositoryName => repositoryName;

        public DbContext DbContext => this;

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite(connection)
                .ReplaceService<IModelCacheKeyFactory, RepositoryModelCacheKeyFactory>();
        }

        public override void Dispose()
        {
            base.Dispose();
            connection.Dispose();
        }

        /// <summary>Gives a new content its UUID and dates and writes it at once.</summary>
        public T Save<T>(T content, bool withChildren = false) where T : ContentBase
        {
            var now = DateTime.UtcNow;
            var entry = Entry(content);
            if (string.IsNullOrEmpty(content.UUID))
            {
                content.UUID = Guid.NewGuid().ToString();
                content.UtcCreationDate = now;
                content.UtcLastModificationDate = now;
                Add(content);
            }
            else if (entry.State == EntityState.Detached)
            {
                content.UtcLastModificationDate = now;
                var uuid = content.UUID;
                if (content.UtcCreationDate == default) content.UtcCreationDate = now;
                if (Set<T>().AsNoTracking().Any(it => it.UUID == uuid))
                    Update(content);
                else
                    Add(content);
            }
            else
                content.UtcLastModificationDate = now;
            SaveChanges();
            return content;
        }

        public IEnumerable<TCategory> GetCategories<TContent, TCategory>(TContent content, string categoryName)
            where TContent : ContentBase where TCategory : ContentBase
        {
            var uuid = content.UUID;
            var ids = Set<ContentCategory>().Where(it => it.ContentUUID == uuid && it.CategoryName == categoryName).Select(it => it.CategoryUUID).ToList();
            return Set<TCategory>().Where(it => ids.Contains(it.UUID)).ToList();
        }

        public void AddToCategory(ContentBase content, ContentBase category, string categoryName)
        {
            if (Set<ContentCategory>().Any(it => it.ContentUUID == content.UUID && it.CategoryUUID == category.UUID && it.CategoryName == categoryName))
                return;
            Add(new ContentCategory { UUID = Guid.NewGuid().ToString(), ContentUUID = content.UUID, CategoryUUID = category.UUID, CategoryName = categoryName });
            SaveChanges();
        }

        public void RemoveFromCategory(ContentBase content, ContentBase category, string categoryName)
        {
            RemoveRange(Set<ContentCategory>().Where(it => it.ContentUUID == content.UUID && it.CategoryUUID == category.UUID && it.CategoryName == categoryName));
            SaveChanges();
        }

        /// <summary>Loads the one-to-many lists ([ForeignKey(IsSingle = false)]) of the tracked contents that the query left unloaded.</summary>
        public void LoadLists(IEnumerable<object> contents)
        {
            foreach (var content in contents)
            {
                var entry = Entry(content);
                if (entry.State == EntityState.Detached) continue;
                foreach (var list in entry.Collections.Where(it => !it.IsLoaded && it.CurrentValue == null))
                    list.Load();
            }
        }

        /// <summary>UUIDs of the contents linked to the category.</summary>
        public IQueryable<string> GetCategoryContents(string categoryUUID, string categoryName)
            => Set<ContentCategory>().Where(it => it.CategoryUUID == categoryUUID && it.CategoryName == categoryName).Select(it => it.ContentUUID);

        /// <summary>Runs raw SQL (its T-SQL isnull(a, b) as SQLite's ifnull) and maps each row.</summary>
        public List<T> GetQuery<T>(string sql, Func<DbDataReader, T> map)
        {
            sql = System.Text.RegularExpressions.Regex.Replace(sql, @"\bisnull\s*\(", "ifnull(", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var conn = Database.GetDbConnection();
            if (conn.State != System.Data.ConnectionState.Open) conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            using var reader = cmd.ExecuteReader();
            var result = new List<T>();
            while (reader.Read()) result.Add(map(reader));
            return result;
        }

        /// <summary>The next free number "prefix + 6 digits" among the values of the property.</summary>
        public string GetNextSequence<T>(string prefix, Expression<Func<T, string>> expression) where T : class
        {
            var values = Set<T>().Select(expression).ToList().Where(it => it != null && it.StartsWith(prefix));
            var max = values.Select(it => int.TryParse(it.Substring(prefix.Length), out var n) ? n : 0).DefaultIfEmpty(0).Max();
            return prefix + (max + 1).ToString("D6");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            var todo = new Queue<Type>();
            var seen = new HashSet<Type>();
            void add(Type t)
            {
                for (; t != null && t != typeof(ContentBase) && t != typeof(object); t = t.BaseType)
                    if (seen.Add(t)) todo.Enqueue(t);
            }
            foreach (var t in ContentTypes.All) add(t);

            while (todo.Count > 0)
            {
                var type = todo.Dequeue();
                var entity = modelBuilder.Entity(type);
                foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    var fk = prop.GetCustomAttribute<ForeignKeyAttribute>();
                    if (fk == null)
                    {
                        if (!isScalar(prop.PropertyType) || prop.GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.NotMappedAttribute>() != null)
                            entity.Ignore(prop.Name);
                        continue;
                    }
                    var target = fk.IsSingle ? prop.PropertyType : prop.PropertyType.GetGenericArguments()[0];
                    add(target);
                    if (fk.IsSingle)
                    {
                        // paired with the collection on the other side when that one exists
                        if (findNavigation(target, fk.Name, false, type) == null)
                            entity.HasOne(target, prop.Name).WithMany().HasForeignKey(fk.Name).HasPrincipalKey("UUID").IsRequired(false);
                    }
                    else
                    {
                        var inverse = findNavigation(target, fk.Name, true, type);
                        modelBuilder.Entity(target).HasOne(type, inverse?.Name).WithMany(prop.Name).HasForeignKey(fk.Name).HasPrincipalKey("UUID").IsRequired(false);
                    }
                }
            }

            // base and derived classes often share a short name (Product, Tree), so the full name tells the rows apart
            foreach (var et in modelBuilder.Model.GetEntityTypes().Where(it => it.BaseType != null || it.GetDirectlyDerivedTypes().Any()).ToList())
                et.SetDiscriminatorValue(et.ClrType.FullName);

            foreach (var et in modelBuilder.Model.GetEntityTypes().Where(it => it.BaseType == null).ToList())
            {
                var name = et.ClrType == typeof(ContentCategory) ? "ContentCategory" : contentName(et.ClrType);
                modelBuilder.Entity(et.ClrType).ToTable($"{repositoryName}.{name}");
            }

            foreach (var text in modelBuilder.Model.GetEntityTypes().SelectMany(it => it.GetDeclaredProperties())
                         .Where(it => it.ClrType == typeof(string) && !it.IsKey() && !it.IsForeignKey()).ToList())
                text.SetCollation(Collation);
        }

        /// <summary>Every column may be empty, as in the contents' own code (not all of it uses nullable annotations).</summary>
        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            configurationBuilder.Conventions.Remove(typeof(Microsoft.EntityFrameworkCore.Metadata.Conventions.NonNullableReferencePropertyConvention));
            configurationBuilder.Conventions.Remove(typeof(Microsoft.EntityFrameworkCore.Metadata.Conventions.NonNullableNavigationConvention));
        }

        private static PropertyInfo findNavigation(Type on, string fkName, bool single, Type other)
            => on.GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>() is { } a && a.Name == fkName && a.IsSingle == single
                && (single ? p.PropertyType.IsAssignableFrom(other) : p.PropertyType.IsGenericType && p.PropertyType.GetGenericArguments()[0].IsAssignableFrom(other)));

        private static string contentName(Type root)
        {
            var concrete = ContentTypes.All.Where(root.IsAssignableFrom).Append(root).FirstOrDefault(it => !it.IsAbstract);
            return concrete != null && Activator.CreateInstance(concrete) is ContentBase c ? c.ContentName : root.Name;
        }

        private static bool isScalar(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime)
                || t == typeof(DateTimeOffset) || t == typeof(Guid) || t == typeof(byte[]) || t == typeof(TimeSpan);
        }

        private class RepositoryModelCacheKeyFactory : IModelCacheKeyFactory
        {
            public object Create(DbContext context, bool designTime)
                => (context.GetType(), ((RepositoryDbContext)context).repositoryName, ContentTypes.All.Count, designTime);
        }
    }

    /// <summary>A query over a derived content class, seen as its base class.</summary>
    public class DescendantQueryable<TBase, TDescendant> : IQueryable<TBase>, IAsyncEnumerable<TBase> where TDescendant : TBase
    {
        private readonly IQueryable<TDescendant> source;

        public DescendantQueryable(IQueryable<TDescendant> source) { this.source = source; }

        public Type ElementType => source.ElementType;
        public Expression Expression => source.Expression;
        public IQueryProvider Provider => source.Provider;
        public IEnumerator<TBase> GetEnumerator() => source.Cast<TBase>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public async IAsyncEnumerator<TBase> GetAsyncEnumerator(System.Threading.CancellationToken cancellationToken = default)
        {
            await foreach (var item in System.Threading.Tasks.TaskAsyncEnumerableExtensions.WithCancellation((IAsyncEnumerable<TDescendant>)source, cancellationToken))
                yield return item;
        }
    }
}
