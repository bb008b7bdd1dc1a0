/*
 * Checks that the four paging HTML builders, given the same numbers, link only pages 1 to
 * pageCount, link exactly the expected span of pages, mark the current page in each builder's own
 * markup, and return an empty string when there are no records.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Cydera.Lab.Misc;
using Xunit;

namespace Cydera.Lab.Tests
{
    public class PagerTests
    {
        // 每个分页方法、它的链接公式和当前页的标记
        static readonly (Func<int, int, int, int, string, string> Pager, string Link, string Current)[] Pagers =
        {
            (DataHelper.AdminPagination, "list.aspx?t=a", "class='number current'>{0}<"),
            (DataHelper.Pagination, "list", "<strong>[{0}]</strong>"),
            (DataHelper.PaginationByMulti, "list.aspx?p=PI", "<strong>[{0}]</strong>"),
            (DataHelper.PaginationbyParam, "list.aspx?t=a", "class='number current'><strong>[{0}]</strong>"),
        };

        [Theory]
        [InlineData(300, 30, 3, 10, 1, 30)]
        [InlineData(300, 30, 15, 10, 10, 21)]
        [InlineData(1000, 53, 45, 20, 40, 53)]
        public void PagersLinkTheBlockOfTheCurrentPage(int records, int pageCount, int pageIndex, int pageSize, int low, int high)
        {
            foreach (var p in Pagers)
            {
                string html = p.Pager(records, pageCount, pageIndex, pageSize, p.Link);
                // Each href's page number is the digit run right before the closing quote; a minus
                // sign is kept, so a negative page fails the range check.
                int[] pages = Regex.Matches(html, @"href='\D*?(-?\d+)'").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
                Assert.All(pages, n => Assert.InRange(n, 1, pageCount));
                Assert.Equal(Enumerable.Range(low, high - low + 1), pages.Distinct().OrderBy(n => n));
                Assert.Contains(string.Format(p.Current, pageIndex), html);
                Assert.Equal("", p.Pager(0, 0, 1, pageSize, p.Link));
            }
        }
    }
}
