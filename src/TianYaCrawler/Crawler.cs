/*
 * Downloads a forum thread page and slices its HTML into posts, author names, dates and page
 * links. Get_SourceHtml fetches the raw text, and SplitHtml trims it to the region between fixed
 * markers. ContentList, GetDataTable, ContentDataList and GetAuthorsContent each scan for table
 * blocks, treat each block as a post header, and take the text up to the next block as that post's
 * body. The class keeps no fields, so every method works only on the string passed in and the
 * methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Data;

namespace TianYaCrawler
{
    public class Crawler
    {
        /// <summary>
        /// 根据URL抓取网页源代码
        /// </summary>
        /// <param name="a_strUrl">网址</param>
        /// <returns>源代码</returns>
        public String Get_SourceHtml(String a_strUrl)
        {
            string s_html;
            try
            {
                HttpWebRequest Wrq = (HttpWebRequest)WebRequest.Create(a_strUrl);
                // Timeout is in milliseconds, so the request waits up to one minute before
                // GetResponse throws, and the catch below handles that.
                Wrq.Timeout = 60000; //1分钟
                HttpWebResponse Wrp = (HttpWebResponse)Wrq.GetResponse();
                Stream s_stream = Wrp.GetResponseStream();
                // Encoding.Default is the platform default encoding, so pages in another encoding
                // come back with garbled characters.
                StreamReader sr = new StreamReader(s_stream, Encoding.Default);
                s_html = sr.ReadToEnd();
                s_stream.Close();
            }
            catch (Exception ex)
            {
                // Failures are not thrown to the caller: the method returns the literal prefix
                // plus the exception message, and callers can spot a failure only by that prefix.
                s_html = "错误：" + ex.Message;
            }
            return s_html;
        }
        /// <summary>
        /// 分隔
        /// </summary>
        public string SplitHtml(String htmlContent)
        {
            string html = htmlContent;
            // Everything from the first "</div><center>" onward is cut off, and the string is
            // unchanged if the marker is absent.
            Regex r = new Regex("</div><center>");
            Match m = r.Match(html);
            if (m.Value != String.Empty)
            {
                html = html.Substring(0, html.IndexOf(m.Value));
            }
            // The (.|\s)+? pattern is lazy and also crosses line breaks, which "." alone does not,
            // so each centered iframe block is removed even if it spans lines.
            r = new Regex("<center><IFRAME(.|\\s)+?</IFRAME></center>");
            html = r.Replace(html, "");
            // Text before the AddMyDigest span is dropped, keeping the span itself as the new
            // start.
            r = new Regex("<span id='AddMyDigest'></span>");
            m = r.Match(html);
            if (m.Value != String.Empty)
            {
                html = html.Substring(html.IndexOf(m.Value));
            }
            return html;
        }

        public List<String> ContentList(String SourceContent)
        {
            List<String> contentList = new List<string>();
            //分割段落
            //----Author：..---------------------------------------------------------------
            //---- 其他人('2004-6-9 15:42:26')：----------------------------------
            //---- 楼主(' ')：----------------------------------

            Regex r = new Regex("<TABLE(.|\\s)+?</table>");
            MatchCollection ms = r.Matches(SourceContent);
            // The loop stops at Count - 2, so the last two table matches never start an entry.
            // With 5 tables, i runs 0 to 2 and gives 3 entries, the third running up to table 3;
            // fewer than three tables give an empty list.
            for (int i = 0; i < ms.Count - 2; i++)
            {
                Match m = ms[i];
                // The position just past the current table is found by searching for the table's
                // text; the body is then cut from there up to the next table's text.
                int index = SourceContent.IndexOf(m.Value) + m.Value.Length;
                StringBuilder sb = new StringBuilder();
                sb.Append(m.Value);
                sb.Append("\r\n");
                Match nextm = ms[i + 1];
                if (nextm != null)
                    sb.Append(SourceContent.Substring(index, SourceContent.IndexOf(nextm.Value) - index));
                else
                    sb.Append(SourceContent.Substring(index));
                contentList.Add(sb.ToString());
            }
            return contentList;
        }

        public DataTable GetDataTable(String SourceContent)
        {
            DataTable resultDt = new DataTable();
            // All three columns are strings, and a header without a match stores an empty string.
            resultDt.Columns.Add("Author", System.Type.GetType("System.String"));
            resultDt.Columns.Add("Date", System.Type.GetType("System.String"));
            resultDt.Columns.Add("Content", System.Type.GetType("System.String"));
            //分割段落
            //----Author：..---------------------------------------------------------------
            //---- 其他人('2004-6-9 15:42:26')：----------------------------------
            //---- 楼主(' ')：----------------------------------

            Regex r = new Regex("<TABLE(.|\\s)+?</table>");
            MatchCollection ms = r.Matches(SourceContent);
            for (int i = 0; i < ms.Count - 2; i++)
            {
                Match m = ms[i];
                int index = SourceContent.IndexOf(m.Value) + m.Value.Length;
                DataRow contentRow = resultDt.NewRow();
                String contentHead = m.Value;

                // Author is the text between "k>" and the next "<". For "k>abc<", IndexOf("<") is
                // 5, so Substring(2, 3) yields "abc". Reassigning r is harmless because the table
                // matches are already collected in ms.
                r = new Regex("k>(.|\\s)+?<");
                Match tempM = r.Match(contentHead);
                String Author = tempM.Value;
                if (Author.Length > 0)
                    Author = Author.Substring(2, Author.IndexOf("<") - 2);

                // The date prefix is three characters and "." stops at line breaks, so the date
                // must sit on one line. For a match like that prefix followed by "2004-6-9</", the
                // text between the prefix and the first "<" is kept.
                r = new Regex("日期：.+?</");
                tempM = r.Match(contentHead);
                String Date = tempM.Value;
                if (Date.Length > 0)
                    Date = Date.Substring(3, Date.IndexOf("<") - 3);

                Match nextm = ms[i + 1];
                String Content;
                if (nextm != null)
                    Content = SourceContent.Substring(index, SourceContent.IndexOf(nextm.Value) - index);
                else
                    Content = SourceContent.Substring(index);

                contentRow["Author"] = Author;
                contentRow["Date"] = Date;
                contentRow["Content"] = Content;
                resultDt.Rows.Add(contentRow);
            }
            return resultDt;
        }

        public List<ContentData> ContentDataList(String SourceContent)
        {
            List<ContentData> cds = new List<ContentData>();

            //分割段落
            //----Author：..---------------------------------------------------------------
            //---- 其他人('2004-6-9 15:42:26')：----------------------------------
            //---- 楼主(' ')：----------------------------------

            Regex r = new Regex("<TABLE(.|\\s)+?</table>");
            MatchCollection ms = r.Matches(SourceContent);
            for (int i = 0; i < ms.Count - 2; i++)
            {
                Match m = ms[i];
                int index = SourceContent.IndexOf(m.Value) + m.Value.Length;
                String contentHead = m.Value;
                r = new Regex("k>(.|\\s)+?<");
                Match tempM = r.Match(contentHead);
                String Author = tempM.Value;
                if (Author.Length > 0)
                    Author = Author.Substring(2, Author.IndexOf("<") - 2);
                r = new Regex("日期：.+?</");
                tempM = r.Match(contentHead);
                String Date = tempM.Value;
                if (Date.Length > 0)
                    Date = Date.Substring(3, Date.IndexOf("<") - 3);
                Match nextm = ms[i + 1];
                String Content;
                if (nextm != null)
                    Content = SourceContent.Substring(index, SourceContent.IndexOf(nextm.Value) - index);
                else
                    Content = SourceContent.Substring(index);
                // Tags lying on a single line are removed first. Any leftover "<" or ">"
                // characters, such as those from tags broken across lines, are then deleted one by
                // one.
                r = new Regex("<.+?>");
                if (r.IsMatch(Content))
                {
                    Content = r.Replace(Content, "");
                    Content = Content.Replace("<", "");
                    Content = Content.Replace(">", "");
                }
                // Author, date and body are trimmed here, unlike in GetDataTable, which stores
                // them untrimmed.
                ContentData oneData = new ContentData(Author.Trim(), Date.Trim(), Content.Trim());
                cds.Add(oneData);
            }
            return cds;
        }

        /// <summary>
        /// 根据作者查看此主贴该作者的发言
        /// </summary>
        public string GetAuthorsContent(String SourceHtml, string AuthorName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<Html><body>");
            // SplitHtml runs here, so callers pass the raw page and not an already split one.
            SourceHtml = SplitHtml(SourceHtml);
            //----Author：..---------------------------------------------------------------
            //---- 其他人('2004-6-9 15:42:26')：----------------------------------
            //---- 楼主(' ')：----------------------------------

            Regex r = new Regex("<TABLE(.|\\s)+?</table>");
            MatchCollection ms = r.Matches(SourceHtml);
            for (int i = 0; i < ms.Count - 2; i++)
            {
                Match m = ms[i];
                int index = SourceHtml.IndexOf(m.Value) + m.Value.Length;
                String contentHead = m.Value;
                String strAuthor = "";
                r = new Regex("k>(.|\\s)+?<");
                Match tempM = r.Match(contentHead);
                strAuthor = tempM.Value;
                if (strAuthor.Length > 0)
                    strAuthor = strAuthor.Substring(2, strAuthor.IndexOf("<") - 2);
                // The comparison is exact and case-sensitive on the untrimmed author. An empty
                // AuthorName matches every header that has no "k>" text.
                if (strAuthor == AuthorName)
                {
                    sb.Append(contentHead);
                    Match nextm = ms[i + 1];
                    String Content;
                    if (nextm != null)
                        Content = SourceHtml.Substring(index, SourceHtml.IndexOf(nextm.Value) - index);
                    else
                        Content = SourceHtml.Substring(index);
                    sb.Append(Content);
                    // Each matching post is added as its header table, then its body, then a <br>,
                    // all inside one html/body wrapper.
                    sb.Append("<br>");
                }
            }
            sb.Append("</body></html>");
            return sb.ToString();

        }
        /// <summary>
        /// 获得主贴作者的所有发言
        /// </summary>
        public string GetAuthorsContent(String SourceHtml)
        {
            // GetAuthor reads the unsplit page, and the overload then splits it. If no author is
            // found, the empty name selects only headers without an author.
            return this.GetAuthorsContent(SourceHtml, this.GetAuthor(SourceHtml));

        }
        /// <summary>
        /// 获得主贴作者
        /// </summary>
        public String GetAuthor(String html)
        {
            // The match runs from the author marker through the first "k>" to the next "<".
            Regex r = new Regex("作者：.+?k>(.|\\s)+?<");
            Match m = r.Match(html);
            string str = m.Value;
            if (str.Length > 0)
            {
                // Keeps what follows the first ">" in the match and drops the "<". For a match
                // ending in "class=k>Tom<", the result is "Tom".
                str = str.Substring(str.IndexOf(">") + 1);
                str = str.Replace("<", "");
            }
            return str;
        }
        /// <summary>
        /// 分页处理
        /// </summary>
        public List<PageData> GetPages(String SourceHtml)
        {
            SourceHtml = this.SplitHtml(SourceHtml);
            // Each match runs lazily from "http:" to the first "[digits]" or the home-page label
            // on the same line.
            Regex r = new Regex("http:.+?((\\[\\d+\\])|首页)");
            MatchCollection ms = r.Matches(SourceHtml);
            List<PageData> alUrl = new List<PageData>();
            foreach (Match m in ms)
            {

                r = new Regex("><.+?>");
                String strUrl = r.Replace(m.Value, "");
                strUrl = strUrl.Replace(">", "");
                if (strUrl.IndexOf("首页") >= 0)
                    alUrl.Add(new PageData(strUrl.Substring(0, strUrl.IndexOf("首页")), "首页"));
                else
                    alUrl.Add(new PageData(strUrl.Substring(0, strUrl.IndexOf("[")), strUrl.Substring(strUrl.IndexOf("["))));
            }
            return alUrl;
        }
    }
}
