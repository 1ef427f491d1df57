/*
 * Checks each Crawler step against two stub thread pages copied beside the test assembly. The
 * steps are fetching a page, cutting out its post area, splitting that area into posts, reading
 * author, date and content, finding the starter, filtering posts by author, and listing page
 * links. The fetch test serves Page1 once from a local HttpListener, then fetches the same address
 * again after the listener is gone.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace TianYaCrawler.Tests
{
    /// <summary>
    /// Crawler 各项工作的测试，读 stubs/tianya 下的替身帖子页面
    /// </summary>
    public class CrawlerTests
    {
        /// <summary>
        /// Page1 holds three posts, by 老张, 小李 and 老张, and links to two pages. Its expected values
        /// appear throughout the assertions below.
        /// </summary>
        static readonly string Page1 = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "free", "1.shtml"));
        static readonly string Page2 = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "free", "2.shtml"));
        readonly Crawler crawler = new Crawler();

        [Fact]
        public async Task Get_SourceHtml_ReturnsPageOrError()
        {
            // Binding to port 0 lets the system pick a free port. The probe is stopped at once so
            // the HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // Answers exactly one request with Page1 and closes the response. A second request
                // therefore has nothing left to serve it.
                Task serve = Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(Page1));
                    context.Response.Close();
                });
                Assert.Equal(Page1, crawler.Get_SourceHtml(url + "free/1.shtml"));
                // Waiting for the single response to finish before the using block disposes the
                // listener keeps the served page complete.
                await serve;
            }
            // The listener is disposed by now, so fetching the same address fails and the crawler
            // returns its error text.
            Assert.StartsWith("错误：", crawler.Get_SourceHtml(url + "free/1.shtml"));
        }

        [Fact]
        public void SplitHtml_KeepsPostAreaWithoutAds()
        {
            string area = crawler.SplitHtml(Page1);
            // The post area starts at the AddMyDigest span. It leaves out the author header,
            // iframes and closing div tags, but keeps the reply link text.
            Assert.StartsWith("<span id='AddMyDigest'></span>", area);
            Assert.DoesNotContain("作者：", area);
            Assert.DoesNotContain("IFRAME", area);
            Assert.DoesNotContain("</div>", area);
            Assert.Contains("回复本帖", area);
        }

        [Fact]
        public void ContentList_GivesHeadAndBodyOfEachPost()
        {
            List<String> posts = crawler.ContentList(crawler.SplitHtml(Page1));
            Assert.Equal(3, posts.Count);
            // A LastIndexOf result of 0 means the post's only <TABLE is its own head at the start.
            // No table from the next post is included.
            Assert.Equal(0, posts[1].LastIndexOf("<TABLE"));
            Assert.Contains("日期：2004-6-9 16:01:02</td></tr></table>\r\n", posts[1]);
            Assert.Contains("<p>第二楼：小李回帖。</p>", posts[1]);
            Assert.DoesNotContain("第三楼", posts[1]);
        }

        [Fact]
        public void GetDataTable_GivesRowOfEachPost()
        {
            DataTable table = crawler.GetDataTable(crawler.SplitHtml(Page1));
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal("老张", table.Rows[0]["Author"]);
            Assert.Equal("2004-6-9 15:42:26", table.Rows[0]["Date"]);
            Assert.Contains("<p>第一楼，<b>开帖</b>。</p>", (string)table.Rows[0]["Content"]);
            // Content holds only the body, with the head table removed. In this table the body's
            // HTML tags are kept.
            Assert.DoesNotContain("<TABLE", (string)table.Rows[0]["Content"]);
            Assert.Equal("小李", table.Rows[1]["Author"]);
            Assert.Equal("2004-6-10 09:15:00", table.Rows[2]["Date"]);
        }

        [Fact]
        public void ContentDataList_GivesPostsWithTagsStripped()
        {
            List<ContentData> posts = crawler.ContentDataList(crawler.SplitHtml(Page1));
            Assert.Equal(new[] { "老张", "小李", "老张" }, posts.ConvertAll(p => p.Author));
            Assert.Equal(new[] { "2004-6-9 15:42:26", "2004-6-9 16:01:02", "2004-6-10 09:15:00" }, posts.ConvertAll(p => p.Date));
            Assert.Equal(new[] { "第一楼，开帖。", "第二楼：小李回帖。", "第三楼：老张再回。" }, posts.ConvertAll(p => p.Content));
        }

        [Fact]
        public void HeadWithoutAuthorOrDateGivesEmptyAuthorAndDate()
        {
            // The head table has no 作者 or 日期 text, so author and date come back empty. The two
            // trailing empty tables produce no post of their own.
            string html = "<TABLE><tr><td>楼主</td></tr></table>正文<TABLE></table><TABLE></table>";
            List<ContentData> posts = crawler.ContentDataList(html);
            Assert.Equal("", Assert.Single(posts).Author);
            Assert.Equal("", posts[0].Date);
            Assert.Equal("正文", posts[0].Content);
            DataTable table = crawler.GetDataTable(html);
            Assert.Equal(1, table.Rows.Count);
            Assert.Equal("", table.Rows[0]["Author"]);
            Assert.Equal("", table.Rows[0]["Date"]);
            Assert.Equal("正文", table.Rows[0]["Content"]);
        }

        [Fact]
        public void GetAuthor_FindsStarterOrEmpty()
        {
            Assert.Equal("老张", crawler.GetAuthor(Page2));
            // The narrowed area has no author header, so asking it for the starter gives an empty
            // string.
            Assert.Equal("", crawler.GetAuthor(crawler.SplitHtml(Page1)));
        }

        [Fact]
        public void GetAuthorsContent_KeepsOnlyThatAuthorsPosts()
        {
            // With no author given, the starter 老张 is used, so posts one and three are kept. The
            // result is wrapped in an html body.
            string starter = crawler.GetAuthorsContent(Page1);
            Assert.StartsWith("<Html><body>", starter);
            Assert.EndsWith("</body></html>", starter);
            Assert.Contains("第一楼", starter);
            Assert.Contains("第三楼", starter);
            Assert.DoesNotContain("第二楼", starter);
            string named = crawler.GetAuthorsContent(Page1, "小李");
            Assert.Contains("第二楼", named);
            Assert.DoesNotContain("第一楼", named);
            Assert.DoesNotContain("第三楼", named);
        }

        [Fact]
        public void GetPages_GivesEachLinkWithItsLabel()
        {
            List<PageData> pages = crawler.GetPages(Page1);
            Assert.Equal(new[] { "首页", "[1]", "[2]" }, pages.ConvertAll(p => p.Text));
            // 首页 and [1] both lead to page 1. The addresses are absolute and point to the stub
            // host.
            Assert.Equal(new[] { "http://127.0.0.1:8000/free/1.shtml", "http://127.0.0.1:8000/free/1.shtml", "http://127.0.0.1:8000/free/2.shtml" }, pages.ConvertAll(p => p.Url));
        }
    }
}
