/*
 * Builds the soft-key menus for this form's file, save, preset, power, CW debug, marker layout,
 * DTF and dielectric screens, and handles their buttons and knob steps. Each LoadMenu method sets
 * the title label, dims buttons, builds a Menu from six pairs of label and value texts, six button
 * handlers and ten further callbacks, stores it in CurrentMenu, records SelectedMenu and calls
 * LoadMenu. The matching button handler records SelectedButton (the CW handler does not), then
 * either opens another menu or binds CurrentMenu.EnterFunction and KnobFunction to a setter for
 * the value shown in txtParamEdit. Setters write shared value objects such as Range, Dielectric,
 * Window and CwStopPointIdx, clamp them, refresh frequencies, markers and plot, and rebuild the
 * menu so its texts show the new value.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Keys = System.Windows.Forms.Keys;
using System.IO;
using System.Drawing;
using System.Collections.Concurrent;

namespace VECTOR
{
    public partial class DTFForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// The three Load*Mode methods differ only in the id stored in NewInstrumentModeId. Setting
        /// DialogResult to OK closes the form when it was shown with ShowDialog, so the opener can
        /// read the chosen id afterwards.
        /// </summary>
        private void LoadPMMode()
        {
            NewInstrumentModeId = 3;
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }
        private void LoadGPSMapMode()
        {
            NewInstrumentModeId = 4;
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void LoadDTFMode()
        {
            NewInstrumentModeId = 5;
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// Top-level FILE menu. Only buttons 1 (Preset) and 2 (Save) have labels, and all six
        /// buttons route to MenuUtilityButton.
        /// </summary>
        private void LoadMenuUtility(int SelectedParameter)
        {
            labelMM.Text = "FILE";

            DimmedButton(0);
            CurrentMenu = new Menu("Preset", "", "Save", "", "", "",
                "", "", "", "", "", "",
                MenuUtilityButton, MenuUtilityButton, MenuUtilityButton, MenuUtilityButton, MenuUtilityButton, MenuUtilityButton,
                Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);

            SelectedMenu = MenuList.UTILITY;

            LoadMenu(CurrentMenu);

            // Removes the underline and empties the parameter editor so nothing from the previous
            // menu's editing stays on screen. Focusing the label takes keyboard focus off
            // txtParamEdit.
            ClearButtonUnderline();
            txtParamEdit.Text = "";
            lblParamName.Text = "";
            lblParamName.Focus();
        }

        /// <summary>
        /// Buttons 1 and 2 open their submenus, passing 0 so neither starts with a button
        /// pre-selected. Buttons 3 to 6 only update SelectedButton. Like every handler in this
        /// file, it returns 0.
        /// </summary>
        private int MenuUtilityButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            switch (SelectedParameter)
            {
                case 1:
                    LoadMenuPreset(0);
                    break;
                case 2:
                    LoadMenuSave(0);
                    break;
                case 3:
                    break;
                case 4:
                    break;
                case 5:
                    break;
                case 6:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Operator and Site carry OperatorName and Site as their value texts. When SaveOperator or
        /// SaveSite rebuilds this menu, the new value therefore appears on the button. Button 6
        /// returns to the FILE menu.
        /// </summary>
        private void LoadMenuSave(int SelectedParameter)
        {
            labelMM.Text = "SAVE";

            DimmedButton(0);
            CurrentMenu = new Menu("Print screen", "", "Trace", "", "Report", "", "Operator", OperatorName, "Site", Site, "- Back -",
                "", MenuSaveButton, MenuSaveButton, MenuSaveButton, MenuSaveButton, MenuSaveButton, MenuSaveButton,
                Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);

            SelectedMenu = MenuList.SAVE;

            LoadMenu(CurrentMenu);

            ClearButtonUnderline();

            txtParamEdit.Text = "";
            lblParamName.Text = "";
            lblParamName.Focus();
        }
        private int MenuSaveButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            switch (SelectedParameter)
            {
                // StartOsk(true) runs before saving the screen and the trace. It is not called for
                // the report.
                case 1:
                    StartOsk(true);
                    SaveGraphics();
                    break;
                case 2:
                    StartOsk(true);
                    SaveTrace();
                    break;
                case 3:
                    SaveReport();
                    break;
                case 4:
                    // Operator and Site share one editing pattern. The current value goes into the
                    // editor, txtParamEdit becomes active, and Enter is bound to the matching save
                    // method. The text is fully selected so typing replaces it. Then the button is
                    // underlined and the on-screen keyboard is started.
                    lblParamName.Text = "Operator";
                    // When the editor holds exactly "---", that text is kept instead of being
                    // overwritten by the stored name.
                    if (txtParamEdit.Text != "---") txtParamEdit.Text = OperatorName;

                    ActiveControl = txtParamEdit;
                    CurrentMenu.EnterFunction = SaveOperator;

                    if (txtParamEdit.SelectionLength == 0) txtParamEdit.SelectAll();
                    SetButtonUnderline(SelectedParameter);
                    StartOsk(true);
                    break;
                case 5:
                    lblParamName.Text = "Site";
                    if (txtParamEdit.Text != "---") txtParamEdit.Text = Site;

                    ActiveControl = txtParamEdit;
                    CurrentMenu.EnterFunction = SaveSite;

                    if (txtParamEdit.SelectionLength == 0) txtParamEdit.SelectAll();
                    SetButtonUnderline(SelectedParameter);
                    StartOsk(true);
                    break;
                case 6:
                    LoadMenuUtility(0);
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Enter handler for the Operator field. It stores the editor text as typed, empty text
        /// included. It then rebuilds the Save menu, which clears the editor and shows the new name
        /// on button 4.
        /// </summary>
        private int SaveOperator(double coeff)
        {
            OperatorName = txtParamEdit.Text;
            LoadMenuSave(0);
            return 0;
        }

        /// <summary>
        /// Enter handler for the Site field. It follows the same steps as SaveOperator and shows
        /// the result on button 5.
        /// </summary>
        private int SaveSite(double coeff)
        {
            Site = txtParamEdit.Text;
            LoadMenuSave(0);
            return 0;
        }

        /// <summary>
        /// Unlike the list-style menus, this one opens with the requested button already active. It
        /// underlines SelectedParameter, loads the menu, and then runs MenuPowerButton with the
        /// same number so the editor is primed at once. PowerParamUp and PowerParamDw take two of
        /// the trailing callback slots.
        /// </summary>
        private void LoadMenuPower(int SelectedParameter)
        {
            labelMM.Text = "POWER";

            DimmedButton(0);
            CurrentMenu = new Menu("Output Level", FormatPowerLevel(OutputPower.UiVal), "", "", "", "", "", "", "", "", "", "",
                MenuPowerButton, MenuPowerButton, MenuPowerButton, MenuPowerButton, MenuPowerButton, MenuPowerButton,
                Fnull, Fnull, Fnull, Fnull, Fnull, PowerParamUp, PowerParamDw, Fnull, Fnull, Fnull);

            SelectedMenu = MenuList.POWER;
            SetButtonUnderline(SelectedParameter);

            LoadMenu(CurrentMenu);

            MenuPowerButton(SelectedParameter);
        }
        /// <summary>
        /// Only button 1 (Output Level) does anything. It shows the formatted OutputPower.UiVal,
        /// binds Enter to SetPowerLevel and the knob to SetPowerLevelIncr, and selects the text.
        /// ActiveControl moves to txtParamEdit for every button number, including the empty ones
        /// and 0.
        /// </summary>
        int MenuPowerButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;

            ActiveControl = txtParamEdit;

            switch (SelectedParameter)
            {
                case 1:
                    lblParamName.Text = "Output Level";
                    txtParamEdit.Text = FormatPowerLevel(OutputPower.UiVal);
                    CurrentMenu.EnterFunction = SetPowerLevel;
                    CurrentMenu.KnobFunction = SetPowerLevelIncr;
                    SetButtonUnderline(SelectedParameter);
                    txtParamEdit.SelectAll();
                    break;
                case 2: break;
                case 3: break;
                case 4: break;
                case 5: break;
                case 6: break;
            }
            return 0;
        }

        /// <summary>
        /// Preset menu. Load and Save act directly on buttons 1 and 2, and button 6 goes back to
        /// the FILE menu.
        /// </summary>
        private void LoadMenuPreset(int SelectedParameter)
        {
            labelMM.Text = "PRESET";

            DimmedButton(0);
            CurrentMenu = new Menu("Load", "", "Save", "", "", "", "", "", "", "", "- Back -", "",
                MenuPresetButton, MenuPresetButton, MenuPresetButton, MenuPresetButton, MenuPresetButton, MenuPresetButton,
                Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.SAVE;

            LoadMenu(CurrentMenu);

            ClearButtonUnderline();

            txtParamEdit.Text = "";
            lblParamName.Text = "";
            lblParamName.Focus();
        }
        /// <summary>
        /// Buttons 3 to 5 have no case, so pressing them only updates SelectedButton.
        /// </summary>
        private int MenuPresetButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            switch (SelectedParameter)
            {
                case 1:
                    LoadPreset();
                    break;
                case 2:
                    SavePreset();
                    break;
                case 6:
                    LoadMenuUtility(0);
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Button 1 toggles CW debug, and its label names the action it will perform: Disable while
        /// CwDbgFlg is set, Enable otherwise. Button 2 edits CwStopPointIdx. Only these two buttons
        /// get MenuCwButton; the other four get Fnull.
        /// </summary>
        private int LoadMenuCw(int SelectedParameter)
        {
            labelMM.Text = "CW DBG";
            string btnTxt = (CwDbgFlg) ? "Disable" : "Enable";
            {
                DimmedButton(0);
                CurrentMenu = new Menu(btnTxt, "", "Stop Point Idx", string.Format("{0}", CwStopPointIdx.UiVal.ToString()), "", "", "", "", "", "", "", "",
                                      MenuCwButton, MenuCwButton, Fnull, Fnull, Fnull, Fnull,
                                      Fnull, Fnull, Fnull, Fnull, Fnull, CwIdxUp, CwIdxDw, Fnull, Fnull, Fnull);
                LoadMenu(CurrentMenu);

                // Primes the editor for the requested button. With 0 the default branch clears the
                // editor; with 2 the index editor opens again.
                MenuCwButton(SelectedParameter);
                SelectedMenu = MenuList.CW_DBG;
            }
            return 0;
        }

        /// <summary>
        /// Case 1 flips CwDbgFlg, raises SetMeasFlag and rebuilds the menu with 0. That rebuild
        /// refreshes the Enable/Disable label and clears the editor through the default branch.
        /// </summary>
        private int MenuCwButton(int SelectedParameter)
        {
            switch (SelectedParameter)
            {
                case 1:
                    CwDbgFlg = !CwDbgFlg;
                    SetMeasFlag = true;
                    LoadMenuCw(0);
                    break;
                case 2:
                    lblParamName.Text = "CW POINT IDX";
                    txtParamEdit.Text = string.Format("{0}", CwStopPointIdx.UiVal.ToString());
                    CurrentMenu.EnterFunction = SetCwStopPointIdx;
                    CurrentMenu.KnobFunction = SetCwStopPointIdxIncr;
                    SetButtonUnderline(SelectedParameter);
                    break;
                default:
                    {
                        lblParamName.Text = "";
                        txtParamEdit.Text = "";
                    }
                    break;
            }

            // Only the index editor takes focus with all of its text selected, so typed digits
            // replace the shown index.
            if (SelectedParameter == 2)
            {
                ActiveControl = txtParamEdit;
                txtParamEdit.SelectAll();
            }

            return 0;
        }

        /// <summary>
        /// Enter handler for the CW stop point index. ExtractNumFromString pulls a numeric string
        /// from the editor, and Convert.ToInt32 parses it. A parse exception returns without
        /// rebuilding the menu. If extraction fails, nothing is stored, but the menu is still
        /// rebuilt at button 2, which puts the current index back in the editor.
        /// </summary>
        int SetCwStopPointIdx(double coeff)
        {
            string str;
            double val = 0;
            string OutStr = "";
            if (ExtractNumFromString(txtParamEdit.Text, out OutStr))
                try
                {
                    val = Convert.ToInt32(OutStr);

                    // The accepted range is 0 up to SweepPointN.UiVal minus one. With 201 sweep
                    // points, for example, 200 is stored and 201 shows the warning and returns
                    // without rebuilding the menu.
                    if (val < 0 || val >= SweepPointN.UiVal)
                    {
                        str = string.Format("Please select a value between 0 and {0}",
                            SweepPointN.UiVal.ToString());
                        System.Windows.Forms.MessageBox.Show(str,
                            "Warning",
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Exclamation);
                        return 0;
                    }

                    // SetMeasFlag is raised only after a value that passed the range check has
                    // been stored.
                    CwStopPointIdx.UiVal = (ushort)val;
                    SetMeasFlag = true;
                }
                catch (Exception)
                {
                    return 0;
                }

            LoadMenuCw(2);
            return 0;
        }

        /// <summary>
        /// Knob handler for the index. It steps CwStopPointIdx by IncCount in the given direction
        /// using the value object's own Incr, and no range check is made here. It then calls
        /// LoadMenuCwCb with button 2 and raises SetMeasFlag.
        /// </summary>
        int SetCwStopPointIdxIncr(IncrDirection IncrDir, double IncCount)
        {
            CwStopPointIdx.Incr(IncrDir, IncCount);
            LoadMenuCwCb(2);
            SetMeasFlag = true;
            return 0;
        }

        /// <summary>
        /// The Up and Down callbacks step by exactly one, and only while SelectedButton is 2.
        /// Afterwards the text is selected again unless a selection already exists, so the next
        /// typed entry replaces it.
        /// </summary>
        int CwIdxUp(double coeff)
        {
            switch (SelectedButton)
            {
                case 2:
                    SetCwStopPointIdxIncr(IncrDirection.Up, 1);
                    if (txtParamEdit.SelectionLength == 0) txtParamEdit.SelectAll();
                    break;
            }

            return 0;
        }

        int CwIdxDw(double coeff)
        {
            switch (SelectedButton)
            {
                case 2:
                    SetCwStopPointIdxIncr(IncrDirection.Down, 1);
                    if (txtParamEdit.SelectionLength == 0) txtParamEdit.SelectAll();
                    break;
            }

            return 0;
        }

        /// <summary>
        /// First of two marker-layout pages. Buttons 1 to 4 carry images instead of text, button 5
        /// ("1/2") moves to page 2, and button 6 goes back to the marker menu.
        /// </summary>
        private void LoadMenuMkLayout1(int SelectedParameter)
        {
            labelMM.Text = "MK LAYOUT";

            DimmedButton(0);
            CurrentMenu = new Menu("", "", "", "", "", "", "", "",
                "- Layout -", "1/2", "- Back -", "",
                MenuMkLayout1Button, MenuMkLayout1Button, MenuMkLayout1Button, MenuMkLayout1Button, MenuMkLayout1Button, MenuMkLayout1Button,
                Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);

            CurrentMenu.SetButtonImages("Img1UL", "Img1UR", "Img1DL", "Img1DR", "", "");
            SelectedMenu = MenuList.MKLAYOUT1;

            LoadMenu(CurrentMenu);

            ClearButtonUnderline();
            txtParamEdit.Text = "";
            lblParamName.Text = "";
            lblParamName.Focus();
        }
        /// <summary>
        /// Buttons 1 to 4 each pick a one-column marker layout in a different corner of plotter1.
        /// The menu stays open, so layouts can be tried in turn.
        /// </summary>
        private int MenuMkLayout1Button(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            switch (SelectedParameter)
            {
                case 1:
                    plotter1.MarkerLayout = EVRIVEX_FastPlotterControl.MarkerLayouts.OneColumnTopLeft;
                    break;
                case 2:
                    plotter1.MarkerLayout = EVRIVEX_FastPlotterControl.MarkerLayouts.OneColumnTopRight;
                    break;
                case 3:
                    plotter1.MarkerLayout = EVRIVEX_FastPlotterControl.MarkerLayouts.OneColumnBottomLeft;
                    break;
                case 4:
                    plotter1.MarkerLayout = EVRIVEX_FastPlotterControl.MarkerLayouts.OneColumnBottomRight;
                    break;
                case 5:
                    LoadMenuMkLayout2(0);
                    break;
                case 6:
                    LoadMenuNormalMarker_3();
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Second layout page. Only buttons 1 and 2 have images. Button 5 leads back to page 1, so
        /// the Layout button cycles between the two pages.
        /// </summary>
        private void LoadMenuMkLayout2(int SelectedParameter)
        {
            labelMM.Text = "MK LAYOUT";

            DimmedButton(0);
            CurrentMenu = new Menu("", "", "", "", "", "", "", "",
                "- Layout -", "2/2", "- Back -", "",
                MenuMkLayout2Button, MenuMkLayout2Button, MenuMkLayout2Button, MenuMkLayout2Button, MenuMkLayout2Button, MenuMkLayout2Button,
                Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            CurrentMenu.SetButtonImages("Img2UP", "Img2DW", "", "", "", "");
            SelectedMenu = MenuList.MKLAYOUT2;

            LoadMenu(CurrentMenu);

            ClearButtonUnderline();
            txtParamEdit.Text = "";
            lblParamName.Text = "";
            lblParamName.Focus();
        }
        /// <summary>
        /// Buttons 1 and 2 select the two-column layouts at the top or bottom. Buttons 3 and 4 have
        /// no case and change nothing.
        /// </summary>
        private int MenuMkLayout2Button(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            switch (SelectedParameter)
            {
                case 1:
                    plotter1.MarkerLayout = EVRIVEX_FastPlotterControl.MarkerLayouts.TwoColumnsTop;
                    break;
                case 2:
                    plotter1.MarkerLayout = EVRIVEX_FastPlotterControl.MarkerLayouts.TwoColumnsBottom;
                    break;
                case 5:
                    LoadMenuMkLayout1(0);
                    break;
                case 6:
                    LoadMenuNormalMarker_3();
                    break;
            }
            return 0;
        }

        /// <summary>
        /// The shown text is the DTFWindow member name. If the cast value has no named member, the
        /// number itself is shown.
        /// </summary>
        string GetWindowName(DTFWindow win)
        {
            return win.ToString();
        }

        string GetDtfModeName(DTFMode mode)
        {
            return mode.ToString();
        }

        /// <summary>
        /// Main DTF menu. Its value texts show the dielectric, range, window and DTF mode, and the
        /// trailing callbacks include DtfParamUp, DtfParamDown and EnterRangeIncrStep. After the
        /// menu loads, MenuDtfButton reopens the editor for the requested button, and SelectedMenu
        /// is set only after that handler has run.
        /// </summary>
        private void LoadMenuDtf(int SelectedParameter)
        {
            labelMM.Text = "DTF";

            DimmedButton(0);
            CurrentMenu = new Menu(STR__DIELECTRIC,
                                   string.Format(STR_FMT__DIELECTRIC, Dielectric.UiVal.ToString(TO_STR__DIELECTRIC)),
                                   STR__RANGE,
                                   string.Format(STR_FMT__RANGE, Range.UiVal.ToString(TO_STR__RANGE)),
                                   STR__WINDOW,
                                   GetWindowName((DTFWindow)Window.UiVal),
                                   "Single Shot",
                                   "",
                                   "Load File",
                                   "",
                                   STR__DTF_MODE,
                                   GetDtfModeName(DtfMode),
                                   MenuDtfButton, MenuDtfButton, MenuDtfButton, MenuDtfButton, MenuDtfButton, MenuDtfButton,
                                   Fnull, Fnull, Fnull, Fnull, Fnull, DtfParamUp, DtfParamDown, EnterRangeIncrStep, Fnull, Fnull);

            LoadMenu(CurrentMenu);

            MenuDtfButton(SelectedParameter);
            SelectedMenu = MenuList.DTF;
        }

        private int MenuDtfButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;

            // Focus moves to the editor before the switch, so it happens for every button number.
            ActiveControl = txtParamEdit;
            DTFMode tmpmode;

            switch (SelectedParameter)
            {
                // Dielectric opens a submenu instead of editing in place. PageDielectric is first
                // forced into 1 to TotPageDielectric so the cable indexing in LoadMenuDielectric
                // starts from a valid page. LoadMenuDielectric(1) then builds a new CurrentMenu,
                // and through MenuDielectricButton(1) it binds the same two setters on that new
                // menu.
                case 1:
                    lblParamName.Text = STR__DIELECTRIC;
                    txtParamEdit.Text = string.Format(STR_FMT__DIELECTRIC, Dielectric.UiVal.ToString(TO_STR__DIELECTRIC));
                    CurrentMenu.EnterFunction = SetDielectric;
                    CurrentMenu.KnobFunction = SetDielectricIncr;

                    if (PageDielectric < 1 || PageDielectric > TotPageDielectric)
                    {
                        PageDielectric = 1;
                    }
                    LoadMenuDielectric(1);
                    break;

                case 2:
                    // SetIncrFlg switches this button between editing the range and editing its
                    // step (Range.IncrStep). Both modes bind SetRange and SetRangeIncr, and
                    // SetRangeIncr checks the same flag.
                    if (!SetIncrFlg)
                    {
                        lblParamName.Text = STR__RANGE;
                        txtParamEdit.Text = string.Format(STR_FMT__RANGE,
                                                      Range.UiVal.ToString(TO_STR__RANGE));
                    }
                    else
                    {
                        lblParamName.Text = STR__RANGE_STEP;
                        txtParamEdit.Text = string.Format(STR_FMT__RANGE, Range.IncrStep.ToString(TO_STR__RANGE));
                    }
                    CurrentMenu.EnterFunction = SetRange;
                    CurrentMenu.KnobFunction = SetRangeIncr;
                    SetButtonUnderline(SelectedParameter);
                    break;

                case 3:
                    lblParamName.Text = STR__WINDOW;
                    txtParamEdit.Text = GetWindowName((DTFWindow)Window.UiVal);
                    CurrentMenu.EnterFunction = SetWindow;
                    CurrentMenu.KnobFunction = SetWindowIncr;
                    SetButtonUnderline(SelectedParameter);
                    break;

                case 4:
                    // Single Shot sets the mode and raises singleShotFlag. btn6.Text2 is written
                    // directly, so the mode button's value text changes without rebuilding the
                    // menu.
                    DtfMode = DTFMode.SingleShot;
                    singleShotFlag = true;
                    lblParamName.Text = STR__DTF_MODE;
                    txtParamEdit.Text = GetDtfModeName(DtfMode);
                    CurrentMenu.EnterFunction = Fnull;
                    CurrentMenu.KnobFunction = Fnull;
                    SetButtonUnderline(SelectedParameter);
                    btn6.Text2 = GetDtfModeName(DtfMode);
                    break;

                case 5:
                    // A negative result from DTF_LoadFile counts as failure. In that case the
                    // previous mode is restored and SweepPointN.HwVal is zeroed. On success,
                    // DtfMode stays at whatever value it holds after the call.
                    tmpmode = DtfMode;
                    if (DTF_LoadFile() < 0)
                    {
                        DtfMode = tmpmode;
                        SweepPointN.HwVal = 0;
                    }
                    lblParamName.Text = STR__DTF_MODE;
                    txtParamEdit.Text = GetDtfModeName(DtfMode);
                    CurrentMenu.EnterFunction = Fnull;
                    CurrentMenu.KnobFunction = Fnull;
                    SetButtonUnderline(SelectedParameter);
                    btn6.Text2 = GetDtfModeName(DtfMode);
                    break;

                case 6:
                    // The mode changes only when button 6 is pressed while SelectedButton_Old
                    // equals SelectedButton. Otherwise the press just shows the current mode.
                    // FromFile and SingleShot both return to Auto. Leaving FromFile also zeroes
                    // the sweep point count and the four frequency hardware values and
                    // reinitialises the plot.
                    if (SelectedButton_Old == SelectedButton)
                    {
                        switch (DtfMode)
                        {
                            case DTFMode.Auto:
                                break;
                            case DTFMode.FromFile:
                                DtfMode = DTFMode.Auto;
                                SweepPointN.HwVal = 0;
                                StartFrequency.HwVal = 0;
                                StopFrequency.HwVal = 0;
                                CenterFrequency.HwVal = 0;
                                FrequencySpan.HwVal = 0;
                                InitPlotCb(true);
                                break;
                            case DTFMode.SingleShot:
                                DtfMode = DTFMode.Auto;
                                break;
                        }
                    }
                    lblParamName.Text = STR__DTF_MODE;
                    txtParamEdit.Text = GetDtfModeName(DtfMode);
                    CurrentMenu.EnterFunction = Fnull;
                    CurrentMenu.KnobFunction = Fnull;
                    SetButtonUnderline(SelectedParameter);
                    btn6.Text2 = GetDtfModeName(DtfMode);
                    break;

                default:
                    lblParamName.Text = "";
                    txtParamEdit.Text = "";
                    break;
            }

            // Selects the editor text only when nothing is already selected, leaving an existing
            // partial selection alone.
            if (txtParamEdit.SelectionLength == 0) txtParamEdit.SelectAll();

            return 0;
        }

        /// <summary>
        /// Pages through the cable table three entries at a time. Page p shows CABLENAME and
        /// CABLEVAL at indices 3(p-1), 3(p-1)+1 and 3(p-1)+2, with blanks once an index reaches
        /// NCable. With NCable = 7 on page 3, index 6 is shown and slots 7 and 8 are blank. The
        /// "0.###" format drops trailing zeros, so 2.250 shows as 2.25.
        /// </summary>
        private void LoadMenuDielectric(int SelectedParameter)
        {
            labelMM.Text = "DIELETRIC MODE";

            // TraceSelected counts from 1, while TraceDielectricVector is indexed from 0. Each
            // entry records the button the trace last used: 0 means manual entry, and 1 to 3 mean
            // a cable slot.
            int TmpSelectedTrace = TraceSelected - 1;

            string cableName1;
            if ((PageDielectric - 1) * 3 < NCable)
            {
                cableName1 = CABLENAME[(PageDielectric - 1) * 3];
            }
            else
            {
                cableName1 = "";
            }
            string cableName2;
            if ((PageDielectric - 1) * 3 + 1 < NCable)
            {
                cableName2 = CABLENAME[(PageDielectric - 1) * 3 + 1];
            }
            else
            {
                cableName2 = "";
            }
            string cableName3;
            if ((PageDielectric - 1) * 3 + 2 < NCable)
            {
                cableName3 = CABLENAME[(PageDielectric - 1) * 3 + 2];
            }
            else
            {
                cableName3 = "";
            }
            string cableName1_value;
            if ((PageDielectric - 1) * 3 < NCable)
            {
                cableName1_value = CABLEVAL[(PageDielectric - 1) * 3].ToString("0.###");
            }
            else
            {
                cableName1_value = "";
            }
            string cableName2_value;
            if ((PageDielectric - 1) * 3 + 1 < NCable)
            {
                cableName2_value = CABLEVAL[(PageDielectric - 1) * 3 + 1].ToString("0.###");
            }
            else
            {
                cableName2_value = "";
            }
            string cableName3_value;
            if ((PageDielectric - 1) * 3 + 2 < NCable)
            {
                cableName3_value = CABLEVAL[(PageDielectric - 1) * 3 + 2].ToString("0.###");
            }
            else
            {
                cableName3_value = "";
            }

            DimmedButton(0);
            CurrentMenu = new Menu(STR__DIELECTRIC,
                                    string.Format(STR_FMT__DIELECTRIC,
                                    Dielectric.UiVal.ToString(TO_STR__DIELECTRIC)),
                                    cableName1,
                                    cableName1_value,
                                    cableName2,
                                    cableName2_value,
                                    cableName3,
                                    cableName3_value,
                                    "- Dielectric -",
                                    PageDielectric + "/" + TotPageDielectric.ToString(),
                                    "- Back -",
                                    "",
                                    MenuDielectricButton,
                                    MenuDielectricButton,
                                    MenuDielectricButton,
                                    MenuDielectricButton,
                                    MenuDielectricButton,
                                    MenuDielectricButton,
                                    Fnull, Fnull, Fnull, Fnull, Fnull, DtfParamUp2, DtfParamDown2, Fnull, Fnull, Fnull);

            LoadMenu(CurrentMenu);
            // Callers pass 1 (from the DTF menu) or 0 (after paging), so this call never
            // re-applies a cable value. With 1 it rebinds the free-entry setters.
            MenuDielectricButton(SelectedParameter);
            SelectedMenu = MenuList.DTF;

            ClearButtonUnderline();

            // The underline goes on the button the current trace last chose, which is the stored
            // value plus one. A stored 2 underlines button 3, the second cable slot on the page.
            SetButtonUnderline(TraceDielectricVector[TmpSelectedTrace] + 1);
        }

        /// <summary>
        /// Button 1 keeps free entry through SetDielectric and the knob. Buttons 2 to 4 copy one
        /// cable's CABLEVAL into Dielectric.UiVal, fill the editor, apply the value with
        /// SetDielectric(1), and leave Enter and the knob bound to Fnull. A blank slot, whose index
        /// has reached NCable, is ignored.
        /// </summary>
        private int MenuDielectricButton(int SelectedParameter)
        {
            int TmpSelectedTrace = TraceSelected - 1;

            SelectedButton = SelectedParameter;

            ActiveControl = txtParamEdit;
            switch (SelectedParameter)
            {
                case 1:
                    lblParamName.Text = STR__DIELECTRIC;
                    txtParamEdit.Text = string.Format(STR_FMT__DIELECTRIC,
                                                      Dielectric.UiVal.ToString(TO_STR__DIELECTRIC));
                    CurrentMenu.EnterFunction = SetDielectric;
                    CurrentMenu.KnobFunction = SetDielectricIncr;

                    SetButtonUnderline(SelectedParameter);
                    TraceDielectricVector[TmpSelectedTrace] = 0;
                    break;

                case 2:
                    if ((PageDielectric - 1) * 3 < NCable)
                    {
                        Dielectric.UiVal = CABLEVAL[(PageDielectric - 1) * 3];
                        lblParamName.Text = STR__DIELECTRIC;
                        txtParamEdit.Text = string.Format(STR_FMT__DIELECTRIC,
                                                     Dielectric.UiVal.ToString(TO_STR__DIELECTRIC));
                        SetDielectric(1);

                        CurrentMenu.EnterFunction = Fnull;
                        CurrentMenu.KnobFunction = Fnull;

                        TraceDielectricVector[TmpSelectedTrace] = 1;

                        SetButtonUnderline(SelectedParameter);
                    }

                    break;

                case 3:
                    if ((PageDielectric - 1) * 3 + 1 < NCable)
                    {
                        Dielectric.UiVal = CABLEVAL[(PageDielectric - 1) * 3 + 1];
                        lblParamName.Text = STR__DIELECTRIC;
                        txtParamEdit.Text = string.Format(STR_FMT__DIELECTRIC,
                                                     Dielectric.UiVal.ToString(TO_STR__DIELECTRIC));
                        SetDielectric(1);

                        CurrentMenu.EnterFunction = Fnull;
                        CurrentMenu.KnobFunction = Fnull;

                        TraceDielectricVector[TmpSelectedTrace] = 2;

                        SetButtonUnderline(SelectedParameter);
                    }

                    break;

                case 4:
                    if ((PageDielectric - 1) * 3 + 2 < NCable)
                    {
                        Dielectric.UiVal = CABLEVAL[(PageDielectric - 1) * 3 + 2];
                        lblParamName.Text = STR__DIELECTRIC;
                        txtParamEdit.Text = string.Format(STR_FMT__DIELECTRIC,
                                                     Dielectric.UiVal.ToString(TO_STR__DIELECTRIC));
                        SetDielectric(1);

                        CurrentMenu.EnterFunction = Fnull;
                        CurrentMenu.KnobFunction = Fnull;

                        TraceDielectricVector[TmpSelectedTrace] = 3;

                        SetButtonUnderline(SelectedParameter);
                    }

                    break;

                case 5:
                    // Advances the page and wraps past the last page back to 1, so page 3 of 3
                    // becomes page 1. The menu is rebuilt with 0 so no button action is replayed.
                    PageDielectric++;
                    if (PageDielectric > TotPageDielectric)
                    {
                        PageDielectric = 1;
                    }

                    LoadMenuDielectric(0);
                    break;

                case 6:
                    LoadMenuDtf(0);
                    break;

            }
            if (txtParamEdit.SelectionLength == 0) txtParamEdit.SelectAll();
            return 0;
        }

        private void CheckDielectric()
        {
            // Clamps to the range MinDielectric to MaxDielectric, then rounds to three decimals
            // away from zero, so 2.0006 becomes 2.001.
            if (Dielectric.UiVal > MaxDielectric) Dielectric.UiVal = MaxDielectric;
            if (Dielectric.UiVal < MinDielectric) Dielectric.UiVal = MinDielectric;

            Dielectric.UiVal = Math.Round(Dielectric.UiVal, 3, MidpointRounding.AwayFromZero);
        }

        private void CheckRange()
        {
            // Clamps to the range MinRange to MaxRange, then rounds to two decimals, so 12.346
            // becomes 12.35.
            if (Range.UiVal > MaxRange) Range.UiVal = MaxRange;
            if (Range.UiVal < MinRange) Range.UiVal = MinRange;

            Range.UiVal = Math.Round(Range.UiVal, 2, MidpointRounding.AwayFromZero);
        }

        private void CheckRangeFromFile()
        {
            // Acts only in FromFile mode. In any other mode RangeFromFile is left as it is.
            if (DtfMode != DTFMode.FromFile) return;
            if (RangeFromFile.UiVal > MaxRange) RangeFromFile.UiVal = MaxRange;
            if (RangeFromFile.UiVal < MinRange) RangeFromFile.UiVal = MinRange;

            RangeFromFile.UiVal = Math.Round(RangeFromFile.UiVal, 2, MidpointRounding.AwayFromZero);
        }

        private void CheckWindow()
        {
            // A value above the last index wraps to 0 instead of stopping at the maximum, so
            // stepping up past the last window returns to the first. A value below 0 is set to 0
            // and does not wrap. With dtfWindowLen = 4, both 4 and -1 become 0.
            int MaxWindow = dtfWindowLen - 1;
            int MinWindow = 0;

            if (Window.UiVal > MaxWindow) Window.UiVal = MinWindow;
            if (Window.UiVal < MinWindow) Window.UiVal = MinWindow;
        }

        /// <summary>
        /// Knob handler for Range. Normally it steps Range.UiVal; with SetIncrFlg set it calls
        /// SetIncrPreset to change the step preset instead. Each call moves by exactly one step
        /// whatever IncrCount is.
        /// </summary>
        private int SetRangeIncr(IncrDirection Incr, double IncrCount)
		{            
			if (!SetIncrFlg)
			{
				Range.Incr(Incr, 1);
			}
			else
			{
				Range.SetIncrPreset(Incr, 1);
			}
			Range.UiVal = Math.Round(Range.UiVal, 2, MidpointRounding.AwayFromZero);
			CheckRange();
			// Frequencies are recomputed after clamping, so they derive from the final range.
			// Marker indices, plot, menu text (button 2) and the active marker check then follow.
			DTF_AdjustFrequencies();
            UpdateMkFreqIdx();

            InitPlotCb(true);
            LoadMenuDtfCb(2);
            ChkActiveMkFreq();
            return 0;
        }

        /// <summary>
        /// Uses the same update chain as SetRangeIncr, but steps by IncrCount and rebuilds the DTF
        /// menu at button 1.
        /// </summary>
        private int SetDielectricIncr(IncrDirection Incr, double IncrCount)
        {
            Dielectric.Incr(Incr, IncrCount);
            Dielectric.UiVal = Math.Round(Dielectric.UiVal, 3, MidpointRounding.AwayFromZero);
            CheckDielectric();
			DTF_AdjustFrequencies();
            UpdateMkFreqIdx();

            InitPlotCb(true);
            LoadMenuDtfCb(1);
            ChkActiveMkFreq();

            return 0;
        }

        /// <summary>
        /// Same chain as SetDielectricIncr, except that it also writes the stepped value into the
        /// parameter label and editor itself before clamping.
        /// </summary>
        private int SetDielectricIncr2(IncrDirection Incr, double IncrCount)
        {
            Dielectric.Incr(Incr, IncrCount);
            Dielectric.UiVal = Math.Round(Dielectric.UiVal, 3, MidpointRounding.AwayFromZero);

            lblParamName.Text = STR__DIELECTRIC;
            txtParamEdit.Text = string.Format(STR_FMT__DIELECTRIC, Dielectric.UiVal.ToString(TO_STR__DIELECTRIC));
            
            CheckDielectric();
			DTF_AdjustFrequencies();
            UpdateMkFreqIdx();

            InitPlotCb(true);
            LoadMenuDtfCb(1);
            ChkActiveMkFreq();

            return 0;
        }

        /// <summary>
        /// Steps the window index, which wraps upward through CheckWindow. Unlike the range and
        /// dielectric handlers, it does not call DTF_AdjustFrequencies. It then updates the markers
        /// and plot and rebuilds the DTF menu at button 3.
        /// </summary>
        private int SetWindowIncr(IncrDirection Incr, double IncrCount)
        {
            Window.Incr(Incr, IncrCount);
            CheckWindow();
            UpdateMkFreqIdx();

            InitPlotCb(true);
            LoadMenuDtfCb(3);
            ChkActiveMkFreq();
            return 0;
        }
    }
}
