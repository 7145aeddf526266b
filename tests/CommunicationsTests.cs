using System;
using System.Collections;
using System.Reflection;
using System.Threading;
using Com.Beltetro.RD.Core.Communcations;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XPlay.Tests
{
    public class CommunicationsTests
    {
        /// <summary>
        /// Shared port counter: each server or fixture takes the next value through
        /// Interlocked.Increment, so the first port handed out is 16601 and no two users in one run
        /// get the same port.
        /// </summary>
        internal static int NextPort = 16600;

        /// <summary>
        /// Polls the communicator's read queue every 5 ms until a message comes or the deadline
        /// passes, and returns null on timeout. A zero or negative wait returns null without
        /// looking at the queue. StudioFixture.Expect builds on this.
        /// </summary>
        internal static MessageClass Wait(ComunicatorSXClass Com, int Milliseconds = 5000)
        {
            DateTime End = DateTime.Now.AddMilliseconds(Milliseconds);
            while (DateTime.Now < End)
            {
                if (Com.ReadQueue.Count > 0) return (MessageClass)Com.ReadQueue.Dequeue();
                Thread.Sleep(5);
            }
            return null;
        }

        /// <summary>
        /// Wraps the text in a message of the given type and queues it on the sender's write queue
        /// for the communicator to send. The message is returned so the caller can still set its
        /// ConnectionID.
        /// </summary>
        static MessageClass Send(ComunicatorSXClass From, MessageType Type, string Text)
        {
            MessageClass Msg = new MessageClass(Type);
            Msg.SendMessage(Text);
            From.WriteQueue.Enqueue(Msg);
            return Msg;
        }

        static ComunicatorSXClass Server(string Key, out int Port)
        {
            Port = Interlocked.Increment(ref NextPort);
            ComunicatorSXClass S = new ComunicatorSXClass();
            S.HostIP = "127.0.0.1";
            S.HostPort = Port;
            S.AppType = HostType.Server;
            S.SystemType = OSType.Window9x;
            S.UserKey = Key;
            S.SecurityEnabled = true;
            S.StartServer();
            return S;
        }

        [Fact]
        public void CommandWithItemsOfEachKindSurvivesCommandXML()
        {
            CommandBuilder CB = new CommandBuilder(42);
            // Starts as null. BuildCommandItems takes it by ref, and AddItem below is passed the
            // list it ends up holding.
            ArrayList Pars = null;
            CommandBuilder.BuildCommandItems(ref Pars, "First", "1");
            CommandBuilder.BuildCommandItems(ref Pars, "Second", "2");
            CB.AddItem(CB.GetLastCommandID, "Text", "value");
            CB.AddItem(CB.GetLastCommandID, "Bits", new byte[] { 1, 2, 250 });
            CB.AddItem(CB.GetLastCommandID, Pars);

            // Rebuilding from CommandXML must give back the command type, the command ID and the
            // items in the order they were added: the two named items first, then the list's
            // items.
            CommandBuilder Back = new CommandBuilder(CB.CommandXML);
            Assert.Equal(42, Back.GetCommand[0].ComType);
            Assert.Equal(CB.GetLastCommandID, Back.GetLastCommandID);
            var Items = Back.GetComItemByID(CB.GetLastCommandID);
            Assert.Equal(new[] { "Text", "Bits", "First", "Second" }, Array.ConvertAll(Items, I => I.ItemName));
            Assert.Equal("value", Items[0].ItemValue);
            Assert.Equal(new byte[] { 1, 2, 250 }, Items[1].ItemBit);
            Assert.Equal("2", Items[3].ItemValue);
            // An unknown command ID gives an empty array, not null.
            Assert.Empty(Back.GetComItemByID(Guid.NewGuid()));
        }

        [Theory]
        [InlineData(OSType.winCE)]
        [InlineData(OSType.win2k3)]
        public void SecureClientAndServerExchangeMessagesBothWays(OSType System)
        {
            string Key = Guid.NewGuid().ToString("N");
            int Port;
            ComunicatorSXClass S = Server(Key, out Port);
            ComunicatorSXClass C = new ComunicatorSXClass();
            C.SecurityEnabled = true;
            C.SystemType = System;
            // Only the winCE client is given the key; in the win2k3 case the client connects to
            // the same secure server without one.
            if (System == OSType.winCE) C.UserKey = Key;
            try
            {
                Assert.True(C.ConnectToHostByIP("127.0.0.1", Port));
                Send(C, MessageType.AppCommand, "to the server");
                MessageClass In = Wait(S);
                Assert.Equal("to the server", In.ReadMessage());
                // The server stamps each incoming message with the sending connection's ID, and
                // the reply below reuses that ID to reach this client.
                Assert.NotEqual(Guid.Empty, In.ConnectionID);

                MessageClass Reply = Send(S, MessageType.Text, "to the client");
                Reply.ConnectionID = In.ConnectionID;
                Assert.Equal("to the client", Wait(C).ReadMessage());
            }
            finally
            {
                C.DisconnectHosts();
                S.StopServer();
            }
        }

        [Fact]
        public void ClientWithWrongKeyFailsToConnect()
        {
            int Port;
            ComunicatorSXClass S = Server(Guid.NewGuid().ToString("N"), out Port);
            ComunicatorSXClass C = new ComunicatorSXClass();
            C.SecurityEnabled = true;
            C.SystemType = OSType.winCE;
            C.UserKey = Guid.NewGuid().ToString("N");
            try
            {
                // A key that does not match the server's makes the connect call return false
                // rather than throw. ConnectToHost takes the host name localhost instead of an IP.
                Assert.False(C.ConnectToHost("localhost", Port));
            }
            finally
            {
                S.StopServer();
            }
        }

        [Fact]
        public void InsecureClientIsHeardOnlyForSessionControl()
        {
            int Port;
            ComunicatorSXClass S = Server(Guid.NewGuid().ToString("N"), out Port);
            ComunicatorSXClass C = new ComunicatorSXClass();
            // SecurityEnabled is left unset, so this client talks to a secure server without
            // security.
            C.SystemType = OSType.winCE;
            try
            {
                Assert.True(C.ConnectToHostByIP("127.0.0.1", Port));
                Send(C, MessageType.AppCommand, "dropped");
                Send(C, MessageType.SessionControl, "delivered");
                // Both messages were sent, but only the SessionControl one reaches the server. The
                // short second wait shows that the AppCommand was dropped and not just late.
                Assert.Equal("delivered", Wait(S).ReadMessage());
                Assert.Null(Wait(S, 300));
                // A reply left without a ConnectionID still reaches the client.
                Send(S, MessageType.Text, "reply to all");
                Assert.Equal("reply to all", Wait(C).ReadMessage());
            }
            finally
            {
                C.DisconnectHosts();
                S.StopServer();
            }
        }

        static Thread WriterOf(ComunicatorSXClass Com)
        {
            // Reads the private Writer thread. The field is looked up on ClientClass rather than
            // on Com's runtime type, because GetField does not return private fields declared in a
            // base class.
            return (Thread)typeof(ClientClass).GetField("Writer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Com);
        }

        [Fact]
        public void WriterThreadEndsWithTheLastConnectionAndStartsAgainWithTheNext()
        {
            string Key = Guid.NewGuid().ToString("N");
            int Port;
            ComunicatorSXClass S = Server(Key, out Port);
            ComunicatorSXClass C = new ComunicatorSXClass();
            C.SecurityEnabled = true;
            C.SystemType = OSType.winCE;
            C.UserKey = Key;
            Thread Lost = null;
            try
            {
                // Three rounds check that disconnecting ends both writer threads within 2 s and
                // that the next connect works again. The writers are read before DisconnectHosts,
                // while the connection is up.
                for (int Round = 0; Round < 3; Round++)
                {
                    Assert.True(C.ConnectToHostByIP("127.0.0.1", Port));
                    Send(C, MessageType.AppCommand, "round " + Round);
                    Assert.Equal("round " + Round, Wait(S).ReadMessage());
                    Thread[] Writers = { WriterOf(C), WriterOf(S) };
                    C.DisconnectHosts();
                    Assert.All(Writers, Writer => Assert.True(Writer.Join(2000)));
                }
                // The server goes away, then starts again on the same port.
                Assert.True(C.ConnectToHostByIP("127.0.0.1", Port));
                // The client's writer must end when the server stops under it. After StartServer
                // on the same port, the client reconnects and both directions work.
                Lost = WriterOf(C);
                S.StopServer();
                Assert.True(Lost.Join(2000));
                S.StartServer();
                Assert.True(C.ConnectToHostByIP("127.0.0.1", Port));
                Send(C, MessageType.AppCommand, "again");
                Assert.Equal("again", Wait(S).ReadMessage());
                Send(S, MessageType.Text, "back");
                Assert.Equal("back", Wait(C).ReadMessage());
                // The server's writer is picked up here and joined only after the finally block,
                // to check that StopServer ends it.
                Lost = WriterOf(S);
            }
            finally
            {
                S.StopServer();
                C.DisconnectHosts();
            }
            Assert.True(Lost.Join(2000));
        }

        [Fact]
        public void RemindersComeDueInTimeOrderAndCanBeCancelled()
        {
            Reminder R = new Reminder();
            // The delays are not in the order they are added. After the 100 ms sleep the 30 and 60
            // entries are due and come back in due order, while the 5000 entry is not yet due. The
            // removed entry and the one cleared by type never appear.
            R.Remind(ReminderType.Panel, "second", 60);
            R.Remind(ReminderType.Connect, "first", 30);
            Guid Removed = R.Remind(ReminderType.SendChannel, "removed", 10);
            R.Remind(ReminderType.IsConnected, "cleared", 10);
            R.Remind(ReminderType.StreamingStop, "later", 5000);
            R.Remove(Removed);
            R.ClealByType(ReminderType.IsConnected);
            // Nothing is due right after adding.
            Assert.Empty(R.GetReminders());
            Thread.Sleep(100);
            ArrayList Due = R.GetReminders();
            Assert.Equal(new object[] { "first", "second" }, Array.ConvertAll(Due.ToArray(), I => ((Reminder.ReminderInfo)I).ReturnPar));
            Assert.Equal(ReminderType.Connect, ((Reminder.ReminderInfo)Due[0]).RemType);
            // Due reminders are handed out once; a second call right away returns none.
            Assert.Empty(R.GetReminders());
        }

        [Fact]
        public void LocatorFindsPublisherOnLoopback()
        {
            // Static setting, so it also applies to every later ServiceLocator.
            ServiceLocator.SearchAddress = "127.0.0.1";
            Guid Service = Guid.NewGuid();
            ServicePublisher P = new ServicePublisher(Service);
            P.PublishServiceEndpoint("studio,6608", 1);
            try
            {
                ArrayList Found = new ServiceLocator().LocateService(Service, 1000);
                // Each result is the published text with the publisher's address appended. A GUID
                // nobody publishes yields an empty list after the 300 ms wait.
                Assert.Equal(new object[] { "studio,6608,127.0.0.1" }, Found.ToArray());
                Assert.Empty(new ServiceLocator().LocateService(Guid.NewGuid(), 300));
            }
            finally
            {
                P.StopThePresses();
            }
        }
    }
}
