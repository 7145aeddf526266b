/*
 * Defines three DataSets built in code: playlists with their items, a name/value lookup list, and
 * the Studio's profile, TV and AUX settings. Each DataSet constructor adds its tables, and each
 * table property casts Tables["name"] back to the typed class, so the names used in both places
 * must match. Each table hands TypedTable a lambda that wraps a DataRowBuilder in its row class.
 * The New...Row methods cast NewRow's result to that row class, which holds only if the base table
 * builds its rows through that lambda. Most columns are strings made by StringColumns.Of; only
 * TLookup.IsFolder and the two TVInfo numbers have other types.
 */
using System;
using System.Data;
using Com.Beltetro.RD.Common;

namespace Com.Beltetro.RD.XPlayStudio
{
    /// <summary>
    /// The player's playlists (PlayList) and their media (Items).
    /// </summary>
    public class DsPlayList : DataSet
    {
        /// <summary>
        /// The cast depends on the constructor having added a table named "PlayList". If that name
        /// were missing, the indexer would give null and the property would return null.
        /// </summary>
        public PlayListDataTable PlayList { get { return (PlayListDataTable)Tables["PlayList"]; } }
        public ItemsDataTable Items { get { return (ItemsDataTable)Tables["Items"]; } }

        public DsPlayList()
        {
            DataSetName = "DsPlayList";
            Tables.Add(new PlayListDataTable());
            Tables.Add(new ItemsDataTable());
        }

        public class PlayListDataTable : TypedTable<PlayListRow>
        {
            /// <summary>
            /// No DataRelation or key constraint is declared, so nothing ties Items.PlayListID to
            /// an existing PlayList row, and duplicate IDs are not rejected.
            /// </summary>
            public PlayListDataTable() : base("PlayList", b => new PlayListRow(b), StringColumns.Of("PlayListID", "PlayListName")) { }
            public PlayListRow NewPlayListRow() { return (PlayListRow)NewRow(); }
            /// <summary>
            /// A row made by NewPlayListRow stays detached until it is passed here; Rows.Add is
            /// what puts it into the table.
            /// </summary>
            public void AddPlayListRow(PlayListRow Row) { Rows.Add(Row); }
        }

        public class ItemsDataTable : TypedTable<ItemsRow>
        {
            /// <summary>
            /// Every item field, numeric ones such as Duration, Bitrate, FileSize and UserRating
            /// included, is stored as text. EventsManager.PlayItems compares ItemType with the
            /// exact string "video", and SendCurrentMediaName sends Duration as it is.
            /// </summary>
            public ItemsDataTable() : base("Items", b => new ItemsRow(b), StringColumns.Of("ItemID", "PlayListID", "ItemType", "Title", "Album",
                "Artist", "Genre", "Duration", "URL", "Bitrate", "FileSize", "UserRating")) { }
            public ItemsRow NewItemsRow() { return (ItemsRow)NewRow(); }
            public void AddItemsRow(ItemsRow Row) { Rows.Add(Row); }
        }

        public class PlayListRow : DataRow
        {
            internal PlayListRow(DataRowBuilder Builder) : base(Builder) { }
            /// <summary>
            /// Field&lt;string&gt; returns null for a DBNull value, so a column that was never set
            /// reads as null instead of throwing; the same holds for every string getter in this
            /// file.
            /// </summary>
            public string PlayListID { get { return this.Field<string>("PlayListID"); } set { this["PlayListID"] = value; } }
            public string PlayListName { get { return this.Field<string>("PlayListName"); } set { this["PlayListName"] = value; } }
        }

