/*
 * Contract for a gateway master: connect or disconnect it, reach each port through Ports, read
 * every port's mode and configuration, and subscribe to device and master events.
 */
using System;
using System.Collections.Generic;

namespace IOLinkCore.Communications
{
    public interface IGWMaster
    {
        string Name { get; }
        bool IsConnected { get; }

        IGWPort[] Ports { get; }

        event Action<DeviceEvent> DeviceEventHandler;
        event Action<MasterEvent> MasterEventHandler;

        void Connect();
        void Disconnect();
        List<PortMode> GetPortMode();
        List<PortConfig> GetPortConfig();
    }
}
