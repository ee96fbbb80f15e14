namespace IOLinkCore.Communications.Requests
{
    /// <summary>
    /// 数据存储命令
    /// </summary>
    internal enum DSCommand : byte
    {
        /// <summary>
        /// 上传
        /// </summary>
        UPLOAD = 1,
        /// <summary>
        /// 下载
        /// </summary>
        DOWNLOAD = 2,
        /// <summary>
        /// 清除
        /// </summary>
        CLEAR = 3,
    }
}
