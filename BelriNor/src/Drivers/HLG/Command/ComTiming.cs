/*
 * Holds two single-register commands. ComTimingInput reads or writes an on/off timing input at
 * register 130, and ComTimingMode reads or writes a TimingModes value at register 129. Each picks
 * read or write by constructor; it decodes replies in SetData only for reads and fills the
 * parameter bytes in GetData only for writes. Their simulated responses read and write values
 * through ComObject.Instance, keyed by serial number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// タイミング入力
    /// </summary>
    public class ComTimingInput : CommandBase
    {
        public ComTimingInput()
        {
            StartAddres = 130;
            RegisterCount = 1;
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
        }

        public ComTimingInput(bool input)
        {
            StartAddres = 130;
            RegisterCount = 1;
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            TimingInput = input;
        }

        public bool TimingInput
        { get; private set; }

        public override bool SetData(byte[] data)
        {
            if(CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                byte[] tmp = new byte[2];
                tmp[0] = data[3];
                tmp[1] = data[4];

                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(tmp); // リトルエンディアンをビッグエンディアンに変換
                }
                // ToBoolean looks only at tmp[0], which after the little-endian reverse is
                // data[4], the register's low byte. So 0x0001 reads as true and 0x0100 as false.
                TimingInput = BitConverter.ToBoolean(tmp, 0);
            }
            return true;
        }
        public override byte[] GetData()
        {
            byte[] sendbuffer = CreateCommandBuffer();

            if(CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                byte[] tmp = BitConverter.GetBytes(TimingInput);
                if (BitConverter.IsLittleEndian)
                {
                    // The single byte from GetBytes(bool), 1 or 0, goes into the register's low
                    // byte at ParameterIndex + 1. The high byte stays as CreateCommandBuffer left
                    // it.
                    sendbuffer[ParameterIndex + 1] = tmp[0];
                }
                else
                {
                    sendbuffer[ParameterIndex] = tmp[0];
                }
            }
            return sendbuffer;
        }

        public override void DummyResponse(string serialNo)
        {
            // Reads take the input from GetHLG2TimingInput and writes pass it to
            // SetHLG2TimingInput. The simulated state therefore lives in ComObject.Instance, not
            // in the command.
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                TimingInput = Solriro.Drivers.ComObject.Instance.GetHLG2TimingInput(serialNo);
            }
            else
            {
                Solriro.Drivers.ComObject.Instance.SetHLG2TimingInput(serialNo, TimingInput);
            }
        }
    }

    /// <summary>
    /// タイミングモード
    /// </summary>
    public class ComTimingMode : CommandBase
    {
        public ComTimingMode()
        {
            StartAddres = 129;
            RegisterCount = 1;
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
        }

        public ComTimingMode(TimingModes mode)
        {
            StartAddres = 129;
            RegisterCount = 1;
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            TimingMode = mode;
        }

        public TimingModes TimingMode
        { get; private set; }

        public override bool SetData(byte[] data)
        {
            if(CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                byte[] tmp = new byte[2];
                tmp[0] = data[3];
                tmp[1] = data[4];

                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(tmp); // リトルエンディアンをビッグエンディアンに変換
                }
                // The register is read as signed 16 bits and cast without validation, so an
                // undefined register value still becomes a TimingModes value.
                TimingMode = (TimingModes)BitConverter.ToInt16(tmp, 0);
            }
            return true;
        }
        public override byte[] GetData()
        {
            byte[] sendbuffer = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                if (BitConverter.IsLittleEndian)
                {
                    // Each GetBytes call returns the same two bytes, and index 1 is the high byte
                    // on a little-endian host. A mode whose value is 2 is sent as 0x00 then 0x02.
                    sendbuffer[ParameterIndex] = BitConverter.GetBytes((short)TimingMode)[1];
                    sendbuffer[ParameterIndex + 1] = BitConverter.GetBytes((short)TimingMode)[0];
                }
                else
                {
                    sendbuffer[ParameterIndex] = BitConverter.GetBytes((short)TimingMode)[0];
                    sendbuffer[ParameterIndex + 1] = BitConverter.GetBytes((short)TimingMode)[1];
                }
            }
            return sendbuffer;
        }

        public override void DummyResponse(string serialNo)
        {
            // The mode travels to and from ComObject.Instance as an int. On read it is cast back
            // to TimingModes without checking that it is defined.
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                TimingMode = (TimingModes)Solriro.Drivers.ComObject.Instance.GetHLG2TimingMode(serialNo);
            }
            else
            {
                Solriro.Drivers.ComObject.Instance.SetHLG2TimingMode(serialNo, (int)TimingMode);
            }
        }
        static Dictionary<string, TimingModes> mockMeasuredMode = new Dictionary<string, TimingModes>();
    }
}
