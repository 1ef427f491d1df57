/*
 * Holds one page link as its address and its label, such as 首页 or [2], set once by the
 * constructor.
 */
namespace TianYaCrawler
{
    /// <summary>
    /// 一个分页链接：地址、文字（首页或[N]）
    /// </summary>
    public class PageData
    {
        public PageData(string url, string text)
        {
            Url = url;
            Text = text;
        }

        public string Url { get; private set; }
        public string Text { get; private set; }
    }
}
