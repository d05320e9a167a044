/*
 * Drives setup pages 2 and 3 and the submenus opened from them. Those cover sampling presets and
 * trigger settings for the USB power meter, plus the about box, on-screen keyboard, power monitor
 * view, minimise and exit. Each LoadMenu method builds a Menu whose six buttons share one handler,
 * loads it, and then calls that handler with the initial selection. The handlers set the parameter
 * labels, rebind callbacks on CurrentMenu and open other pages. Presets come from PresetPM.xml,
 * whose defaults SavePresetUSB_PM writes when loading fails, and are shown three per page.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace VECTOR
{
    public partial class PMForm : Form
    {

        //setup
        //setup2
        private void LoadMenuSetup2(int SelectedParameter)
        {
            labelMM.Text = "SETUP";

            DimmedButton(0);
            // Strings come in pairs per button: button 1 shows SamplingConfig(), button 2 the two
            // TrigConfig texts, and button 6 "Setup 2/3". All six buttons route to
            // MenuSetupButton2.
            CurrentMenu = new Menu(SamplingConfig(), "", TrigConfig(0), TrigConfig(1), "", "", "", "", "", "",
            "Setup", "2/3",
            MenuSetupButton2, MenuSetupButton2, MenuSetupButton2, MenuSetupButton2, MenuSetupButton2, MenuSetupButton2,
            Fnull, Fnull, Fnull, Fnull, Fnull, SetupParamUp, SetupParamDown,
            Fnull, Fnull, Fnull
                );



            SelectedMenu = MenuList.SETUP;
            LoadMenu(CurrentMenu);
            MenuSetupButton(SelectedParameter);


        }
        /// <summary>
        /// Buttons 1 and 2 open the preset and trigger submenus only when PMselect is the USB power
        /// meter. Button 6 goes to page 3, and the remaining buttons do nothing.
        /// </summary>
        private int MenuSetupButton2(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 1:
                    if (PMselect == USB_POWERMETER) //apertura menù preset (solo PM)
                    {
                        lblParamName.Text = STR__PRESET;
                        txtParamEdit.Text = string.Format(STR_FMT__FREQSAMPLING,
                            ((double)Freq_Sampling_Continue / 1000).ToString(TO_STR__FREQSAMPLING));
                        // PagePreset can be out of range, for example 4 after presets were
                        // reloaded with only 3 pages, so it is reset to 1 before the page is
                        // built.
                        if (PagePreset < 1 || PagePreset > TotPagePreset) { PagePreset = 1; }//! se la pagina eccede gli estremi va riportata a 1..totpage.
                        LoadMenuPreset2USB_PM(0);
                    }
                    break;
                case 2:
                    if ((PMselect == USB_POWERMETER)) //apertura menù TRIG (solo PM)
                    {
                        lblParamName.Text = "Trigger Setting";
                        // The level format has positive, negative and zero sections, so 12 shows
                        // "+12.00", -3.5 shows "-3.50" and 0 shows "+0.00".
                        txtParamEdit.Text = string.Format(STR_FMT__TRIG,
                           TrigLevel.UiVal.ToString("+##0.00;-##0.00;+##0.00"), TrigDir.ToString());
                        LoadMenuTrigSetting(0);
                    }
                    break;
                case 6:
                    {
                        LoadMenuSetup3(0);
                    }
                    break;
            }
            return 0;
        }


        //! controllo se esistono le presetload USB, altrimenti ne creo di default. (creano preset x PM)
        private void LoadPresetUSB_PM(bool retry = true)
        {
            // Reads NPreset, then Label{i}, Freq{i} and Ncamp{i} for each i, into three parallel
            // arrays of length NPreset. The arrays are replaced before the loop, so earlier
            // presets are dropped even if a later key fails.
            string label;
            string tmpFolder = DeviceInfoHw.FolderPath;
            string pathPreset = Path.Combine(tmpFolder, "PresetPM.xml");

            try
            {
                Xmlconfig serPreset = new Xmlconfig(pathPreset, false);
                // A negative NPreset makes the array allocation throw, which sends the call down
                // the default-rewrite path below.
                NPreset = serPreset.Settings["NPreset"].intValue;
                PresetNAME = new string[NPreset];
                PresetFREQ = new int[NPreset];
                PresetCAMPIONI = new int[NPreset];
                for (int i = 0; i < NPreset; i++)
                {
                    label = "Label" + i.ToString();
                    PresetNAME[i] = serPreset.Settings[label].Value;
                    label = "Freq" + i.ToString();
                    PresetFREQ[i] = serPreset.Settings[label].intValue;
                    label = "Ncamp" + i.ToString();
                    PresetCAMPIONI[i] = serPreset.Settings[label].intValue;
                }
                // TotPagePreset is NPreset divided by 3, rounded up. So 9 presets give 3 pages, 10
                // give 4, and 0 give 0.
                int modN = NPreset / 3;
                int res = NPreset - modN * 3;
                if (res > 0)
                {
                    TotPagePreset = NPreset / 3 + 1;
                }
                else
                {
                    TotPagePreset = NPreset / 3;
                }
            }
            catch (Exception)
            {
                // On any exception, the defaults are written and the load runs once more with
                // retry false. A second failure is therefore dropped instead of recursing again.
                if (retry) { SavePresetUSB_PM(); LoadPresetUSB_PM(false); }
            }
        }

        /// <summary>
        /// Writes nine default presets, where each label equals Ncamp divided by Freq. For example,
        /// 200/100000 = 0.002 gives "2ms", 1000/50000 = 0.02 gives "20ms", and 500/1000 = 0.5 gives
        /// "500ms". Errors are shown in a message box and not rethrown, so the caller still goes on
        /// to its retry.
        /// </summary>
        private void SavePresetUSB_PM()
        {
            String tmpFolder = DeviceInfoHw.FolderPath;
            String pathPreset = Path.Combine(tmpFolder, "PresetPM.xml");
            try
            {

                Xmlconfig serPreset = new Xmlconfig(pathPreset, true);

                serPreset.Settings["NPreset"].intValue = 9;

                serPreset.Settings["Label0"].Value = "2ms";
                serPreset.Settings["Freq0"].intValue = 100000;
                serPreset.Settings["Ncamp0"].intValue = 200;

                serPreset.Settings["Label1"].Value = "5ms";
                serPreset.Settings["Freq1"].intValue = 100000;
                serPreset.Settings["Ncamp1"].intValue = 500;
                serPreset.Settings["Label2"].Value = "10ms";
                serPreset.Settings["Freq2"].intValue = 100000;
                serPreset.Settings["Ncamp2"].intValue = 1000;
                serPreset.Settings["Label3"].Value = "20ms";
                serPreset.Settings["Freq3"].intValue = 50000;
                serPreset.Settings["Ncamp3"].intValue = 1000;
                serPreset.Settings["Label4"].Value = "50ms";
                serPreset.Settings["Freq4"].intValue = 20000;
                serPreset.Settings["Ncamp4"].intValue = 1000;

                serPreset.Settings["Label5"].Value = "100ms";
                serPreset.Settings["Freq5"].intValue = 10000;
                serPreset.Settings["Ncamp5"].intValue = 1000;

                serPreset.Settings["Label6"].Value = "200ms";
                serPreset.Settings["Freq6"].intValue = 5000;
                serPreset.Settings["Ncamp6"].intValue = 1000;
                serPreset.Settings["Label7"].Value = "500ms";
                serPreset.Settings["Freq7"].intValue = 1000;
                serPreset.Settings["Ncamp7"].intValue = 500;
                serPreset.Settings["Label8"].Value = "1s";
                serPreset.Settings["Freq8"].intValue = 1000;
                serPreset.Settings["Ncamp8"].intValue = 1000;

                serPreset.Save(pathPreset);
            }
            catch (Exception er)
            {
                String strErr = String.Format("Save Preset PM error:\n" + "{0}", er.Message);
                MessageBox.Show(strErr);
            }
        }

        /// <summary>
        /// Shows page PagePreset of the preset list, three presets per page on buttons 2 to 4.
        /// Button 1 holds the settings now in use, button 5 the page counter, and button 6 Back.
        /// </summary>
        private void LoadMenuPreset2USB_PM(int SelectedParameter)
        {
            labelMM.Text = "SET MODE";

            var name1 = "";
            var info1 = "";
            var name2 = "";
            var info2 = "";
            var name3 = "";
            var info3 = "";
            double samplingKHz = 0;

            // Slot k (1 to 3) is filled when (PagePreset-1)*3+k <= NPreset, and then shows index
            // (PagePreset-1)*3+k-1. For example, with 10 presets, page 4 fills only slot 1 with
            // index 9 and leaves the other two blank.
            if ((((PagePreset - 1) * 3) + 1) <= NPreset)
            {
                name1 = PresetNAME[(((PagePreset - 1) * 3))];
                samplingKHz = (double)PresetFREQ[(((PagePreset - 1) * 3))] / 1000;
                info1 = string.Format(STR_FMT__FREQSAMPLING,
                    samplingKHz.ToString(TO_STR__FREQSAMPLING)) + " " + string.Format(STR_FMT__POINTSAMPLE, PresetCAMPIONI[(((PagePreset - 1) * 3))].ToString());
            }
            else
            {
                name1 = "";
                info1 = "";
            }
            if ((((PagePreset - 1) * 3) + 2) <= NPreset)
            {
                name2 = PresetNAME[(((PagePreset - 1) * 3) + 1)];
                samplingKHz = (double)PresetFREQ[(((PagePreset - 1) * 3) + 1)] / 1000;
                info2 = string.Format(STR_FMT__FREQSAMPLING,
                    samplingKHz.ToString(TO_STR__FREQSAMPLING)) + " " + string.Format(STR_FMT__POINTSAMPLE, PresetCAMPIONI[(((PagePreset - 1) * 3) + 1)].ToString());
            }
            else
            {
                name2 = "";
                info2 = "";
            }
            if ((((PagePreset - 1) * 3) + 3) <= NPreset)
            {
                name3 = PresetNAME[(((PagePreset - 1) * 3) + 2)];
                samplingKHz = (double)PresetFREQ[(((PagePreset - 1) * 3) + 2)] / 1000;
                info3 = string.Format(STR_FMT__FREQSAMPLING,
                    samplingKHz.ToString(TO_STR__FREQSAMPLING)) + " " + string.Format(STR_FMT__POINTSAMPLE, PresetCAMPIONI[(((PagePreset - 1) * 3) + 2)].ToString());
            }
            else
            {
                name3 = "";
                info3 = "";
            }

            DimmedButton(0);
            // samplingKHz is reused for the current continuous-mode frequency, shown divided by
            // 1000.
            samplingKHz = (double)Freq_Sampling_Continue / 1000;
            CurrentMenu = new Menu(STR__PRESET,
                          string.Format(STR_FMT__FREQSAMPLING, samplingKHz.ToString(TO_STR__FREQSAMPLING)) +
                              " " + string.Format(STR_FMT__POINTSAMPLE, NSample_Continue.ToString())
            , name1, info1, name2, info2, name3, info3, "- Preset -",
                                 PagePreset.ToString() + "/" + TotPagePreset.ToString(), "- Back -", "",
                                 MenuPreset2Button, MenuPreset2Button, MenuPreset2Button, MenuPreset2Button, MenuPreset2Button, MenuPreset2Button,
                                 Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull,
                                 Fnull, Fnull);
            LoadMenu(CurrentMenu);

            // The handler runs before ClearButtonUnderline, so any underline it sets is cleared
            // here. Handlers that reload this page therefore call SetButtonUnderline after the
            // reload.
            MenuPreset2Button(SelectedParameter);
            SelectedMenu = MenuList.PRESET2;

            ClearButtonUnderline();

        }

        /// <summary>
        /// Button 1 shows the current settings, and buttons 2 to 4 apply the first, second and
        /// third preset of the current page. Button 5 moves to the next page and button 6 returns
        /// to setup page 2.
        /// </summary>
        private int MenuPreset2Button(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            ActiveControl = txtParamEdit;
            switch (SelectedParameter)
            {
                case 1:
                    lblParamName.Text = STR__PRESET;
                    // samplingKHz is declared in this case but is in scope for the whole switch.
                    // Cases 2 to 4 assign it before reading it.
                    double samplingKHz = (double)Freq_Sampling_Continue / 1000;
                    txtParamEdit.Text = string.Format(STR_FMT__FREQSAMPLING,
                                samplingKHz.ToString(TO_STR__FREQSAMPLING)) + " " +
                                string.Format(STR_FMT__POINTSAMPLE, NSample_Continue.ToString());
                    SetButtonUnderline(SelectedParameter);
                    break;
                case 2:
                    // Uses the same guard as the page labels, so pressing a blank slot changes
                    // nothing.
                    if ((((PagePreset - 1) * 3) + 1) <= NPreset)
                    {
                        Freq_Sampling_Continue = PresetFREQ[(((PagePreset - 1) * 3))];
                        samplingKHz = (double)Freq_Sampling_Continue / 1000;
                        NSample_Continue = PresetCAMPIONI[(((PagePreset - 1) * 3))];

                        // Applying a preset switches ModeWork to continuous mode and sets
                        // PMThreadCurrentStatus to SetPowerMeterParameter. After that,
                        // CalculatePeriodSampling runs with the new frequency and sample count.
                        ModeWork = MODE_CONTINUE;
                        PMThreadCurrentStatus = PMThreadStatus.SetPowerMeterParameter;
                        lblParamName.Text = STR__PRESET;
                        txtParamEdit.Text = string.Format(STR_FMT__FREQSAMPLING,
                                    samplingKHz.ToString(TO_STR__FREQSAMPLING)) + " " +
                                    string.Format(STR_FMT__POINTSAMPLE, NSample_Continue.ToString());

                        CalculatePeriodSampling();

                        // The Enter and knob callbacks are cleared, then the page is rebuilt so
                        // button 1 shows the new settings. The underline comes last because the
                        // rebuild clears it.
                        CurrentMenu.EnterFunction = Fnull;
                        CurrentMenu.KnobFunction = Fnull;
                        LoadMenuPreset2USB_PM(0);
                        SetButtonUnderline(SelectedParameter);
                    }
                    break;
                case 3:
                    if ((((PagePreset - 1) * 3) + 2) <= NPreset)
                    {
                        // The second slot uses index (PagePreset-1)*3+1. For example, page 2 gives
                        // index 4.
                        Freq_Sampling_Continue = PresetFREQ[(((PagePreset - 1) * 3) + 1)];
                        samplingKHz = (double)Freq_Sampling_Continue / 1000;
                        NSample_Continue = PresetCAMPIONI[(((PagePreset - 1) * 3) + 1)];

                        ModeWork = MODE_CONTINUE;
                        PMThreadCurrentStatus = PMThreadStatus.SetPowerMeterParameter;
                        lblParamName.Text = STR__PRESET;
                        txtParamEdit.Text = string.Format(STR_FMT__FREQSAMPLING,
                                    samplingKHz.ToString(TO_STR__FREQSAMPLING)) + " " +
                                    string.Format(STR_FMT__POINTSAMPLE, NSample_Continue.ToString());

                        CalculatePeriodSampling();

                        CurrentMenu.EnterFunction = Fnull;
                        CurrentMenu.KnobFunction = Fnull;
                        LoadMenuPreset2USB_PM(0);
                        SetButtonUnderline(SelectedParameter);
                    }
                    break;
                case 4:
                    if ((((PagePreset - 1) * 3) + 3) <= NPreset)
                    {
                        // The third slot uses index (PagePreset-1)*3+2. For example, page 3 gives
                        // index 8, the last of the nine defaults.
                        Freq_Sampling_Continue = PresetFREQ[(((PagePreset - 1) * 3) + 2)];
                        samplingKHz = (double)Freq_Sampling_Continue / 1000;
                        NSample_Continue = PresetCAMPIONI[(((PagePreset - 1) * 3) + 2)];

                        ModeWork = MODE_CONTINUE;
                        PMThreadCurrentStatus = PMThreadStatus.SetPowerMeterParameter;
                        lblParamName.Text = STR__PRESET;
                        txtParamEdit.Text = string.Format(STR_FMT__FREQSAMPLING,
                                    samplingKHz.ToString(TO_STR__FREQSAMPLING)) + " " +
                                    string.Format(STR_FMT__POINTSAMPLE, NSample_Continue.ToString());

                        CalculatePeriodSampling();

                        CurrentMenu.EnterFunction = Fnull;
                        CurrentMenu.KnobFunction = Fnull;
                        LoadMenuPreset2USB_PM(0);
                        SetButtonUnderline(SelectedParameter);
                    }
                    break;
                case 5:
                    {
                        // Pages wrap around: with 3 pages, page 3 advances to 4, which is reset to
                        // 1.
                        PagePreset++;
                        if (PagePreset > TotPagePreset) { PagePreset = 1; }
                        LoadMenuPreset2USB_PM(0);
                        break;
                    }
                case 6:
                    {
                        LoadMenuSetup2(0);
                        break;
                    }
            }
            // The whole text is selected only when nothing is selected, so an existing user
            // selection is kept.
            if (txtParamEdit.SelectionLength == 0) txtParamEdit.SelectAll();
            return 0;
        }

        private void LoadMenuTrigSetting(int SelectedParameter)
        {
            DimmedButton(0);
            // Buttons 1 to 3 show trigger level, direction and pre-trigger index, and button 6
            // goes Back. SelectedMenu is set to PRESET2 here too, the same value the preset page
            // uses.
            CurrentMenu = new Menu("Trigger Level", TrigLevel.UiVal.ToString("+##0.00;-##0.00;+##0.00"),
                                    "Trigger Dir", TrigDir.ToString(),
                                    "PreTrigger Index", Trig_PreTrigIndex.UiVal.ToString(), "", "", "", "", "- Back -", "",
                                    MenuSetTrig, MenuSetTrig, MenuSetTrig, MenuSetTrig, MenuSetTrig, MenuSetTrig,
                                    Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull,
                                    Fnull, Fnull);
            LoadMenu(CurrentMenu);

            MenuSetTrig(SelectedParameter);
            SelectedMenu = MenuList.PRESET2;
            ClearButtonUnderline();
        }

        /// <summary>
        /// Each setting rebinds CurrentMenu's callbacks. Only the level accepts Enter
        /// (SetLevelTrig); direction and pre-trigger index change through the knob alone. All three
        /// share TrigParamUp and TrigParamDown for the arrow keys.
        /// </summary>
        private int MenuSetTrig(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            ActiveControl = txtParamEdit;

            switch (SelectedParameter)
            {
                case 1:
                    lblParamName.Text = "Trigger Level";
                    txtParamEdit.Text = TrigLevel.UiVal.ToString("+##0.00;-##0.00;+##0.00");
                    CurrentMenu.EnterFunction = SetLevelTrig;
                    CurrentMenu.KnobFunction = SetLevelTrigIncr;
                    CurrentMenu.UpArrFunction = TrigParamUp;
                    CurrentMenu.DownArrFunction = TrigParamDown;
                    SetButtonUnderline(SelectedParameter);
                    break;
                case 2:
                    lblParamName.Text = "Trigger Dir";
                    txtParamEdit.Text = TrigDir.ToString();
                    CurrentMenu.EnterFunction = Fnull;
                    CurrentMenu.KnobFunction = SetDirTrigIncr;
                    CurrentMenu.UpArrFunction = TrigParamUp;
                    CurrentMenu.DownArrFunction = TrigParamDown;
                    SetButtonUnderline(SelectedParameter);
                    break;
                case 3:
                    lblParamName.Text = "PreTrigger Index";
                    txtParamEdit.Text = Trig_PreTrigIndex.UiVal.ToString();
                    CurrentMenu.EnterFunction = Fnull;
                    CurrentMenu.KnobFunction = SetPreTrigIncr;
                    CurrentMenu.UpArrFunction = TrigParamUp;
                    CurrentMenu.DownArrFunction = TrigParamDown;
                    SetButtonUnderline(SelectedParameter);
                    break;
                case 6:
                    {
                        LoadMenuSetup2(0);
                        break;
                    }
            }
            if (txtParamEdit.SelectionLength == 0) txtParamEdit.SelectAll();
            return 0;
        }

        //setup3
        private void LoadMenuSetup3(int SelectedParameter)
        {
            labelMM.Text = "SETUP";

            DimmedButton(0);
            // Buttons are About, Screen Keyboard with its Enabled/Disabled state, Power Monitor
            // with On/Off, System and Exit. Button 6 shows "Setup 3/3" and returns to the first
            // setup page through LoadMenuSetup.
            CurrentMenu = new Menu("About", "", "Screen Keyboard", KeyboardActive(), "Power Monitor", PowerActive(),
            "System", "", "Exit", "",
            "Setup",
            "3/3",
            MenuSetupButton3, MenuSetupButton3, MenuSetupButton3, MenuSetupButton3, MenuSetupButton3, MenuSetupButton3,
            Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull,
            Fnull, Fnull, Fnull);

            SelectedMenu = MenuList.SETUP;
            LoadMenu(CurrentMenu);
            MenuSetupButton3(SelectedParameter);
        }


        private int MenuSetupButton3(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 1:
                    OpenAbout();
                    break;

                case 2:  //on screen keyboard
                    // The keyboard option flag and the keyboard icon's visibility are toggled
                    // together.
                    if (EnableOnScreenKeyboard)
                    {
                        EnableOnScreenKeyboard = false;
                        pictureBoxKeyboard.Visible = false;
                    }
                    else
                    {
                        EnableOnScreenKeyboard = true;
                        pictureBoxKeyboard.Visible = true;
                    }
                    // The state text is rebuilt and the whole menu reloaded, so the second line of
                    // button 2 shows the new state.
                    CurrentMenu.Btn2BStr = KeyboardActive();
                    LoadMenu(CurrentMenu);
                    SetButtonUnderline(btn);

                    break;
                case 3: //power monitor
                    this.lblParamName.Text = "";
                    this.txtParamEdit.Text = "";

                    // Turning power monitor on sets NoGraph, enlarges the plotter over most of the
                    // form, hides panel3 and gives it a 128-byte InfoBatteria. ReadBatteryInfos
                    // fills that buffer from battery reports while NoGraph is true.
                    if (ManagementPowerActive == false)
                    {

                        ManagementPowerActive = true;
                        plotterPM.RedrawGrid();
                        this.plotterPM.NoGraph = true;
                        plotterPM.InfoBatteria = new byte[128];

                        this.plotterPM.Location = new System.Drawing.Point(11, 100);
                        this.plotterPM.Size = new System.Drawing.Size(654, 437);
                        this.plotterPM.NoteColor = Color.Gainsboro;
                        plotterPM.RedrawGrid();
                        this.plotterPM.Refresh();

                        this.panel3.Visible = false;

                    }
                    else
                    {

                        ManagementPowerActive = false;
                        plotterPM.RedrawGrid();
                        // NoGraph is cleared before InfoBatteria is set to null. That matches
                        // ReadBatteryInfos, which copies into the buffer only while NoGraph is
                        // true.
                        this.plotterPM.NoGraph = false;
                        plotterPM.InfoBatteria = null;
                        this.plotterPM.Location = new System.Drawing.Point(3, 202);
                        this.plotterPM.Size = new System.Drawing.Size(673, 272);
                        this.plotterPM.NoteColor = Color.Lime;
                        plotterPM.RedrawGrid();
                        this.plotterPM.Refresh();

                        this.panel3.Visible = true;

                    }
                    CurrentMenu.Btn3BStr = PowerActive();
                    LoadMenu(CurrentMenu);
                    SetButtonUnderline(btn);
                    break;
                case 4:
                    // The System button only minimises the window.
                    this.WindowState = FormWindowState.Minimized;
                    break;
                case 5:
                    // Uses the same exit sequence as the battery shutdown in timer1_Tick:
                    // FlagCloseSoftware first, then Close.
                    FlagCloseSoftware = true;
                    this.Close();


                    break;
                case 6:
                    {
                        LoadMenuSetup(0);
                        break;
                    }
            }
            return 0;
        }



        private void OpenAbout()
        {
            // Shows the about box modally with the device data. It is disposed explicitly because
            // a form shown with ShowDialog is not disposed when it closes.
            AboutForm aboutDlg = new AboutForm("1.0.11",
                         DeviceInfoHw.Company, DeviceInfoHw.NameProduct, DeviceInfoHw.SerialNumber,
                         DeviceInfoHw.option1, DeviceInfoHw.option2);
            aboutDlg.ShowDialog();
            aboutDlg.Dispose();
        }


        /// <summary>
        /// Supplies the label for the second line of the Screen Keyboard button, following
        /// EnableOnScreenKeyboard.
        /// </summary>
        private String KeyboardActive()
        {
            String TempStr;
            if (EnableOnScreenKeyboard == true)
            {
                TempStr = "Enabled";
            }
            else
            {
                TempStr = "Disabled";
            }
            return TempStr;
        }


        private void StartOsk(bool force)
        {

            // Does nothing while the keyboard option is off. If the keyboard process is not
            // running, it is shown. If it is running and force is false, it is hidden, so a click
            // toggles it. With force true and the process running, nothing changes.
            if (EnableOnScreenKeyboard == false) return;

            if (OskInterface.ProcessOskRunning() == false)
            {
                OskInterface.SetOnScreenKeyboardVisible(true);
                return;
            }
            if (force != true)
            {
                OskInterface.SetOnScreenKeyboardVisible(false);
                return;
            }
           
        }


        private void pictureBoxKeyboard_Click(object sender, EventArgs e)
        {
            // Both the keyboard icon and the parameter label call StartOsk without force, so each
            // click toggles the on-screen keyboard.
            StartOsk(false);
        }

        private void lblParamName_Click(object sender, EventArgs e)
        {
            StartOsk(false);
        }


        /// <summary>
        /// Supplies the label for the second line of the Power Monitor button, following
        /// ManagementPowerActive.
        /// </summary>
        private String PowerActive()
        {
            String tmpStr = "";
            if (ManagementPowerActive == true)
            {
                tmpStr = "On";
            }
            else
            {
                tmpStr = "Off";
            }
            return tmpStr;
        }

    }
}
