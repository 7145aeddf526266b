/*
 * Defines the typed DataSet that CommandBuilder fills and carries as XML. It has a Command table
 * and a ComItem table, linked only by the CommandID string they share. TypedTable makes each table
 * create its own row class, so rows are read through typed properties and Select results can be
 * cast to typed arrays.
 */
using System;
using System.Data;

namespace Com.Beltetro.RD.Common
{
    /// <summary>
    /// A DataTable whose rows are of one typed row class, so that Select returns an array of that
    /// class.
    /// </summary>
    public class TypedTable<TRow> : DataTable where TRow : DataRow
    {
        private readonly Func<DataRowBuilder, TRow> MakeRow;

        public TypedTable(string Name, Func<DataRowBuilder, TRow> MakeRow, params DataColumn[] Columns) : base(Name)
        {
            this.MakeRow = MakeRow;
            // The columns are added here, so each table's schema is fixed when the table is built.
            this.Columns.AddRange(Columns);
        }

        public int Count
        {
            get { return this.Rows.Count; }
        }

        public TRow this[int Index]
        {
            get { return (TRow)this.Rows[Index]; }
        }

        /// <summary>
        /// GetRowType and NewRowFromBuilder together make NewRow create a TRow. The array casts in
        /// CommandBuilder depend on this.
        /// </summary>
        protected override Type GetRowType()
        {
            return typeof(TRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder Builder)
        {
            return MakeRow(Builder);
        }
    }

    /// <summary>
    /// Commands (CommandID, ComType) and their items (CommandID, ItemName, ItemValue, ItemBit).
    /// </summary>
    public class dsCommand : DataSet
    {
        /// <summary>
        /// These names must match the names given in the table constructors. They are also the
        /// element names that ReadXml and GetXml use.
        /// </summary>
        public CommandDataTable Command { get { return (CommandDataTable)Tables["Command"]; } }
        public ComItemDataTable ComItem { get { return (ComItemDataTable)Tables["ComItem"]; } }

        public dsCommand()
        {
            DataSetName = "dsCommand";
            // Command is added before ComItem.
            Tables.Add(new CommandDataTable());
            Tables.Add(new ComItemDataTable());
        }

        public class CommandDataTable : TypedTable<CommandRow>
        {
            public CommandDataTable() : base("Command", b => new CommandRow(b),
                new DataColumn("CommandID", typeof(string)), new DataColumn("ComType", typeof(int))) { }

            public CommandRow NewCommandRow() { return (CommandRow)NewRow(); }
            public void AddCommandRow(CommandRow Row) { Rows.Add(Row); }
        }

        public class ComItemDataTable : TypedTable<ComItemRow>
        {
            public ComItemDataTable() : base("ComItem", b => new ComItemRow(b),
                new DataColumn("CommandID", typeof(string)), new DataColumn("ItemName", typeof(string)),
                new DataColumn("ItemValue", typeof(string)), new DataColumn("ItemBit", typeof(byte[]))) { }

            public ComItemRow NewComItemRow() { return (ComItemRow)NewRow(); }
            public void AddComItemRow(ComItemRow Row) { Rows.Add(Row); }
        }

        public class CommandRow : DataRow
        {
            internal CommandRow(DataRowBuilder Builder) : base(Builder) { }
            public string CommandID { get { return this.Field<string>("CommandID"); } set { this["CommandID"] = value; } }
            /// <summary>
            /// Field&lt;int&gt; throws on a row whose ComType was never set, because the column
            /// then holds DBNull.
            /// </summary>
            public int ComType { get { return this.Field<int>("ComType"); } set { this["ComType"] = value; } }
        }

        public class ComItemRow : DataRow
        {
            internal ComItemRow(DataRowBuilder Builder) : base(Builder) { }
            /// <summary>
            /// CommandID holds the Guid's string form, which is what CommandBuilder's filter
            /// compares against.
            /// </summary>
            public string CommandID { get { return this.Field<string>("CommandID"); } set { this["CommandID"] = value; } }
            public string ItemName { get { return this.Field<string>("ItemName"); } set { this["ItemName"] = value; } }
            public string ItemValue { get { return this.Field<string>("ItemValue"); } set { this["ItemValue"] = value; } }
            /// <summary>
            /// ItemBit and ItemValue are separate columns; CommandBuilder leaves whichever one it
            /// was not given null.
            /// </summary>
            public byte[] ItemBit { get { return this.Field<byte[]>("ItemBit"); } set { this["ItemBit"] = value; } }
        }
    }
}
