namespace IOLinkCore.Communications
{
    /// <summary>
    /// One port of a gateway master, addressed by Num, with parameter access by index and subindex.
    /// </summary>
    public interface IGWPort
    {
        /// <summary>
        /// 获取端口编号
        /// </summary>
        byte Num { get; }
        /// <summary>
        /// 获取端口工作模式
        /// </summary>
        /// <returns></returns>
        PortMode GetMode();
        /// <summary>
        /// 设置端口配置
        /// </summary>
        /// <param name="config">配置参数</param>
        void SetPortConfig(PortConfig config);
        /// <summary>
        /// 获取端口配置
        /// </summary>
        /// <returns></returns>
        PortConfig GetPortConfig();
        /// <summary>
        /// 读取
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="subindex">子索引</param>
        /// <returns></returns>
        byte[] Read(int index, int subindex);
        /// <summary>
        /// 写入
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="subindex">子索引</param>
        /// <param name="data">数据</param>
        void Write(int index, int subindex, byte[] data);
        /// <summary>
        /// 读取过程输入数据
        /// </summary>
        /// <returns>数据</returns>
        byte[] ReadPDInputs();
        /// <summary>
        /// 读取过程输出数据
        /// </summary>
        /// <returns>数据</returns>
        byte[] ReadPDOutputs();
        /// <summary>
        /// 写过程输出数据
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="isValid">数据是否有效</param>
        void WritePDOutputs(byte[] data, bool isValid = true);
        /// <summary>
        /// 下载器件数据集到主站
        /// </summary>
        void DSDeviceToMaster();
        /// <summary>
        /// 上传主站当前配置到器件
        /// </summary>
        void DSMasterToDevice();
        /// <summary>
        /// 清除主站当前配置
        /// </summary>
        void DSClear();
        /// <summary>
        /// 启用参数块传输锁
        /// </summary>
        void BlockParameterStart();
        /// <summary>
        /// 关闭参数块传输锁
        /// </summary>
        void BlockParameterEnd();
        /// <summary>
        /// 存储所有参数到器件
        /// </summary>
        void BlockParameterStore();
    }
    /// <summary>
    /// Values are fixed bytes, so keep the numbers when adding or reordering members.
    /// </summary>
    public enum InspectionLevel : byte
    {
        NO_CHECK = 0,
        TYPE_COMP = 1,
        IDENTICAL = 2,
        STRICT = 3,
    }

    /// <summary>
    /// Only 0 and 255 are defined; any other byte has no named member.
    /// </summary>
    public enum Local : byte
    {
        REMOTE = 0,
        LOCAL = 255,
    }
    /// <summary>
    /// Values are not contiguous: 2 and 5 to 11 have no member, so cast bytes need checking before
    /// use.
    /// </summary>
    public enum OpeMode : byte
    {
        DEACTIVATED = 0,
        IOLINK_PREOPERATE = 1,
        SIO_INPUT = 3,
        SIO_OUTPUT = 4,
        IOLINK_OPERATE = 12,
    }
    /// <summary>
    /// Members differ only in the top two bits, so they can be masked out of a combined byte.
    /// </summary>
    public enum PortModeDetails : byte
    {
        PP_SWITCH = 0b_0000_0000,
        LS_SWITCH = 0b_0100_0000,
        HS_SWITCH = 0b_1000_0000,
    }

    /// <summary>
    /// OPERATION sets all eight bits, so a bit test for it also matches MISCONNECTION and
    /// PREOPERATION.
    /// </summary>
    public enum SensorState : int
    {
        DISCONNECTED = 0b_0000_0000,
        MISCONNECTION = 0b_0100_0000,
        PREOPERATION = 0b_1000_0000,
        OPERATION = 0b_1111_1111,
    }
    /// <summary>
    /// Members take implicit values 0 to 4 in declaration order; inserting one shifts the rest.
    /// </summary>
    public enum ValidationAndBackupType : byte
    {
        NoCheck,
        V10DeviceNoDS,
        V11DeviceNoDS,
        V11DeviceBackupAndRestore,
        V11DeviceRestore,
    }
}
