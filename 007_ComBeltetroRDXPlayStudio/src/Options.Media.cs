/*
 * Adds the Profiles, TV and AUX tabs to the Options form and links their controls to the stored
 * settings. Profiles are read and written through an EncoderCore instance, while the TV row and
 * the AUX schemas go through DatabaseRoutines. Both list boxes hold ComboObjects that pair a name
 * with its Guid, and selecting one fills the fields below it. Picking a video device refills the
 * matching input combo from that device's sources. A combo with nothing chosen is stored as
 * "Disabled" for devices and "-1" for inputs, and EventsManager's TV handling checks for
 * "Disabled". InitMedia needs tabOptions to exist, and it fills the device combos before restoring
 * the stored choices into them.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Com.Beltetro.RD.XPlayStudio
{
	/// <summary>
	/// The encoding profiles, the TV settings and the AUX schemas.
	/// </summary>
	public partial class Options
	{
		/// <summary>
		/// An EncoderCore built on an empty SessionInfo, used here only for device lists and for
		/// profile storage.
		/// </summary>
		private EncoderCore Encoder = new EncoderCore(new EncoderCore.SessionInfo());
		private DatabaseRoutines DB = new DatabaseRoutines();

		private System.Windows.Forms.TabPage tabProfiles = new System.Windows.Forms.TabPage("Profiles");
		public System.Windows.Forms.ListBox lstProfiles = new System.Windows.Forms.ListBox();
		public System.Windows.Forms.TextBox txtProfileName = new System.Windows.Forms.TextBox();
		public System.Windows.Forms.TextBox txtProfileDescription = new System.Windows.Forms.TextBox();
		public System.Windows.Forms.NumericUpDown numWidth = new System.Windows.Forms.NumericUpDown();
		public System.Windows.Forms.NumericUpDown numHeight = new System.Windows.Forms.NumericUpDown();
		public System.Windows.Forms.NumericUpDown numFrameRate = new System.Windows.Forms.NumericUpDown();
		public System.Windows.Forms.NumericUpDown numQuality = new System.Windows.Forms.NumericUpDown();
		public System.Windows.Forms.CheckBox chkAudioOnly = new System.Windows.Forms.CheckBox();
		public System.Windows.Forms.Button btnProfileAdd = new System.Windows.Forms.Button();
		public System.Windows.Forms.Button btnProfileChange = new System.Windows.Forms.Button();
		public System.Windows.Forms.Button btnProfileDelete = new System.Windows.Forms.Button();

		private System.Windows.Forms.TabPage tabTV = new System.Windows.Forms.TabPage("TV");
		public System.Windows.Forms.ComboBox cbTVVideo = new System.Windows.Forms.ComboBox();
		public System.Windows.Forms.ComboBox cbTVInput = new System.Windows.Forms.ComboBox();
		public System.Windows.Forms.NumericUpDown numTVChannel = new System.Windows.Forms.NumericUpDown();
		public System.Windows.Forms.ComboBox cbTVAudio = new System.Windows.Forms.ComboBox();

		private System.Windows.Forms.TabPage tabAUX = new System.Windows.Forms.TabPage("AUX");
		public System.Windows.Forms.ListBox lstAUX = new System.Windows.Forms.ListBox();
		public System.Windows.Forms.TextBox txtAUXName = new System.Windows.Forms.TextBox();
		public System.Windows.Forms.ComboBox cbAUXVideo = new System.Windows.Forms.ComboBox();
		public System.Windows.Forms.ComboBox cbAUXAudio = new System.Windows.Forms.ComboBox();
		public System.Windows.Forms.ComboBox cbAUXInput = new System.Windows.Forms.ComboBox();
		public System.Windows.Forms.Button btnAUXAdd = new System.Windows.Forms.Button();
		public System.Windows.Forms.Button btnAUXChange = new System.Windows.Forms.Button();
		public System.Windows.Forms.Button btnAUXDelete = new System.Windows.Forms.Button();

		private void InitMedia()
		{
			this.tabOptions.TabPages.AddRange(new TabPage[] { this.tabProfiles, this.tabTV, this.tabAUX });

			this.lstProfiles.SelectedIndexChanged += new System.EventHandler(this.lstProfiles_SelectedIndexChanged);
			AddRow(this.tabProfiles, 0, "Profile", this.lstProfiles);
			AddRow(this.tabProfiles, 1, "Name", this.txtProfileName);
			AddRow(this.tabProfiles, 2, "Description", this.txtProfileDescription);
			AddRow(this.tabProfiles, 3, "Width", this.numWidth);
			AddRow(this.tabProfiles, 4, "Height", this.numHeight);
			AddRow(this.tabProfiles, 5, "Frame rate", this.numFrameRate);
			AddRow(this.tabProfiles, 6, "Quality (kbps)", this.numQuality);
			// The chained assignment gives both boxes a maximum of 4096. NumericUpDown keeps its
			// default minimum of 0, and its default maximum of 100 is raised for every numeric
			// field here.
			this.numWidth.Maximum = this.numHeight.Maximum = 4096;
			this.numFrameRate.Maximum = 60;
			this.numQuality.Maximum = 100000;
			this.chkAudioOnly.Text = "Audio only";
			AddButtons(this.tabProfiles, 7, this.chkAudioOnly, this.btnProfileAdd, this.btnProfileChange, this.btnProfileDelete);
			this.btnProfileAdd.Click += new System.EventHandler(this.btnProfileAdd_Click);
			this.btnProfileChange.Click += new System.EventHandler(this.btnProfileChange_Click);
			this.btnProfileDelete.Click += new System.EventHandler(this.btnProfileDelete_Click);

			this.cbTVVideo.SelectedIndexChanged += new System.EventHandler(this.cbTVVideo_SelectedIndexChanged);
			AddRow(this.tabTV, 0, "Video device", this.cbTVVideo);
			AddRow(this.tabTV, 1, "Input", this.cbTVInput);
			AddRow(this.tabTV, 2, "Channel", this.numTVChannel);
			AddRow(this.tabTV, 3, "Audio device", this.cbTVAudio);
			this.numTVChannel.Maximum = 999;

			this.lstAUX.SelectedIndexChanged += new System.EventHandler(this.lstAUX_SelectedIndexChanged);
			this.cbAUXVideo.SelectedIndexChanged += new System.EventHandler(this.cbAUXVideo_SelectedIndexChanged);
			AddRow(this.tabAUX, 0, "Schema", this.lstAUX);
			AddRow(this.tabAUX, 1, "Name", this.txtAUXName);
			AddRow(this.tabAUX, 2, "Video device", this.cbAUXVideo);
			AddRow(this.tabAUX, 3, "Audio device", this.cbAUXAudio);
			AddRow(this.tabAUX, 4, "Input", this.cbAUXInput);
			AddButtons(this.tabAUX, 5, null, this.btnAUXAdd, this.btnAUXChange, this.btnAUXDelete);
			this.btnAUXAdd.Click += new System.EventHandler(this.btnAUXAdd_Click);
			this.btnAUXChange.Click += new System.EventHandler(this.btnAUXChange_Click);
			this.btnAUXDelete.Click += new System.EventHandler(this.btnAUXDelete_Click);

			// DropDownList stops typed text, so any selected item is one of the ComboObjects added
			// below, which Chosen and ChosenValue cast.
			foreach (ComboBox Box in new ComboBox[] { this.cbTVVideo, this.cbTVInput, this.cbTVAudio, this.cbAUXVideo, this.cbAUXAudio, this.cbAUXInput })
				Box.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// The device lists are filled before any stored value is selected, because Select can
			// only find items already in a combo.
			this.cbTVVideo.Items.AddRange(this.Encoder.GetVideoDevices(true, true).ToArray());
			this.cbTVAudio.Items.AddRange(this.Encoder.GetCDAudioDevices(true, false).ToArray());
			this.cbAUXVideo.Items.AddRange(this.Encoder.GetVideoDevices(true, false).ToArray());
			this.cbAUXAudio.Items.AddRange(this.Encoder.GetCDAudioDevices(true, false).ToArray());
			LoadProfiles();
			LoadAUX();

			// Selecting cbTVVideo fires its SelectedIndexChanged, which refills cbTVInput, so the
			// input has to be selected after the video device.
			DsXPlayStudio.TVInfoRow TV = this.DB.SelectTVInfo();
			Select(this.cbTVVideo, TV.SourceVideo);
			// Inputs are matched by shown text or by value text; a stored 2 matches an input whose
			// Value prints as "2".
			Select(this.cbTVInput, TV.TVInputSource.ToString());
			Select(this.cbTVAudio, TV.SourceAudio);
			// Setting Value throws ArgumentOutOfRangeException if the stored channel is outside 0
			// to 999.
			this.numTVChannel.Value = TV.TVChannel;
		}

		/// <summary>Puts a check box (or nothing) and Add, Change and Delete on row Row of a page.</summary>
		private static void AddButtons(Control Page, int Row, CheckBox Check, Button Add, Button Change, Button Delete)
		{
			// A check box takes row Row and moves the buttons one row down. On Profiles the box
			// sits on row 7 and the buttons on row 8, at y = 10 + 8 × 28 = 234.
			if (Check != null)
				AddRow(Page, Row++, "", Check);
			Add.Text = "Add";
			Change.Text = "Change";
			Delete.Text = "Delete";
			Button[] Buttons = new Button[] { Add, Change, Delete };
			for (int i = 0; i < Buttons.Length; i++)
			{
				// The buttons sit 85 pixels apart starting at x = 120: Add at 120, Change at 205
				// and Delete at 290.
				Buttons[i].Location = new System.Drawing.Point(120 + i * 85, 10 + Row * 28);
				Page.Controls.Add(Buttons[i]);
			}
		}

		/// <summary>Selects the item whose text (or value) is Text; a combo without it keeps none.</summary>
		private static void Select(ComboBox Box, string Text)
		{
			// There is no break, so when several items match, the last one wins. When none
			// matches, the loop leaves the current selection as it was, and every Value must be
			// non-null for ToString.
			foreach (ComboObject CO in Box.Items)
				if (CO.Display == Text || CO.Value.ToString() == Text)
					Box.SelectedItem = CO;
		}

		private static string Chosen(ComboBox Box)
		{
			// A device is stored by its shown text, not its value; nothing chosen becomes
			// "Disabled".
			return Box.SelectedItem == null ? "Disabled" : ((ComboObject)Box.SelectedItem).Display;
		}

		private static string ChosenValue(ComboBox Box)
		{
			// Nothing chosen gives "-1", which SaveTV turns into the short -1 through
			// Convert.ToInt16.
			return Box.SelectedItem == null ? "-1" : ((ComboObject)Box.SelectedItem).Value.ToString();
		}

		private static void FillInputs(ComboBox Inputs, ArrayList Sources)
		{
			Inputs.Items.Clear();
			Inputs.Items.AddRange(Sources.ToArray());
			// After a refill the first input is selected, so an input is set whenever the device
			// has any. An empty list leaves no selection, and ChosenValue then gives "-1".
			if (Inputs.Items.Count > 0)
				Inputs.SelectedIndex = 0;
		}

		#region Profiles

		private void LoadProfiles()
		{
			this.lstProfiles.Items.Clear();
			// Select() with no filter returns every row, and each ProfileID must be GUID text or
			// new Guid throws during the load.
			foreach (DsXPlayStudio.ProfileInfoRow Row in this.DB.SelectProfile().Select())
				this.lstProfiles.Items.Add(new ComboObject(Row.Name, new Guid(Row.ProfileID)));
		}

		private EncoderCore.ProfileInfo ProfileFromFields(Guid ProfileID)
		{
			EncoderCore.ProfileInfo Info = new EncoderCore.ProfileInfo();
			Info.ProfileID = ProfileID;
			Info.Name = this.txtProfileName.Text;
			Info.Description = this.txtProfileDescription.Text;
			Info.Width = (int)this.numWidth.Value;
			Info.Hight = (int)this.numHeight.Value;
			Info.FrameRate = (int)this.numFrameRate.Value;
			Info.Quality = (int)this.numQuality.Value;
			Info.IsAudioOnly = this.chkAudioOnly.Checked;
			return Info;
		}

		private void lstProfiles_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.lstProfiles.SelectedItem == null)
				return;
			// The fields are filled from Encoder.GetProfile, not from DB, using the Guid held in
			// the selected ComboObject.
			EncoderCore.ProfileInfo Info = this.Encoder.GetProfile((Guid)((ComboObject)this.lstProfiles.SelectedItem).Value);
			this.txtProfileName.Text = Info.Name;
			this.txtProfileDescription.Text = Info.Description;
			// NumericUpDown.Value throws outside Minimum to Maximum, so a stored profile must stay
			// within the limits set in InitMedia: for example a width up to 4096, a frame rate up
			// to 60 and a quality up to 100000.
			this.numWidth.Value = Info.Width;
			this.numHeight.Value = Info.Hight;
			this.numFrameRate.Value = Info.FrameRate;
			this.numQuality.Value = Info.Quality;
			this.chkAudioOnly.Checked = Info.IsAudioOnly;
		}

		private void btnProfileAdd_Click(object sender, System.EventArgs e)
		{
			// Each Add uses a new Guid, so two adds with the same name make two separate profiles.
			this.Encoder.AddProfile(ProfileFromFields(Guid.NewGuid()));
			// Profiles are written through Encoder, not DB, so DB is recreated before reloading
			// and LoadProfiles reads a new DatabaseRoutines instead of the one made before the
			// change.
			this.DB = new DatabaseRoutines();
			LoadProfiles();
		}

		private void btnProfileChange_Click(object sender, System.EventArgs e)
		{
			if (this.lstProfiles.SelectedItem == null)
				return;
			// Change keeps the selected profile's Guid and replaces all of its fields with the
			// form's current values.
			this.Encoder.UpdateProfile(ProfileFromFields((Guid)((ComboObject)this.lstProfiles.SelectedItem).Value));
			this.DB = new DatabaseRoutines();
			LoadProfiles();
		}

		private void btnProfileDelete_Click(object sender, System.EventArgs e)
		{
			if (this.lstProfiles.SelectedItem == null)
				return;
			this.Encoder.DeleteProfile((Guid)((ComboObject)this.lstProfiles.SelectedItem).Value);
			this.DB = new DatabaseRoutines();
			// LoadProfiles clears the list, so no profile is selected after an add, change or
			// delete.
			LoadProfiles();
		}

		#endregion

		#region TV

		private void cbTVVideo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			FillInputs(this.cbTVInput, this.Encoder.GetTVSources(Chosen(this.cbTVVideo), true));
		}

		/// <summary>
		/// Stores the TV settings: a new row when none is stored yet, else an update of it.
		/// </summary>
		private void SaveTV()
		{
			DsXPlayStudio.TVInfoRow Stored = this.DB.SelectTVInfo();
			// A detached row counts as nothing stored. That case gets a new braced ("B") GUID, and
			// otherwise the stored TVInfoID is kept so the update writes to the same record.
			bool IsNew = Stored.RowState == System.Data.DataRowState.Detached;
			DsXPlayStudio.TVInfoRow TV = this.DB.XPlayStudioDS.TVInfo.NewTVInfoRow();
			TV.TVInfoID = IsNew ? Guid.NewGuid().ToString("B") : Stored.TVInfoID;
			TV.SourceVideo = Chosen(this.cbTVVideo);
			TV.SourceAudio = Chosen(this.cbTVAudio);
			// With no input chosen, ChosenValue gives "-1", so TVInputSource is stored as -1.
			TV.TVInputSource = Convert.ToInt16(ChosenValue(this.cbTVInput));
			TV.TVChannel = (short)this.numTVChannel.Value;
			if (IsNew)
				this.DB.SaveRecord(TV);
			else
				this.DB.UpdateProfileInfo(TV);
		}

		#endregion

		#region AUX

		private void LoadAUX()
		{
			this.lstAUX.Items.Clear();
			foreach (DsXPlayStudio.AUXInfoRow Row in this.DB.SelectAUXInfo().Select())
				this.lstAUX.Items.Add(new ComboObject(Row.Name, new Guid(Row.AUXID)));
		}

		private void cbAUXVideo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			FillInputs(this.cbAUXInput, this.Encoder.GetTVSources(Chosen(this.cbAUXVideo), false));
		}

		private void lstAUX_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.lstAUX.SelectedItem == null)
				return;
			// [0] takes the first row found for the selected Guid, so the schema must still be
			// stored in DB.
			DsXPlayStudio.AUXInfoRow Row = this.DB.SelectAUXInfo((Guid)((ComboObject)this.lstAUX.SelectedItem).Value)[0];
			this.txtAUXName.Text = Row.Name;
			// Selecting the video device refills cbAUXInput, so the input is selected last.
			Select(this.cbAUXVideo, Row.SourceVideo);
			Select(this.cbAUXAudio, Row.SourceAudio);
			Select(this.cbAUXInput, Row.InputSource);
		}

		private DsXPlayStudio.AUXInfoRow AUXFromFields(Guid AUXID)
		{
			DsXPlayStudio.AUXInfoRow Row = this.DB.XPlayStudioDS.AUXInfo.NewAUXInfoRow();
			// AUXID is stored in braced form. LoadAUX parses it back with new Guid, and
			// GetAUXSchemaName sends this text as the schema value.
			Row.AUXID = AUXID.ToString("B");
			Row.Name = this.txtAUXName.Text;
			Row.SourceVideo = Chosen(this.cbAUXVideo);
			Row.SourceAudio = Chosen(this.cbAUXAudio);
			Row.InputSource = ChosenValue(this.cbAUXInput);
			return Row;
		}

		private void btnAUXAdd_Click(object sender, System.EventArgs e)
		{
			// Each Add makes a new schema with a new Guid even if the name repeats. DB is not
			// recreated because AUX rows are written through DB itself.
			this.DB.SaveRecord(AUXFromFields(Guid.NewGuid()));
			LoadAUX();
		}

		private void btnAUXChange_Click(object sender, System.EventArgs e)
		{
			if (this.lstAUX.SelectedItem == null)
				return;
			// Change keeps the selected schema's Guid so that UpdateAUXInfo writes to that schema.
			this.DB.UpdateAUXInfo(AUXFromFields((Guid)((ComboObject)this.lstAUX.SelectedItem).Value));
			LoadAUX();
		}

		private void btnAUXDelete_Click(object sender, System.EventArgs e)
		{
			if (this.lstAUX.SelectedItem == null)
				return;
			this.DB.DeleteAUXInfo((Guid)((ComboObject)this.lstAUX.SelectedItem).Value);
			LoadAUX();
		}

		#endregion
	}
}
