/*
 * Fetches the page named by the first argument and, if the result is error text, prints it and
 * stops. Otherwise it prints the thread starter, then each post as author, date and content, then
 * each page link. Last it prints the posts of the second argument's author, or of the starter if
 * no second argument is given.
 */
using System;
using TianYaCrawler;

namespace TianYaExample
{
    /// <summary>
    /// 示例：抓取一个帖子页面，输出楼主、各楼发言、分页链接和某作者的发言
    /// 用法：TianYaExample 网址 [作者]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Crawler crawler = new Crawler();
            String html = crawler.Get_SourceHtml(args[0]);
            // Get_SourceHtml reports a failed fetch by returning text that begins with 错误：, so
            // this prefix check is how failure is detected here.
            if (html.StartsWith("错误："))
            {
                Console.WriteLine(html);
                return;
            }
            Console.WriteLine("楼主：" + crawler.GetAuthor(html));
            // Only the post list is built from SplitHtml's narrowed area. GetAuthor and GetPages
            // read the whole page, because the narrowed area no longer holds the 作者： header.
            foreach (ContentData data in crawler.ContentDataList(crawler.SplitHtml(html)))
            {
                Console.WriteLine(data.Author + " " + data.Date + "：" + data.Content);
            }
            foreach (PageData page in crawler.GetPages(html))
            {
                Console.WriteLine(page.Text + " " + page.Url);
            }
            if (args.Length > 1)
                Console.WriteLine(crawler.GetAuthorsContent(html, args[1]));
            else
                Console.WriteLine(crawler.GetAuthorsContent(html));
        }
    }
}
