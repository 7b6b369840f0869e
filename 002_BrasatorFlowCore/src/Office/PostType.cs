namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// 公文类型
    /// </summary>

    public enum PostType
    {
        /// <summary>
        /// 学习天地
        /// </summary>
        Learning = 0,

        /// <summary>
        /// 视频公文
        /// </summary>
        Video = 1,

        /// <summary>
        /// 图片类型
        /// </summary>
        Gallery = 2,

        /// <summary>
        /// 规章制度，用于兼容老数据
        /// </summary>
        Regulation = 3,

        /// <summary>
        /// 通知公告
        /// </summary>
        Party = 4,
        /// <summary>
        /// 三会一课
        /// </summary>
         Events = 5,

        /// <summary>
        /// 富文本编辑器上传的图片
        /// </summary>
         RichtextImage = 6,

        /// <summary>
        /// 临时图表
        /// </summary>
         Temp = 7,
    }
}
