using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using Com.Beltetro.RD.Common;

namespace Com.Beltetro.RD.Core.Communcations
{
    /// <summary>
    /// Builds a command and its items, and carries them as the XML of a dsCommand.
    /// </summary>
    public class CommandBuilder
    {
        private readonly dsCommand Commands = new dsCommand();
        private Guid LastCommandID = Guid.Empty;

        public CommandBuilder(int ComType)
        {
            dsCommand.CommandRow Row = Commands.Command.NewCommandRow();
            LastCommandID = PCGuid.NewGuid();
            Row.CommandID = LastCommandID.ToString();
            Row.ComType = ComType;
            Commands.Command.AddCommandRow(Row);
        }

        public CommandBuilder(string CommandXML)
        {
            Commands.ReadXml(new XmlTextReader(new StringReader(CommandXML)));
            if (Commands.Command.Count > 0)
                LastCommandID = new Guid(Commands.Command[Commands.Command.Count - 1].CommandID);
        }

        public Guid GetLastCommandID
        {
            get { return LastCommandID; }
        }

        public string CommandXML
        {
            get { return Commands.GetXml(); }
        }

        public dsCommand.CommandRow[] GetCommand
        {
            get { return (dsCommand.CommandRow[])Commands.Command.Select(); }
        }

        public dsCommand.ComItemRow[] GetComItem
        {
            get { return (dsCommand.ComItemRow[])Commands.ComItem.Select(); }
        }

        /// <summary>
        /// The items of one command, in the order they were added.
        /// </summary>
        public dsCommand.ComItemRow[] GetComItemByID(Guid CommandID)
        {
            return (dsCommand.ComItemRow[])Commands.ComItem.Select("CommandID = '" + CommandID.ToString() + "'");
        }

        public void AddItem(Guid CommandID, string ItemName, string ItemValue)
        {
            AddItem(CommandID, ItemName, ItemValue, null);
        }

        public void AddItem(Guid CommandID, string ItemName, byte[] ItemBit)
        {
            AddItem(CommandID, ItemName, null, ItemBit);
        }

        /// <summary>
        /// Adds one item for each entry that BuildCommandItems put in the list.
        /// </summary>
        public void AddItem(Guid CommandID, ArrayList Items)
        {
            foreach (DictionaryEntry Item in Items)
                AddItem(CommandID, (string)Item.Key, (string)Item.Value);
        }

        private void AddItem(Guid CommandID, string ItemName, string ItemValue, byte[] ItemBit)
        {
            dsCommand.ComItemRow Row = Commands.ComItem.NewComItemRow();
            Row.CommandID = CommandID.ToString();
            Row.ItemName = ItemName;
            Row.ItemValue = ItemValue;
            Row.ItemBit = ItemBit;
            Commands.ComItem.AddComItemRow(Row);
        }

        /// <summary>
        /// Adds one (ItemName, ItemValue) entry to a list for AddItem; a null list is made.
        /// </summary>
        public static void BuildCommandItems(ref ArrayList Items, string ItemName, string ItemValue)
        {
            if (Items == null) Items = new ArrayList();
            Items.Add(new DictionaryEntry(ItemName, ItemValue));
        }
    }
}
