/*
 * Result of reading a lesson file's plain header: the content id, plus the inherited error fields.
 */
using Modules;

namespace XamarinFormsApp.Modules
{
    public class HeaderResult : Result
    {
        public ContentHeader? Header { get; set; }
    }

    public class ContentHeader
    {
        public string Id { get; set; }

        public long Length { get; set; }
    }
}
