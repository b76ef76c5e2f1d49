namespace CommUtility.Utils.WeChartUtils.Model
{
    /// <summary>
    /// Input for GenerateArticlesJson. MediaPath must name an existing file or the article is
    /// skipped, and Content must be non-null. Text fields go into the JSON as escaped strings.
    /// </summary>
    public class ArticleModel
    {
        /// <summary>
        /// 作者
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// 图文消息的标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 在图文消息页面点击“阅读原文”后的页面
        /// </summary>
        public string TextUrl { get; set; }

        /// <summary>
        /// 图文消息页面的内容，支持HTML标签
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 图文消息的描述
        /// </summary>
        public string Digest { get; set; }

        /// <summary>
        /// 是否显示封面
        /// </summary>
        public bool ShowCoverPic { get; set; }

        /// <summary>
        /// 多媒体文件类型
        /// </summary>
        public string MediaType { get; set; }

        /// <summary>
        /// 多媒体文件路径
        /// </summary>
        public string MediaPath { get; set; }
    }
}
