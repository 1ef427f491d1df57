/*
 * Holds one post's author, date and content as strings that are set once by the constructor and
 * not changed afterwards.
 */
namespace TianYaCrawler
{
    /// <summary>
    /// 一条帖子：作者、日期、内容
    /// </summary>
    public class ContentData
    {
        public ContentData(string author, string date, string content)
        {
            Author = author;
            Date = date;
            Content = content;
        }

        public string Author { get; private set; }
        public string Date { get; private set; }
        public string Content { get; private set; }
    }
}
