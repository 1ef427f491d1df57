namespace TianYaCrawler
{
    class ContentDatas
    {
    }
}