        public class ItemsRow : DataRow
        {
            internal ItemsRow(DataRowBuilder Builder) : base(Builder) { }
            public string ItemID { get { return this.Field<string>("ItemID"); } set { this["ItemID"] = value; } }
            public string PlayListID { get { return this.Field<string>("PlayListID"); } set { this["PlayListID"] = value; } }
            public string ItemType { get { return this.Field<string>("ItemType"); } set { this["ItemType"] = value; } }
            public string Title { get { return this.Field<string>("Title"); } set { this["Title"] = value; } }
            public string Album { get { return this.Field<string>("Album"); } set { this["Album"] = value; } }
            public string Artist { get { return this.Field<string>("Artist"); } set { this["Artist"] = value; } }
            public string Genre { get { return this.Field<string>("Genre"); } set { this["Genre"] = value; } }
            public string Duration { get { return this.Field<string>("Duration"); } set { this["Duration"] = value; } }
            public string URL { get { return this.Field<string>("URL"); } set { this["URL"] = value; } }
            public string Bitrate { get { return this.Field<string>("Bitrate"); } set { this["Bitrate"] = value; } }
            public string FileSize { get { return this.Field<string>("FileSize"); } set { this["FileSize"] = value; } }
            public string UserRating { get { return this.Field<string>("UserRating"); } set { this["UserRating"] = value; } }
        }
    }

    /// <summary>
    /// A list of names and values sent to the Commander (TLookup: LName, lValue, IsFolder).
    /// </summary>
    public class DsLookup : DataSet
    {
        public TLookupDataTable TLookup { get { return (TLookupDataTable)Tables["TLookup"]; } }

        public DsLookup()
        {
            DataSetName = "DsLookup";
            Tables.Add(new TLookupDataTable());
        }

        public class TLookupDataTable : TypedTable<TLookupRow>
        {
            public TLookupDataTable() : base("TLookup", b => new TLookupRow(b),
                new DataColumn("LName", typeof(string)), new DataColumn("lValue", typeof(string)), new DataColumn("IsFolder", typeof(bool))) { }
            public TLookupRow NewTLookupRow() { return (TLookupRow)NewRow(); }
            public void AddTLookupRow(TLookupRow Row) { Rows.Add(Row); }
        }

        public class TLookupRow : DataRow
        {
            internal TLookupRow(DataRowBuilder Builder) : base(Builder) { }
            public string LName { get { return this.Field<string>("LName"); } set { this["LName"] = value; } }
            public string lValue { get { return this.Field<string>("lValue"); } set { this["lValue"] = value; } }
            /// <summary>
            /// Field&lt;bool&gt; throws on DBNull because bool cannot hold null, so a TLookup row
            /// needs IsFolder set before that getter is read.
            /// </summary>
            public bool IsFolder { get { return this.Field<bool>("IsFolder"); } set { this["IsFolder"] = value; } }
        }
    }

    /// <summary>
    /// The Studio's data file: encoding profiles, the TV settings and the AUX schemas.
    /// </summary>
    public class DsXPlayStudio : DataSet
    {
        public ProfileInfoDataTable ProfileInfo { get { return (ProfileInfoDataTable)Tables["ProfileInfo"]; } }
        public TVInfoDataTable TVInfo { get { return (TVInfoDataTable)Tables["TVInfo"]; } }
        public AUXInfoDataTable AUXInfo { get { return (AUXInfoDataTable)Tables["AUXInfo"]; } }

        public DsXPlayStudio()
        {
            DataSetName = "DsXPlayStudio";
            Tables.Add(new ProfileInfoDataTable());
            Tables.Add(new TVInfoDataTable());
            Tables.Add(new AUXInfoDataTable());
        }

        public class ProfileInfoDataTable : TypedTable<ProfileInfoRow>
        {
            /// <summary>
            /// ProfileID is text, but Options.LoadProfiles turns it into a Guid with new Guid(...),
            /// so every stored ID must be valid GUID text or that load throws.
            /// </summary>
            public ProfileInfoDataTable() : base("ProfileInfo", b => new ProfileInfoRow(b), StringColumns.Of("ProfileID", "Name", "Description")) { }
            public ProfileInfoRow NewProfileInfoRow() { return (ProfileInfoRow)NewRow(); }
            public void AddProfileInfoRow(ProfileInfoRow Row) { Rows.Add(Row); }
        }

