namespace HeyCacher.TcpServer
{
    /// <summary>
    /// 客户端命令（按名称解析，不区分大小写）
    /// </summary>
    public enum CmdType
    {
        None,
        Count,
        Contains,
        Get,
        Get_C,
        Add,
        Add_C,
        Set,
        Set_C,
        Remove,
        Flush,
        Quit
    }

    /// <summary>
    /// 命令检查结果
    /// </summary>
    public enum CmdStatus
    {
        None,
        Ok,
        Error
    }

    /// <summary>
    /// 请求处理的步骤，按顺序递进
    /// </summary>
    public enum DataProcessStep
    {
        ReadCmdSize,
        ReadDataSize,
        ReadTrckSize,
        ReadCmd,
        ReadData,
        ReadTrck,
        CmdProcess
    }

    /// <summary>
    /// ClientHandlers.Status的取值
    /// </summary>
    public static class ClientState
    {
        /// <summary>
        /// 等待启动
        /// </summary>
        public const int Ready = 1;

        /// <summary>
        /// 已结束
        /// </summary>
        public const int Closed = 3;
    }
}
