/*
 * Builds an IComChannel from saved CommunicationSettings. GetComChannel rejects null settings and
 * then hands off to a subclass's CreateComChannel, which picks one of the protected builders.
 * These give a serial port set up from the port, baud rate and framing settings, or a TCP client
 * aimed at the configured address and one of three port settings. CmdComChannelFactory uses the
 * serial builder in ComPort mode and the command TCP port in TcpIp mode.
 */
using System;
using System.IO.Ports;
using TLOEditor.Components.Storage;

namespace TLOEditor.Communication
{
    internal abstract class ComChannelFactory
    {
        protected abstract IComChannel CreateComChannel(CommunicationSettings comSettings);

        /// <summary>
        /// The null check here covers every subclass, so CreateComChannel overrides can read
        /// comSettings without checking it again.
        /// </summary>
        public IComChannel GetComChannel(CommunicationSettings comSettings)
        {
            if(comSettings == null)
            {
                throw new ArgumentNullException("comSettings");
            }

            return this.CreateComChannel(comSettings);
        }

        protected SerialCom CreateSerialCom(CommunicationSettings comSettings)
        {
            // Reads and writes wait without limit; RTS is always enabled.
            SerialCom serialCom = new SerialCom()
            {
                BaudRate = comSettings.Baudrate,
                DataBits = comSettings.DataBits,
                Handshake = comSettings.Handshake,
                Parity = comSettings.Parity,
                PortName = comSettings.ComPort,
                ReadTimeout = SerialPort.InfiniteTimeout,
                WriteTimeout = SerialPort.InfiniteTimeout,
                RtsEnable = true,
                StopBits = comSettings.StopBits
            };

            return serialCom;
        }

        /// <summary>
        /// Data1, Data2 and Cmd builders differ only in which port setting they use; all share the
        /// same IpAdr.
        /// </summary>
        protected TcpCom CreateTcpComData1(CommunicationSettings comSettings)
        {
            return new TcpCom()
            {
                HostName = comSettings.IpAdr,
                Port = comSettings.TcpPortData1

            };
        }

        protected TcpCom CreateTcpComData2(CommunicationSettings comSettings)
        {
            return new TcpCom()
            {
                HostName = comSettings.IpAdr,
                Port = comSettings.TcpPortData2
            };
        }

        protected TcpCom CreateTcpComCmd(CommunicationSettings comSettings)
        {
            return new TcpCom()
            {
                HostName = comSettings.IpAdr,
                Port = comSettings.TcpPortCmd
            };
        }
    }

    internal class CmdComChannelFactory : ComChannelFactory
    {
        protected override IComChannel CreateComChannel(CommunicationSettings comSettings)
        {
            if(comSettings.CommunicationMode == CommunicationMode.ComPort)
            {
                return this.CreateSerialCom(comSettings);
            }
            else if(comSettings.CommunicationMode == CommunicationMode.TcpIp)
            {
                return this.CreateTcpComCmd(comSettings);
            }

            // Reached for any CommunicationMode other than ComPort and TcpIp, so adding a mode
            // needs a branch here.
            throw new NotImplementedException("CommunicationMode");
        }
    }
}
