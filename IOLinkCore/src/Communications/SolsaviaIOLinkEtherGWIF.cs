/*
 * Public constants PCReceivePort (2000) and GWReceivePort (1999) sit here next to a parameterless
 * constructor and FindMasters, whose declared result is an EtherGWMaster array.
 */
using System;
using System.Net.Sockets;


namespace IOLinkCore.Communications
{
    public class SolsaviaIOLinkEtherGWIF
    {
        public const Int32 PCReceivePort = 2000;
        public const Int32 GWReceivePort = 1999;

        /// <summary>
        /// Constructor
        /// </summary>
        public SolsaviaIOLinkEtherGWIF()
        {
        }

        /// <summary>
        /// 外部機器へ、ネットワーク探査を行う
        /// </summary>
        public EtherGWMaster[] FindMasters()
        {         
            return null;
        }

    }
}
