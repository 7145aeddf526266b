/*
 * Sets up and holds the server connection through ComunicatorSXClass and exposes its read and
 * write queues of MessageClass objects. When GlobalDeclarations.IsWin2003 succeeds, Connect
 * connects securely as win2k3. Otherwise it needs a security key from the configuration; if none
 * is stored, it first fetches one over an unsecured connection with GetSecureKeyFromServer, saves
 * it and reconnects securely as winCE. Each connection attempt replaces CLL with a new
 * communicator, so the queue members refer to the latest attempt and throw before any Connect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Com.Beltetro.RD.Core.Communcations;
using System.Threading;

using  Com.Beltetro.RD.Common.CryptoUtil;
using Com.Beltetro.RD.XPlayCommander;
using System.Net.Sockets;

namespace Com.Beltetro.RD.XPlayCommander
{
    public class LocalCommunications
    {
        /// <summary>
        /// Current communicator: null until the first connection attempt, then replaced on each
        /// later attempt, including a failed one.
        /// </summary>
        ComunicatorSXClass CLL;
        /// <summary>
        /// Settings are read from and written to the application folder given by GetAppPath.
        /// </summary>
        ConfigClass ConfObj = new ConfigClass(GlobalDeclarations.GetAppPath());
        /// <summary>
        /// Set only when no key could be fetched; otherwise it keeps its last value.
        /// </summary>
        string ErrorMessage = "";
        /// <summary>
        /// Library For Comunicators
        /// </summary>
        public LocalCommunications()
        {
        }
        public ComunicatorSXClass GetComClass
        {
            get
            {
                return CLL;
            }
        }
        public Queue ReadQueue
        {
            get
            {
                return CLL.ReadQueue;
            }
        }
        public Queue WriteQueue
        {
            get
            {
                return CLL.WriteQueue;
            }
        }
        public string GetErrorMessage
        {
            get 
            { 
                return ErrorMessage; 
            }
        }
        public bool Connect()
        {
            try
            {
                if (GlobalDeclarations.IsWin2003())
                {
                    return Connect(true, true);
                }
                else
                {
                    string SecureKey = ConfObj.GetValue(GlobalDeclarations.CONFIG_SECURETY_KEY, string.Empty);
                    if (SecureKey == string.Empty)
                    {
                        SecureKey = GetSecureKeyFromServer();
                        // The unsecured connection used to fetch the key is closed before any
                        // secure connection is opened.
                        if (CLL != null) CLL.DisconnectHosts();
                        if (SecureKey != string.Empty)
                        {
                            ConfObj.SetValue(GlobalDeclarations.CONFIG_SECURETY_KEY, SecureKey);
                            return Connect(true, false);
                        }
                        else
                        {
                            ErrorMessage = "Server Is not running";
                            return false;
                        }
                    }
                    return Connect(true, false);
                }
            }
            catch { return false; }
        }
        /// <summary>
        /// Creates a fresh communicator, sets its application type and security mode, then connects
        /// by IP or by name according to the IsIPAddress setting, with localhost and port 6608 as
        /// defaults. The stored key becomes UserKey with hyphens removed, so AB-CD becomes ABCD. A
        /// non-numeric port throws here. A failed connect disconnects the new communicator but
        /// leaves it in CLL.
        /// </summary>
        private bool Connect(bool IsSecure, bool IsWin2003)
        {
            CLL = new ComunicatorSXClass();

            CLL.AppType = HostType.XPlayCommander;
            if (IsSecure)
            {
                CLL.SecurityEnabled = true;
                if (IsWin2003)
                {
                    CLL.SystemType = OSType.win2k3;
                }
                else
                {
                    CLL.SystemType = OSType.winCE;
                    CLL.UserKey = ConfObj.GetValue(GlobalDeclarations.CONFIG_SECURETY_KEY, String.Empty).Replace("-", "");
                }
            }
            else
            {
                CLL.SystemType = OSType.winCE;
                CLL.SecurityEnabled = false;
            }
            bool Result = false;
            if (Convert.ToBoolean(ConfObj.GetValue("IsIPAddress", "false")))
            {
                Result = CLL.ConnectToHostByIP(
                    ConfObj.GetValue(GlobalDeclarations.CONFIG_SERVER_NAME, "localhost")
                    , Convert.ToInt32(ConfObj.GetValue(GlobalDeclarations.CONFIG_PORT_NUMBER, "6608"))
                    );
            }
            else
            {
                Result = CLL.ConnectToHost(
                 ConfObj.GetValue(GlobalDeclarations.CONFIG_SERVER_NAME, "localhost")
                 , Convert.ToInt32(ConfObj.GetValue(GlobalDeclarations.CONFIG_PORT_NUMBER, "6608"))
                 );
            }

            if (Result)
            {
                return true;
            }
            else
            {
                CLL.DisconnectHosts();
                return false;
            }
        }

        /// <summary>
        /// Returns the next received message, or null when the queue is empty; CLL must already
        /// exist.
        /// </summary>
        public MessageClass LocalReadQueue()
        {
            if (CLL.ReadQueue.Count > 0)
            {
                return (MessageClass)CLL.ReadQueue.Dequeue();
            }
            return null;
        }
        /// <summary>
        /// The device ID text is DES-encrypted, using the new command's ID bytes as key and the
        /// same bytes reversed as IV, and sent in a SessionControl message over an unsecured
        /// connection. The read queue is polled up to ten times, sleeping one second whenever it is
        /// empty, so a silent server costs about ten seconds. The first reply's first item is
        /// decrypted the same way with the reply's own command ID. A failure, timeout or exception
        /// returns an empty string, and the connection stays open.
        /// </summary>
        public string GetSecureKeyFromServer()
        {
            try
            {
                CommandBuilder CB = new CommandBuilder(0);

               byte[] IV1 = CB.GetLastCommandID.ToByteArray();
                Array.Reverse(IV1, 0, IV1.Length);
                DESBaseSecurityClass DES1 = new DESBaseSecurityClass(CB.GetLastCommandID.ToByteArray(), IV1);

                GlobalDeclarations GB = new GlobalDeclarations();
                byte[] DevID = DES1.Encrypt(Encoding.ASCII.GetBytes(GB.GetDeviceID()));

                CB.AddItem(CB.GetLastCommandID, XPlayCommands.CommandID.GetSecurityKey.ToString(), DevID);

                MessageClass MC = new MessageClass( MessageType.SessionControl);

                MC.SendMessage(CB.CommandXML);
                if (Connect(false, false))
                {
                    CLL.WriteQueue.Enqueue(MC);
                    for (int i = 0; i < 10; i++)
                    {
                        if (CLL.ReadQueue.Count > 0)
                        {
                            MessageClass MCRes = (MessageClass)CLL.ReadQueue.Dequeue();
                            CommandBuilder CBRes = new CommandBuilder(MCRes.ReadMessage());
                            if (CBRes.GetCommand[0].ComType == (int)OpcodeType.Reply)
                            {
                                Guid GReplyID = new Guid(CBRes.GetCommand[0].CommandID);
                                byte[] IV2 = GReplyID.ToByteArray();
                                Array.Reverse(IV2, 0, IV2.Length);
                                DESBaseSecurityClass DES2 = new DESBaseSecurityClass(GReplyID.ToByteArray(), IV2);
                                return DES2.DecryptToString(CBRes.GetComItem[0].ItemBit);
                            }
                            else
                            {
                                // A message that is not a reply goes back to the end of the queue;
                                // that pass does not sleep but still uses one of the ten attempts.
                                CLL.ReadQueue.Enqueue(MCRes);
                            }
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }

                    }
                }
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
