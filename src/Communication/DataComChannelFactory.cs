/*
 * Chooses the channel for the configured mode: a serial channel for ComPort, a TCP/IP channel for
 * TcpIp, and NotImplementedException for any other mode.
 */
using System;
using TLOEditor.Components.Storage;

namespace TLOEditor.Communication
{
    class DataComChannelFactory : ComChannelFactory
    {
        protected override IComChannel CreateComChannel(CommunicationSettings comSettings)
        {
            if (comSettings.CommunicationMode == CommunicationMode.ComPort)
                return CreateSerialCom(comSettings);
            else if (comSettings.CommunicationMode == CommunicationMode.TcpIp)
                return CreateTcpComData1(comSettings);
            else
                throw new NotImplementedException("CommunicationMode");
        }
    }
}
