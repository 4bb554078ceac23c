using System;

namespace TLOEditor.Communication
{
    class DataComChannelFactory : ComChannelFactory
    {
        protected override IComChannel CreateComChannel(Components.Storage.CommunicationSettings comSettings)
        {
            // A network address uses the data variant of the TCP channel.
            if (comSettings.CommunicationMode == Components.Storage.CommunicationMode.ComPort)
                return CreateSerialCom(comSettings);
            else if (comSettings.CommunicationMode == Components.Storage.CommunicationMode.TcpIp)
                return CreateTcpComData1(comSettings);
            else
                throw new NotImplementedException("CommunicationMode");
        }
    }
}
