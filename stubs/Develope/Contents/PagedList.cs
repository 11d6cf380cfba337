// Stand-in for the Develope CMS framework: a page of items with the paging figures.
using System.Collections.Generic;
using System.Linq;

namespace Develope.Contents
{
    public interface IPagedList
    {
        int PageIndex { get; }
        int PageSize { get; }
        int TotalCount { get; }
        int TotalPages { get; }
    }

    public class PagedList<T> : List<T>, IPagedList
    {
        public PagedList() { }

        public PagedList(IEnumerable<T> items, int pageIndex, int pageSize, int totalCount) : base(items)
        {
            PageIndex = pageIndex;
            PageSize = pageSize;
            TotalCount = totalCount;
        }

        /// <summary>Takes page <paramref name="pageIndex"/> (from 0) of the query; a page size of 0 takes all.</summary>
        public PagedList(IQueryable<T> query, int pageIndex, int pageSize)
            : this(pageSize > 0 ? query.Skip(pageIndex * pageSize).Take(pageSize).ToList() : query.ToList(), pageIndex, pageSize, query.Count())
        {
        }

        public int PageIndex { get; }
        public int PageSize { get; }
        public int TotalCount { get; }
        public int TotalPages => PageSize > 0 ? (TotalCount + PageSize - 1) / PageSize : (TotalCount > 0 ? 1 : 0);
    }
}