        public class TVInfoDataTable : TypedTable<TVInfoRow>
        {
            /// <summary>
            /// TVChannel and TVInputSource are Int16 columns; Options.SaveTV fills them with
            /// Convert.ToInt16 and a (short) cast, so the values must fit in a short.
            /// </summary>
            public TVInfoDataTable() : base("TVInfo", b => new TVInfoRow(b), new DataColumn("TVInfoID", typeof(string)),
                new DataColumn("SourceAudio", typeof(string)), new DataColumn("SourceVideo", typeof(string)),
                new DataColumn("TVChannel", typeof(short)), new DataColumn("TVInputSource", typeof(short))) { }
            public TVInfoRow NewTVInfoRow() { return (TVInfoRow)NewRow(); }
            public void AddTVInfoRow(TVInfoRow Row) { Rows.Add(Row); }
        }

        public class AUXInfoDataTable : TypedTable<AUXInfoRow>
        {
            /// <summary>
            /// InputSource is text here, unlike TVInfo's short TVInputSource. Options stores "-1"
            /// when no input is chosen, and EventsManager.PlayAUX compares this column as text with
            /// the request's input. AUXID holds braced GUID text that LoadAUX parses back with new
            /// Guid.
            /// </summary>
            public AUXInfoDataTable() : base("AUXInfo", b => new AUXInfoRow(b), StringColumns.Of("AUXID", "Name", "SourceAudio", "SourceVideo", "InputSource")) { }
            public AUXInfoRow NewAUXInfoRow() { return (AUXInfoRow)NewRow(); }
            public void AddAUXInfoRow(AUXInfoRow Row) { Rows.Add(Row); }
        }

        public class ProfileInfoRow : DataRow
        {
            internal ProfileInfoRow(DataRowBuilder Builder) : base(Builder) { }
            public string ProfileID { get { return this.Field<string>("ProfileID"); } set { this["ProfileID"] = value; } }
            public string Name { get { return this.Field<string>("Name"); } set { this["Name"] = value; } }
            public string Description { get { return this.Field<string>("Description"); } set { this["Description"] = value; } }
        }

        public class TVInfoRow : DataRow
        {
            internal TVInfoRow(DataRowBuilder Builder) : base(Builder) { }
            public string TVInfoID { get { return this.Field<string>("TVInfoID"); } set { this["TVInfoID"] = value; } }
            public string SourceAudio { get { return this.Field<string>("SourceAudio"); } set { this["SourceAudio"] = value; } }
            public string SourceVideo { get { return this.Field<string>("SourceVideo"); } set { this["SourceVideo"] = value; } }
            /// <summary>
            /// Like IsFolder, these short getters throw when the column is DBNull, so both values
            /// must be set before a TVInfo row is read here. Options.InitMedia and
            /// EventsManager.TVPanelCommand read both of them.
            /// </summary>
            public short TVChannel { get { return this.Field<short>("TVChannel"); } set { this["TVChannel"] = value; } }
            public short TVInputSource { get { return this.Field<short>("TVInputSource"); } set { this["TVInputSource"] = value; } }
        }

        public class AUXInfoRow : DataRow
        {
            internal AUXInfoRow(DataRowBuilder Builder) : base(Builder) { }
            public string AUXID { get { return this.Field<string>("AUXID"); } set { this["AUXID"] = value; } }
            public string Name { get { return this.Field<string>("Name"); } set { this["Name"] = value; } }
            public string SourceAudio { get { return this.Field<string>("SourceAudio"); } set { this["SourceAudio"] = value; } }
            public string SourceVideo { get { return this.Field<string>("SourceVideo"); } set { this["SourceVideo"] = value; } }
            public string InputSource { get { return this.Field<string>("InputSource"); } set { this["InputSource"] = value; } }
        }
    }

    internal static class StringColumns
    {
        /// <summary>String columns of these names.</summary>
        public static DataColumn[] Of(params string[] Names)
        {
            // The columns keep the order of Names, which becomes the column order of the table,
            // and no check is made for repeated names.
            return Array.ConvertAll(Names, Name => new DataColumn(Name, typeof(string)));
        }
    }
}
