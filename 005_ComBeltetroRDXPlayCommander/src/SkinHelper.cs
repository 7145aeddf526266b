/*
 * Loads a skin description from XML and uses its SkinInfo rows (a key, a skin ID, an element type
 * and a start/end rectangle) to place WinForms controls and to hit-test screen points. The
 * constructor reads the skin once into dsSkinInfo. InitScreen then swaps the skin bitmap and, on
 * key-up when the skin ID changes, calls InitUIConponents, which hides the previous controls and
 * positions the new ones through ApplyControlPosistion and GetPosistion. CurrentSkinID is the
 * state shared by InitScreen and GetKey: hit-testing only considers rows of the skin last applied.
 * The SendCommand overloads turn a command ID and optional items into XML and queue it on the
 * communicator.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml.Serialization;
using Com.Beltetro.RD.Core.Communcations;
using static Com.Beltetro.RD.XPlayCommander.XPlayCommands;
using System.Drawing;
using System.Data;
namespace Com.Beltetro.RD.XPlayCommander
{
    public partial class SkinHelper : GlobalDeclarations
    {
        /// <summary>
        /// Holds the imported SkinInfo rows under the dsSkinInfo.xsd schema; every lookup uses its
        /// first table.
        /// </summary>
        DataSet dsSkinInfo;
        /// <summary>
        /// What is left of the loaded skin after the SkinInfo and SkinElement tables are removed in
        /// the constructor.
        /// </summary>
        DataSet dsSkin;
        /// <summary>
        /// Braced ("B" format) GUID text of the skin whose controls were last laid out; GetKey
        /// matches only rows whose SkinID equals this string.
        /// </summary>
        string CurrentSkinID = "";
        /// <summary>
        /// InitUIConponents sets OPT2IsCboxInitialized on it when the Options1 screen is shown.
        /// </summary>
        public AppStatuses CurrAppStatus = new AppStatuses();

        /// <summary>
        /// Any failure while loading is swallowed, so the object can end up with partly filled or
        /// empty DataSets.
        /// </summary>
        public SkinHelper()
        {
            try
            {
                ConfigClass CC = new ConfigClass(GlobalDeclarations.GetAppPath());
                dsSkin = new DataSet();
                dsSkinInfo = new DataSet();
                // The schema is read before the data so that columns get their declared types;
                // GetPosistion unboxes StartX and the other coordinates with (int) casts, which
                // succeed only if the stored values are boxed ints.
                dsSkin.ReadXmlSchema(GlobalDeclarations.GetAppPath() + "dsXSkin.xsd");
                // The skin file path comes from configuration, falling back to XDefault.xsk in the
                // application folder.
                dsSkin.ReadXml(CC.GetValue(GlobalDeclarations.KEY_SKIN_FILE, GlobalDeclarations.GetAppPath() + "XDefault.xsk"));
                dsSkinInfo.ReadXmlSchema(GlobalDeclarations.GetAppPath() + "dsSkinInfo.xsd");
                foreach (DataRow D in dsSkin.Tables["SkinInfo"].Rows)
                {
                    // ImportRow copies each row into the separate DataSet, so the rows survive the
                    // table removal below.
                    dsSkinInfo.Tables[0].ImportRow(D);
                }
                // Commits the imported rows so they are treated as unchanged data rather than
                // pending additions.
                dsSkinInfo.AcceptChanges();
                dsSkin.Tables.Remove("SkinInfo");
                dsSkin.Tables.Remove("SkinElement");
                dsSkin.AcceptChanges();
            }
            catch
            { }
        }

        /// <summary>
        /// Returns the rectangle and element type of the first SkinInfo row whose Key matches. A
        /// null key is treated as empty, and single quotes are doubled for the Select filter, so
        /// "A'B" becomes Key = 'A''B'. If there is no match, or any step throws (for example a
        /// non-int column), every out value is zero or empty and the result is false.
        /// </summary>
        public bool GetPosistion(string Key, out int SX, out int SY, out int EX, out int EY, out string ElementType)
        {
            try
            {
                DataRow[] DR = dsSkinInfo.Tables[0].Select("Key = '" + (Key ?? "").Replace("'", "''") + "'");
                if (DR.Length > 0)
                {

                    SX = (int)DR[0]["StartX"];
                    SY = (int)DR[0]["StartY"];
                    EX = (int)DR[0]["EndX"];
                    EY = (int)DR[0]["EndY"];
                    ElementType = DR[0]["ElementTypeID"].ToString();

                    return true;
                }
                else
                {
                    SX = 0;
                    SY = 0;
                    EX = 0;
                    EY = 0;
                    ElementType = String.Empty;
                    return false;
                }
            }
            catch
            {
                SX = 0;
                SY = 0;
                EX = 0;
                EY = 0;
                ElementType = String.Empty;
                return false;
            }
        }

        /// <summary>
        /// Moves and shows Control using the rectangle stored for Key. Width is EX - SX and height
        /// is EY - SY, so SX=10, EX=110 gives a width of 100. Check boxes and radio buttons are
        /// only moved, not resized. If Control's real type does not match the element type, the
        /// first cast throws before anything is assigned and the exception is swallowed. An element
        /// type with no case leaves the control untouched.
        /// </summary>
        public void ApplyControlPosistion(string Key, object Control)
        {
            try
            {
                int SX, SY, EX, EY;
                string Type;
                if (GetPosistion(Key, out SX, out SY, out EX, out EY, out Type))
                {
                    switch (Type)
                    {
                        case GlobalDeclarations.ELEMENT_CBOX:
                            ((ComboBox)Control).Top = SY;
                            ((ComboBox)Control).Left = SX;
                            ((ComboBox)Control).Height = (EY - SY);
                            ((ComboBox)Control).Width = (EX - SX);
                            ((ComboBox)Control).Visible = true;
                            ((ComboBox)Control).BringToFront();
                            break;
                        case GlobalDeclarations.ELEMENT_CHECKBOX:
                            ((CheckBox)Control).Top = SY;
                            ((CheckBox)Control).Left = SX;
                            ((CheckBox)Control).Visible = true;
                            ((CheckBox)Control).BringToFront();
                            break;
                        case GlobalDeclarations.ELEMENT_DATAGRID:
                            ((DataGrid)Control).Top = SY;
                            ((DataGrid)Control).Left = SX;
                            ((DataGrid)Control).Height = (EY - SY);
                            ((DataGrid)Control).Width = (EX - SX);
                            ((DataGrid)Control).Visible = true;
                            ((DataGrid)Control).BringToFront();
                            break;
                        case GlobalDeclarations.ELEMENT_EDITBOX:
                            ((TextBox)Control).Top = SY;
                            ((TextBox)Control).Left = SX;
                            ((TextBox)Control).Height = (EY - SY);
                            ((TextBox)Control).Width = (EX - SX);
                            ((TextBox)Control).Visible = true;
                            ((TextBox)Control).BringToFront();
                            break;
                        case GlobalDeclarations.ELEMENT_LISTVIEW:
                            ((ListView)Control).Top = SY;
                            ((ListView)Control).Left = SX;
                            ((ListView)Control).Height = (EY - SY);
                            ((ListView)Control).Width = (EX - SX);
                            ((ListView)Control).Visible = true;
                            ((ListView)Control).BringToFront();
                            break;
                        case GlobalDeclarations.ELEMENT_RADIOBUTTON:
                            ((RadioButton)Control).Top = SY;
                            ((RadioButton)Control).Left = SX;
                            ((RadioButton)Control).Visible = true;
                            ((RadioButton)Control).BringToFront();
                            break;
                        case GlobalDeclarations.ELEMENT_TREEVIEW:
                            ((TreeView)Control).Top = SY;
                            ((TreeView)Control).Left = SX;
                            ((TreeView)Control).Height = (EY - SY);
                            ((TreeView)Control).Width = (EX - SX);
                            ((TreeView)Control).Visible = true;
                            ((TreeView)Control).BringToFront();
                            break;
                        case GlobalDeclarations.ELEMENT_NUMERICUPDOWN:
                            ((NumericUpDown)Control).Top = SY;
                            ((NumericUpDown)Control).Left = SX;
                            ((NumericUpDown)Control).Height = (EY - SY);
                            ((NumericUpDown)Control).Width = (EX - SX);
                            ((NumericUpDown)Control).Visible = true;
                            ((NumericUpDown)Control).BringToFront();
                            break;
                    }

                }
            }
            catch
            { }
        }
        /// <summary>
        /// The skin image is replaced whenever GetSkin returns a bitmap. Controls are rebuilt only
        /// on key-up and only when the skin ID differs from CurrentSkinID, so repeated key-ups on
        /// the same skin keep the current control contents.
        /// </summary>
        public void InitScreen(string Key, frmCommander MForm, ComunicatorSXClass ClientCom, Boolean IsKeyUp, Skins SkinType)
        {
            try
            {
                Guid SkinID = Guid.Empty;
                string SkinKey = Key;
                Bitmap B;
                int SkinWidth = 0;
                int SkinHeight = 0;

                B = GetSkin(SkinKey, out SkinWidth, out SkinHeight, IsKeyUp, out SkinID);
                if (B != null)
                {

                    MForm.SkinMain.Image = B;
                    if (IsKeyUp)
                    {
                        if (CurrentSkinID != SkinID.ToString("B"))
                        {
                            InitUIConponents(MForm, ClientCom, SkinType);
                        }
                        // Recorded after InitUIConponents so that GetKey now hit-tests against
                        // this skin's rows.
                        CurrentSkinID = SkinID.ToString("B");
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Finds the first row of the current skin whose rectangle contains the point. The bounds
        /// are inclusive: for a row spanning (10,20)-(50,40), the point (50,40) matches and (51,40)
        /// does not. If no row matches, an empty string is returned. Unlike the other methods, this
        /// one has no try/catch.
        /// </summary>
        public string GetKey(int X, int Y)
        {
            DataTable DT = dsSkinInfo.Tables[0];

            DataRow[] DR = DT.Select("StartX <= " + X + " AND StartY <= " + Y + " AND EndX >= " + X + " AND EndY >= " + Y + " AND SkinID = '" + CurrentSkinID + "'");
            if (DR.Length > 0)
            {
                return DR[0]["Key"].ToString();
            }
            return String.Empty;
        }
        /// <summary>
        /// Builds the control layout for one screen. Every visible top-level control except
        /// PictureBoxes is first hidden and re-enabled, so controls from the previous screen
        /// disappear while the skin picture stays. Only the Skins values with a case get controls;
        /// any other value leaves the form with just the picture.
        /// </summary>
        public void InitUIConponents(frmCommander MForm, ComunicatorSXClass ClientCom, Skins Key)
        {
            try
            {

                ConfigClass CC = new ConfigClass(GlobalDeclarations.GetAppPath());
                foreach (Control CX in MForm.Controls)
                {
                    if (!(CX is PictureBox))
                    {
                        if (CX.Visible)
                        {
                            CX.Visible = false;
                            CX.Enabled = true;
                        }
                    }
                }

                MForm.inputPanel1.Enabled = false;
                switch (Key)
                {
                    case Skins.Files:
                        Cursor.Current = Cursors.Default;
                        ApplyControlPosistion("MPPLAYLISTS", MForm.edPlayList);
                        // The tree is reset to a single placeholder node; Files clears the list
                        // while FilesStopEvent keeps the existing nodes.
                        MForm.edPlayList.Nodes.Clear();
                        TreeNode T = new TreeNode("Loading ...");
                        MForm.edPlayList.Nodes.Add(T);
                        MForm.edPlayList.Visible = true;
                        break;
                    case Skins.FilesStopEvent:
                        Cursor.Current = Cursors.Default;
                        ApplyControlPosistion("MPPLAYLISTS", MForm.edPlayList);
                        MForm.edPlayList.Visible = true;
                        break;
                    case Skins.Options2:
                        Cursor.Current = Cursors.Default;
                        ApplyControlPosistion("OPPORT", MForm.edPortNumber);
                        ApplyControlPosistion("OPSERVERNAME", MForm.edServerName);
                        ApplyControlPosistion("OPSERVERSAROUND", MForm.lvServersAround);
                        ApplyControlPosistion("OP2SECKEY", MForm.edSecureKey);
                        // Defaults apply when the keys are absent. A non-numeric port value makes
                        // Convert.ToDecimal throw, and the catch below then skips the remaining
                        // steps of this screen.
                        MForm.edServerName.Text = CC.GetValue(GlobalDeclarations.CONFIG_SERVER_NAME, "localhost");
                        MForm.edPortNumber.Value = Convert.ToDecimal(CC.GetValue(GlobalDeclarations.CONFIG_PORT_NUMBER, "6608"));
                        MForm.edSecureKey.Text = CC.GetValue(GlobalDeclarations.CONFIG_SECURETY_KEY, "");
                        MForm.edServerName.Visible = true;
                        MForm.edPortNumber.Visible = true;
                        MForm.lvServersAround.Visible = true;
                        MForm.edSecureKey.Visible = true;
                        // These two controls are shown without being positioned from the skin.
                        MForm.ddIPAddress.Visible = true;
                        MForm.lbIPAddress.Visible = true;
                        // Under IsWin2003 the secure key field is locked with a placeholder text
                        // that overwrites the configured value loaded above.
                        if (GlobalDeclarations.IsWin2003())
                        {
                            MForm.edSecureKey.Enabled = false;
                            MForm.edSecureKey.Text = "Not required";
                        }
                        else
                        {
                            MForm.edSecureKey.Enabled = true;
                        }
                        Cursor.Current = Cursors.Default;
                        break;
                    case Skins.Options1:
                        CurrAppStatus.OPT2IsCboxInitialized = true;
                        // The wait cursor only spans queuing the two requests. Neither combo box
                        // is filled in this method.
                        Cursor.Current = Cursors.WaitCursor;
                        SendCommand(ClientCom, CommandID.GetXPlayCDDrives);
                        SendCommand(ClientCom, CommandID.GetMPProfiles);
                        Cursor.Current = Cursors.Default;
                        // The streaming port defaults to 8080; as on Options2, a non-numeric value
                        // throws and ends this case.
                        MForm.nuOP1PORT.Value = Convert.ToDecimal(CC.GetValue(GlobalDeclarations.CONFIG_STREAMING_PORT, "8080"));
                        ApplyControlPosistion("OP1PORT", MForm.nuOP1PORT);
                        ApplyControlPosistion("OP1PROFILE", MForm.cbOP1PROFILE);
                        ApplyControlPosistion("OP1CD", MForm.cbOP1CD);
                        MForm.nuOP1PORT.Visible = true;
                        MForm.cbOP1CD.Visible = true;
                        MForm.cbOP1PROFILE.Visible = true;
                        break;
                    // The CD and TV panels share the CDMEDIAINFO rectangle and control.
                    case Skins.CDPanel:
                        ApplyControlPosistion("CDMEDIAINFO", MForm.CDMEDIAINFO);
                        MForm.CDMEDIAINFO.Visible = true;
                        break;
                    case Skins.TVPanel:
                        ApplyControlPosistion("CDMEDIAINFO", MForm.CDMEDIAINFO);
                        MForm.CDMEDIAINFO.Visible = true;
                        break;
                    case Skins.AUX:
                        ApplyControlPosistion("AUXNAME", MForm.cbAUXName);
                        ApplyControlPosistion("AUXINPUT", MForm.cbAUXInput);
                        ApplyControlPosistion("AUXASOURCE", MForm.cbAUXAudio);
                        ApplyControlPosistion("AUXVSOURCE", MForm.cbAUXVideo);
                        MForm.cbAUXName.Visible = true;
                        MForm.cbAUXInput.Visible = true;
                        MForm.cbAUXAudio.Visible = true;
                        MForm.cbAUXVideo.Visible = true;
                        break;
                }
            }
            catch
            { }
        }
        /// <summary>
        /// Builds command XML for CommID, attaches the Comands list under the builder's last
        /// command ID, wraps it in an AppCommand message and enqueues it on ClientCom.WriteQueue.
        /// Nothing is written directly here, and failures are silently dropped.
        /// </summary>
        public void SendCommand(ComunicatorSXClass ClientCom, CommandID CommID, ArrayList Comands)
        {

            try
            {
                CommandBuilder CommX = new CommandBuilder((int)CommID);
                MessageClass MSG = new MessageClass(MessageType.AppCommand);
                CommX.AddItem(CommX.GetLastCommandID, Comands);
                MSG.SendMessage(CommX.CommandXML);
                ClientCom.WriteQueue.Enqueue(MSG);
            }
            catch
            { }
        }
        /// <summary>
        /// Same as the list overload, but attaches a single name/value item.
        /// </summary>
        public void SendCommand(ComunicatorSXClass ClientCom, CommandID CommID, string ItemName, string ItemValue)
        {

            try
            {
                CommandBuilder CommX = new CommandBuilder((int)CommID);
                MessageClass MSG = new MessageClass(MessageType.AppCommand);
                CommX.AddItem(CommX.GetLastCommandID, ItemName, ItemValue);
                MSG.SendMessage(CommX.CommandXML);
                ClientCom.WriteQueue.Enqueue(MSG);
            }
            catch
            { }
        }
        /// <summary>
        /// Sends the bare command ID with no items attached.
        /// </summary>
        public void SendCommand(ComunicatorSXClass ClientCom, CommandID CommID)
        {
            try
            {
                CommandBuilder CommX = new CommandBuilder((int)CommID);
                MessageClass MSG = new MessageClass(MessageType.AppCommand);

                MSG.SendMessage(CommX.CommandXML);
                ClientCom.WriteQueue.Enqueue(MSG);
            }
            catch
            { }
        }
    }
}
