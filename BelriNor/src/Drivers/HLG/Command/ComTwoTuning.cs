/*
 * Drives two-point correction through three commands. ComTwoTuningFirst writes 1 to register 145,
 * ComTwoTuningSecond writes 1 to register 147, and ComTwoTuningStatus reads register 143 into a
 * TwoTuningStatus. The two write commands carry no value of their own and ignore replies, while
 * the status command decodes every reply it receives.
 */
using System;
using System.Linq;
using System.Text;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 2点補正 1点目
    /// </summary>
    public class ComTwoTuningFirst : CommandBase
    {
        public ComTwoTuningFirst()
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 145;
        }

        public override bool SetData(byte[] data)
        {
            return true;
        }
        public override byte[] GetData()
        {
            byte[] sendbuffer = CreateCommandBuffer();

            // The constant 1 is sent high byte first, so the register receives 0x00, 0x01 on
            // either host byte order.
            byte[] tmp = BitConverter.GetBytes((ushort)1);
            if (BitConverter.IsLittleEndian)
            {
                sendbuffer[ParameterIndex] = tmp[1];
                sendbuffer[ParameterIndex + 1] = tmp[0];
            }
            else
            {
                sendbuffer[ParameterIndex] = tmp[0];
                sendbuffer[ParameterIndex + 1] = tmp[1];
            }
            return sendbuffer;
        }
    }

    /// <summary>
    /// 2点補正 2点目
    /// </summary>
    public class ComTwoTuningSecond : CommandBase
    {
        public ComTwoTuningSecond()
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 147;
        }

        public override bool SetData(byte[] data)
        {
            return true;
        }
        public override byte[] GetData()
        {
            byte[] sendbuffer = CreateCommandBuffer();
            // This uses the same fixed encoding of 1 as the first point, but targets register 147.
            byte[] tmp = BitConverter.GetBytes((ushort)1);

            if (BitConverter.IsLittleEndian)
            {
                sendbuffer[ParameterIndex] = tmp[1];
                sendbuffer[ParameterIndex + 1] = tmp[0];
            }
            else
            {
                sendbuffer[ParameterIndex] = tmp[0];
                sendbuffer[ParameterIndex + 1] = tmp[1];
            }
            return sendbuffer;
        }
    }

    /// <summary>
    /// 2点補正状態
    /// </summary>
    public class ComTwoTuningStatus : CommandBase
    {
        public ComTwoTuningStatus()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 143;
            RegisterCount = 1;
        }

        public TwoTuningStatus Status
        { get; private set; }

        public override bool SetData(byte[] data)
        {
            // Unlike the other read commands, this decodes without checking CodeType. data[3] and
            // data[4] hold the register high byte first and are read as signed 16 bits before the
            // enum cast.
            byte[] tmp = new byte[2];
            tmp[0] = data[3];
            tmp[1] = data[4];

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(tmp); // リトルエンディアンをビッグエンディアンに変換
            }
            Status = (TwoTuningStatus)BitConverter.ToInt16(tmp, 0);
            return true;
        }
        public override byte[] GetData()
        {
            // A read carries no parameters, so the buffer is returned as CreateCommandBuffer built
            // it.
            byte[] sendbuffer = CreateCommandBuffer();
            return sendbuffer;

        }

        public override void DummyResponse(string serialNo)
        {
            // 常に待機中とする
            Status = TwoTuningStatus.Waiting;
        }
    }
}
