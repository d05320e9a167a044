/*
 * Builds and dispatches the softkey menus for setup pages 2 and 3, measurement setups, user and
 * factory S11/S21 calibration, and instrument mode selection. Each LoadMenu* method fills
 * CurrentMenu with six button label pairs, six softkey handlers and ten further delegates, records
 * SelectedMenu and calls LoadMenu to show it. Most of them then call a handler with the requested
 * button so that item is active at once. Handlers take the pressed button number 1–6, set
 * SelectedButton, act on it and mark it; button 6 mostly moves to another page. Some items depend
 * on ServiceMode or on option bits of DeviceInfoHw.option1, and the calibration pages test
 * CalPerformedStatus bits to decide whether "Done" appears.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace VECTOR
{
public partial class DTFForm: Form
{
    // Menu system for SETUP2
    private void LoadMenuSetup2(int SelectedParameter)
    {
        labelMM.Text = "SETUP";
        // DimmedButton(0) runs before the new Menu is built on every page.
        DimmedButton(0);
        // Outside service mode, button 2 has empty labels and the handler's case 2 does nothing,
        // so UI refresh time can only be edited in service mode.
        if (ServiceMode) {
            // Button 1 shows the ratio as "N/1" (UiVal 4 gives "4/1"). Button 6 carries "Setup"
            // with the page indicator "2/3". The sixth and seventh trailing delegates are
            // Setup2ParamUp and Setup2ParamDown.
            CurrentMenu = new Menu("Step Knob Ratio", StepKnobRatio.UiVal.ToString() + "/1",
                "UI Refresh time", FormatUIRefreshTime(),
                "", "", "", "", "", "",
                "Setup", "2/3",
                MenuSetupButton2, MenuSetupButton2, MenuSetupButton2, MenuSetupButton2, MenuSetupButton2, MenuSetupButton2,
                Fnull, Fnull, Fnull, Fnull, Fnull, Setup2ParamUp, Setup2ParamDown, Fnull, Fnull, Fnull);
        }
        else //ServiceMode==false
        {
            CurrentMenu = new Menu("Step Knob Ratio", StepKnobRatio.UiVal.ToString() + "/1",
                "", "",
                "", "", "", "", "", "",
                "Setup", "2/3",
                MenuSetupButton2, MenuSetupButton2, MenuSetupButton2, MenuSetupButton2, MenuSetupButton2, MenuSetupButton2,
                Fnull, Fnull, Fnull, Fnull, Fnull, Setup2ParamUp, Setup2ParamDown, Fnull, Fnull, Fnull);
        }
        SelectedMenu = MenuList.SETUP2;
        LoadMenu(CurrentMenu);
        // With SelectedParameter 0, no case in MenuSetupButton2 matches. The call only sets
        // SelectedButton to 0 and focuses the edit box, so nothing is underlined.
        MenuSetupButton2(SelectedParameter);    // Activate the selected parameter.
    }

    // Items handling for SETUP2 (Step Knob Ratio and UI Refresh)
    private int MenuSetupButton2(int btn)
    {
        // Handle softkey pressing
        SelectedButton = btn;
        // The edit box gets focus so typed digits and knob changes go to the selected parameter.
        ActiveControl = txtParamEdit;
        switch (btn)
        {
        case 1:
            lblParamName.Text = "Step Knob Ratio";
            txtParamEdit.Text = StepKnobRatio.UiVal.ToString();
            // Enter and knob handlers are swapped per item and stay on CurrentMenu until another
            // item replaces them or the menu is rebuilt.
            CurrentMenu.EnterFunction = SetStepKnobRatio;
            CurrentMenu.KnobFunction = SetStepKnobRatioIncr;
            // Selecting the whole text lets a new typed value replace the old one rather than
            // append to it.
            txtParamEdit.SelectAll();
            SetButtonUnderline(btn);
            break;
        case 2:
            // Without service mode, pressing button 2 leaves the previous Enter and knob handlers
            // in place.
            if (ServiceMode) 
            {
                lblParamName.Text = "UI Refr. Time";
                txtParamEdit.Text = FormatUIRefreshTime();
                CurrentMenu.EnterFunction = SetUITime;
                CurrentMenu.KnobFunction = SetUITimeIncr;
                txtParamEdit.SelectAll();
                SetButtonUnderline(btn);
            }
            break;
        case 6:
            // Moves to page 3 with no item preselected.
            LoadMenuSetup3(0);
            break;
        }
        return 0;
    }

    // Menu system for SETUP3
    private void LoadMenuSetup3(int SelectedParameter)
    {
        labelMM.Text = "SETUP";
        DimmedButton(0);
        // Buttons 2 and 3 show the current state strings from KeyboardActive and PowerActive.
        // Button 6 reads "Setup" "3/3" and cycles on to LoadMenuSetup.
        CurrentMenu = new Menu("About", "",
            "Screen Keyboard", KeyboardActive(),
            "Power Monitor", PowerActive(),
            "System", "", "Exit", "",
            "Setup", "3/3",
            MenuSetupButton3, MenuSetupButton3, MenuSetupButton3, MenuSetupButton3, MenuSetupButton3, MenuSetupButton3,
            Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
 
        SelectedMenu = MenuList.SETUP3;
        LoadMenu(CurrentMenu);
        // With 0, MenuSetupButton3 clears the parameter area and calls SetButtonUnderline(0)
        // without running any action.
        MenuSetupButton3(SelectedParameter);    // Activate the selected parameter.
    }

    // Items handling for SETUP3 (About, Screen Keyboard, Power Monitor, System, Exit)
    private int MenuSetupButton3(int btn)
    {
        // Handle softkey pressing
        SelectedButton = btn;
        ActiveControl = txtParamEdit;
        // Items on this page are actions, not values, so the parameter name and edit text are
        // cleared for every press.
        lblParamName.Text = "";
        txtParamEdit.Text = "";
        SetButtonUnderline(btn);
        switch (btn)
        {
            case 1: OpenAbout();    break;
            case 2: 
                // Flag and keyboard icon are toggled together, so pictureBoxKeyboard is visible
                // exactly when EnableOnScreenKeyboard is true.
                if (EnableOnScreenKeyboard)
                { EnableOnScreenKeyboard = false; pictureBoxKeyboard.Visible = false; }
                else 
                { EnableOnScreenKeyboard = true; pictureBoxKeyboard.Visible = true ; }

                // Only button 2's second string is rewritten. The menu is reloaded so the new
                // state shows, and the underline is applied again after the reload.
                CurrentMenu.Btn2BStr = KeyboardActive();
                LoadMenu(CurrentMenu);
                SetButtonUnderline(btn); break;
            case 3:
                lblParamName.Text = "";
                txtParamEdit.Text = "";

                // Enabling sets NoGraph and allocates a fresh 128-byte InfoBatteria buffer.
                // Disabling restores the graph and drops the buffer. The grid is redrawn in both
                // branches before the plot flags change.
                if (!ManagementPowerActive)
                {
                    ManagementPowerActive = true;
                    plotter1.RedrawGrid();
                    plotter1.NoGraph = true;
                    plotter1.InfoBatteria = new byte[128];
                }
                else
                {
                    ManagementPowerActive = false;
                    plotter1.RedrawGrid();
                    plotter1.NoGraph = false;
                    plotter1.InfoBatteria = null;
                }
                CurrentMenu.Btn3BStr = PowerActive();
                LoadMenu(CurrentMenu);
                SetButtonUnderline(btn);
                break;
            // "System" minimizes the window instead of closing it.
            case 4: WindowState = FormWindowState.Minimized; break;
            // FlagCloseSoftware is set before Close() so it is already true while the form is
            // closing.
            case 5: FlagCloseSoftware = true; Close(); break;
            case 6:
                // Wraps from page 3 back to the first setup page with item 1 selected.
                LoadMenuSetup(1);
                break;
        }
        return 0;
    }

    /// <summary>
    /// Returns the text used as button 2's state label on setup page 3.
    /// </summary>
    private string KeyboardActive()
    {
        string ret;

        if (EnableOnScreenKeyboard) ret = "Enabled";
        else ret = "Disabled";

        return ret;
    }

    /// <summary>
    /// Nothing happens while the on-screen keyboard is disabled. If its process is not running it
    /// is shown. If it is running and force is false it is hidden, so repeated clicks alternate
    /// show and hide. With force true, a running keyboard is left as is.
    /// </summary>
    private void StartOsk(bool force)      // Start the OSK from the 2 parameters events
    {
        if (!EnableOnScreenKeyboard) return;

        if (!OskInterface.ProcessOskRunning())
        {
            OskInterface.SetOnScreenKeyboardVisible(true);
            return;
        }
        if (!force)
        {
            OskInterface.SetOnScreenKeyboardVisible(false);
        }
    }

    private void pictureBoxKeyboard_Click(object sender, EventArgs e)
    {
        // The keyboard icon and the parameter name label both toggle the keyboard with force
        // false.
        StartOsk(false);
    }

    private void lblParamName_Click(object sender, EventArgs e)
    {
        StartOsk(false);
    }

    // Menu system for Measurement Setups
    private void LoadMenuMeasSetups(int SelectedParameter)
    {
        labelMM.Text = "SETUP";
        DimmedButton(0);
        // Only buttons 1, 2 and 6 have labels, and button 6 is "- Back -". The up and down slots
        // reuse Setup2ParamUp and Setup2ParamDown.
        CurrentMenu = new Menu("Standard", "",
            "Smith Chart", "",
            "", "", "", "", "", "",
            "- Back -", "",
            MenuMeasSetupsButton, MenuMeasSetupsButton, MenuMeasSetupsButton, MenuMeasSetupsButton, MenuMeasSetupsButton, MenuMeasSetupsButton,
            Fnull, Fnull, Fnull, Fnull, Fnull, Setup2ParamUp, Setup2ParamDown, Fnull, Fnull, Fnull);

            SelectedMenu = MenuList.MEASSETUPS;
            LoadMenu(CurrentMenu);
            // No item is activated on this page; the underline is just cleared.
            ClearButtonUnderline();
    }

    // Items handling for Measurement Setups
    private int MenuMeasSetupsButton(int btn)
    {
        // Handle softkey pressing
        SelectedButton = btn;
        // Only button 6 is handled: it returns to setup page 2 with no item selected. Other
        // buttons just record SelectedButton.
        switch (btn)
        {
        case 6:     // return to previous menu
            LoadMenuSetup2(0);      // Load menu, search for the first parameter.
            break;
        }
        return 0;
    }
    
    // Handle menu systems for Calibration
    private void LoadMenuCalibration(int SelectedParameter)
    {
        labelMM.Text = "CAL";
        DimmedButton(0);
        // Button 1 always offers S11. Buttons 3 ("Factory Cal") and 5 ("ALC") have labels only in
        // service mode, and buttons 2 and 4 stay blank.
        CurrentMenu = new Menu("S11", "Calibration",
            "", "", ServiceMode?"S11":"", ServiceMode?"Factory Cal":"", "", "", ServiceMode?"ALC":"", "",
            "- Back -", "",
            MenuCalibrationButton, MenuCalibrationButton, MenuCalibrationButton, MenuCalibrationButton, MenuCalibrationButton, MenuCalibrationButton,
            Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);

        // CalPerformedStatus is reset each time this page opens, so a later S11 page starts with
        // "Done" hidden until its bits are set again.
        CalPerformedStatus = 0;
        SelectedMenu = MenuList.CAL;
        LoadMenu(CurrentMenu);
        MenuCalibrationButton(SelectedParameter);
    }

    // Items handling for Calibration menus
    private int MenuCalibrationButton(int btn)
    {
        // Handle softkey pressing
        SelectedButton = btn;
        switch (btn)
        {
        // The S11 page is built before SavePreCalibrationTraceStatus runs. CalPerformedStatus is
        // cleared again afterwards, and trace display mode 2 is chosen for calibration.
        case 1:     // S11
            EnableDTFcalibration = true;
            LoadMenuCalibrationS11(0);
            SavePreCalibrationTraceStatus();
            CalPerformedStatus = 0;
            MenuTraceDisplayModeButton(2);
            break;
        case 3:     // Factory Cal
            // Without service mode, buttons 3 and 5 fall through to the font update with no
            // action.
            if (ServiceMode)
            {
                EnableDTFcalibration = true;
                LoadMenuFactoryCalibrationS11(0);
                SavePreCalibrationTraceStatus();
                CalPerformedStatus = 0;
                MenuTraceDisplayModeButton(2);
            }
            break;
        case 5:     // ALC bench
            if (ServiceMode)
            {
                EnableDTFcalibration = true;
                OpenAlcCalibration();
                MenuTraceDisplayModeButton(2);
            }
            break;
        case 6:  // Return to previous menu
            // Leaving calibration returns to the first setup page and switches back to trace
            // display mode 1.
            EnableDTFcalibration = true;
            LoadMenuSetup(0);       // Load menu, default parameter
            MenuTraceDisplayModeButton(1);
            break;
        }
        // All six fonts are rebuilt from btn1.Font1. The FontStyle argument replaces the
        // prototype's style, so reassigning btn1 first does not carry its underline to the others.
        // For btn 3, only btn3 is Bold|Underline and the rest are Bold.
        btn1.Font1 = (btn == 1) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn2.Font1 = (btn == 2) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn3.Font1 = (btn == 3) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn4.Font1 = (btn == 4) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn5.Font1 = (btn == 5) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn6.Font1 = (btn == 6) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        ActiveControl = txtParamEdit;
        // A full selection is made only when nothing is selected, so an existing partial selection
        // is kept.
        if (txtParamEdit.SelectionLength == 0) 
            txtParamEdit.SelectAll();
        return 0;
    }
    
    // Menu systems for S11 calibration
    private void LoadMenuCalibrationS11(int SelectedParameter)
    {
        labelMM.Text = "CALIBRATION";
        // Mask 7 covers the low three bits. Status 5 (101b) & 7 = 5, so "Done" stays hidden;
        // status 7 shows it.
        int calDoneFlag = 7;
        bool Enabled = ((CalPerformedStatus & calDoneFlag) == calDoneFlag);
        DimmedButton(0);
        CurrentMenu = new Menu("Open", "", "Short", "", "Load", "", "Reset", "", Enabled ? "Done":"", "",
            "- Back -", "",
            MenuCalibrationS11Button, MenuCalibrationS11Button, MenuCalibrationS11Button, MenuCalibrationS11Button, MenuCalibrationS11Button, MenuCalibrationS11Button,
            Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);

        // The S11, S21 and factory calibration pages all record MenuList.CAL3T as the selected
        // menu.
        SelectedMenu = MenuList.CAL3T;
        LoadMenu(CurrentMenu);
        // This calls MenuCalibrationButton, not this page's handler. With 0 no case matches, so
        // only fonts and focus are reset.
        MenuCalibrationButton(SelectedParameter);
    }

    // Items handling for S11 calibration menu
    private int MenuCalibrationS11Button(int btn)
    {
        // Handle softkey pressing
        SelectedButton = btn;
        switch (btn)
        {
        case 1:     // Open
            // Each standard runs its routine and then rebuilds the page, so the "Done" label is
            // re-evaluated from CalPerformedStatus afterwards. The fonts below are set after the
            // rebuild, so the pressed button stays underlined.
            StartOpenCalS11();
            LoadMenuCalibrationS11(0);
            break;
        case 2:     // Short
            StartShortCalS11();
            LoadMenuCalibrationS11(0);
            break;
        case 3:     // Load
            StartLoadCalS11();
            LoadMenuCalibrationS11(0);
            break;
        // Button 4 is labelled "Reset" and invalidates the S11 calibration before the page is
        // rebuilt.
        case 4:     // Invalidate
            InvalidateCalS11();
            LoadMenuCalibrationS11(0);
            break;
        case 5:     // Done
            // "Done" does not rebuild this page.
            DoneCalS11();
            break;
        case 6:  // Return to previous menu
            LoadMenuCalibration(0);
            break;
        }
        btn1.Font1 = (btn == 1) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn2.Font1 = (btn == 2) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn3.Font1 = (btn == 3) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn4.Font1 = (btn == 4) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn5.Font1 = (btn == 5) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn6.Font1 = (btn == 6) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        ActiveControl = txtParamEdit;
        if (txtParamEdit.SelectionLength == 0) 
            txtParamEdit.SelectAll();
        return 0;
    }
    
    // Menu systems for S21 calibration
    private void LoadMenuCalibrationS21(int SelectedParameter)
    {
        labelMM.Text = "CALIBRATION";
        // S21 readiness depends only on the CAL_THROUGH_OK bits, so "Done" appears once the
        // through step has set them.
        bool Enabled = ((CalPerformedStatus & CAL_THROUGH_OK) == CAL_THROUGH_OK);
        DimmedButton(0);
        CurrentMenu = new Menu("Through", "", "", "", "", "", "Reset", "", Enabled ? "Done":"", "",
            "- Back -", "",
            MenuCalibrationS21Button, MenuCalibrationS21Button, MenuCalibrationS21Button, MenuCalibrationS21Button, MenuCalibrationS21Button, MenuCalibrationS21Button,
            Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);

        SelectedMenu = MenuList.CAL3T;
        LoadMenu(CurrentMenu);
        MenuCalibrationButton(SelectedParameter);
    }

    // Items handling for S21 calibration menu
    private int MenuCalibrationS21Button(int btn)
    {
        // Handle softkey pressing
        SelectedButton = btn;
        // Buttons 2 and 3 are blank on the S21 page and only change the underline.
        switch (btn)
        {
        case 1:     // Through
            StartThroughCalS21();
            LoadMenuCalibrationS21(0);
            break;
        case 4:     // Invalidate
            InvalidateCalS21();
            LoadMenuCalibrationS21(0);
            break;
        case 5:     // Done
            DoneCalS21();
            break;
        case 6:  // Return to previous menu
            LoadMenuCalibration(0);
            break;
        }
        btn1.Font1 = (btn == 1) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn2.Font1 = (btn == 2) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn3.Font1 = (btn == 3) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn4.Font1 = (btn == 4) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn5.Font1 = (btn == 5) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn6.Font1 = (btn == 6) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        ActiveControl = txtParamEdit;
        if (txtParamEdit.SelectionLength == 0) 
            txtParamEdit.SelectAll();
        return 0;
    }
    
    // Menu systems for factory S11 calibration
    private void LoadMenuFactoryCalibrationS11(int SelectedParameter)
    {
        labelMM.Text = "FACTORY CAL";
        int calDoneFlag = 7;
        // Uses the same three-bit mask as the user S11 page. When complete, button 5 shows "Done"
        // over "Factory". Button 4 shows "Disable" while CalibrationS11Enabled is true and
        // "Enable" otherwise.
        bool cal = ((CalPerformedStatus & calDoneFlag) == calDoneFlag);
        string Enabled = (cal) ? "Done" : "";
        string Factory = (cal) ? "Factory" : "";
		string btnTxt = CalibrationS11Enabled ? "Disable" : "Enable";
        DimmedButton(0);
        CurrentMenu = new Menu("Open", "Factory", "Short", "Factory", "Load", "Factory", btnTxt, "", Enabled, Factory,
            "- Back -", "",
            MenuFactoryCalibrationS11Button, MenuFactoryCalibrationS11Button, MenuFactoryCalibrationS11Button, MenuFactoryCalibrationS11Button, MenuFactoryCalibrationS11Button, MenuFactoryCalibrationS11Button,
            Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);

        SelectedMenu = MenuList.CAL3T;
        LoadMenu(CurrentMenu);
        // Unlike the user S11 page, this calls its own handler; with 0 no case matches.
        MenuFactoryCalibrationS11Button(SelectedParameter);
    }

    // Items handling for S11 factory calibration menu
    private int MenuFactoryCalibrationS11Button(int btn)
    {
        // Handle softkey pressing
        SelectedButton = btn;
        switch (btn)
        {
        case 1:     // Factory Open
            StartOpenCalS11();
            LoadMenuFactoryCalibrationS11(0);
            break;
        case 2:     // Factory Short
            StartShortCalS11();
            LoadMenuFactoryCalibrationS11(0);
            break;
        case 3:     // Factory Load
            StartLoadCalS11();
            LoadMenuFactoryCalibrationS11(0);
            break;
        case 4:     // Enable Factory Cal.
			// Passes the negated flag so each press flips the state. The page is rebuilt so button
			// 4's label follows it.
			EnableCalibrationS11(!CalibrationS11Enabled);
			LoadMenuFactoryCalibrationS11(0);
            break;
        case 5:     // Done
            DoneCalFactoryS11();
            break;
        case 6:  // Return to previous menu
            LoadMenuCalibration(0);
            break;
        }
        btn1.Font1 = (btn == 1) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn2.Font1 = (btn == 2) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn3.Font1 = (btn == 3) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn4.Font1 = (btn == 4) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn5.Font1 = (btn == 5) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn6.Font1 = (btn == 6) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        ActiveControl = txtParamEdit;
        if (txtParamEdit.SelectionLength == 0) 
            txtParamEdit.SelectAll();
        return 0;
    }
    
    // Menu systems for S21 factory calibration
    private void LoadMenuFactoryCalibrationS21(int SelectedParameter)
    {
        labelMM.Text = "FACTORY CAL";
        // The factory S21 page shows "Done" and "Factory" on button 5 only when all CAL_THROUGH_OK
        // bits are set.
        bool cal = ((CalPerformedStatus & CAL_THROUGH_OK) == CAL_THROUGH_OK);
        string Enabled = (cal) ? "Done" : "";
        string Factory = (cal) ? "Factory" : "";
		string btnTxt = CalibrationS21Enabled ? "Disable" : "Enable";
        DimmedButton(0);
        CurrentMenu = new Menu("Through", "Factory", "", "", "", "", btnTxt, "", Enabled, Factory,
            "- Back -", "",
            MenuFactoryCalibrationS21Button, MenuFactoryCalibrationS21Button, MenuFactoryCalibrationS21Button, MenuFactoryCalibrationS21Button, MenuFactoryCalibrationS21Button, MenuFactoryCalibrationS21Button,
            Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);

        SelectedMenu = MenuList.CAL3T;
        LoadMenu(CurrentMenu);
        MenuFactoryCalibrationS21Button(SelectedParameter);
    }

    // Items handling for S21 factory calibration menu
    private int MenuFactoryCalibrationS21Button(int btn)
    {
        // Handle softkey pressing
        SelectedButton = btn;
        switch (btn)
        {
        case 1:     // Factory Through
            StartThroughCalS21();
            LoadMenuFactoryCalibrationS21(0);
            break;
        case 4:     // Enable Factory Cal.
			// Toggles factory S21 enablement the same way, then rebuilds so the Enable/Disable
			// label updates.
			EnableCalibrationS21(!CalibrationS21Enabled);
			LoadMenuFactoryCalibrationS21(0);
            break;
        case 5:     // Done
            DoneCalFactoryS21();
            break;
        case 6:  // Return to previous menu
            LoadMenuCalibration(0);
            break;
        }
        btn1.Font1 = (btn == 1) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn2.Font1 = (btn == 2) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn3.Font1 = (btn == 3) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn4.Font1 = (btn == 4) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn5.Font1 = (btn == 5) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn6.Font1 = (btn == 6) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        ActiveControl = txtParamEdit;
        if (txtParamEdit.SelectionLength == 0) 
            txtParamEdit.SelectAll();
        return 0;
    }
    
    // Handle menu systems for Instrument mode
    private void LoadMenuMode(int SelectedParameter)
    {
        labelMM.Text = "MODE";
        DimmedButton(0);
        // Buttons 1 (VNA) and 3 (PM) are always offered. Buttons 2, 4, 5 and 6 are checked against
        // option bits 0x01, 0x08, 0x10 and 0x04. With option1 = 0x09, buttons 5 and 6 are dimmed
        // while DTF and GPS Map stay active.
        CurrentMenu = new Menu("VNA", "Vector Network\n\r     Analyzer", LoadMenuOption("DTF", DeviceInfoHw.option1, 0x01, 2), "Distance To Fault", "PM", "Power Meter",
            LoadMenuOption("GPS", DeviceInfoHw.option1, 0x08, 4), "GPS Map",
            LoadMenuOption("GPS", DeviceInfoHw.option1, 0x10, 5), "GPS Antenna Meas",
            LoadMenuOption("ARP", DeviceInfoHw.option1, 0x04, 6), "Antenna Radiation\n\r         Pattern",
            MenuModeButton, MenuModeButton, MenuModeButton, MenuModeButton, MenuModeButton, MenuModeButton,
            Fnull, Fnull, Fnull, Fnull, Fnull, SetupParamUp, SetupParamDown, Fnull, Fnull, Fnull);

        SelectedMenu = MenuList.MODE;
        // The mode page has no editable parameter, so the edit text and name are emptied and focus
        // goes to the label.
        ClearButtonUnderline();
        LoadMenu(CurrentMenu);
        txtParamEdit.Text = "";
        lblParamName.Text = "";
        lblParamName.Focus();
    }

    private string LoadMenuOption(string name, int option, byte index, int btn)
    {
        // Dims button btn when the index bit is absent and always returns name unchanged, so a
        // missing option keeps its label but is dimmed.
        if ( (option & index) == 0x00 ) DimmedButton(btn);      // If option is not installed => Dim the button
        return name;
    }

    // Items handling for Instrument mode menu
    private int MenuModeButton(int btn)
    {
        // Handle softkey pressing
        SelectedButton = btn;
        bool loadDtfMenu = false;
        // ButtonToActivate stays 0, so the DTF menu opens with no item preselected.
        int ButtonToActivate = 0;
        switch (btn)
        {
        case 1:     // LoadVNAMode
            LoadVNAMode();
            break;
        case 2:     // LoadDTFMode
            // Re-tests the same bit used for dimming. A dimmed button runs Fnull instead of
            // switching mode.
            if ( (DeviceInfoHw.option1 & 0x01) != 0 ) { LoadMenuDtf(ButtonToActivate); loadDtfMenu = true; }
            else Fnull();
            break;
        case 3:     // LoadPMMode
            LoadPMMode();
            break;
        case 4:     // LoadGPSMapMode
            if ( (DeviceInfoHw.option1 & 0x08) != 0 )          LoadGPSMapMode();    // If GPS mode installed... load mode
            else Fnull();
            break;
        case 5:     // LoadSAMode
            // Button 5, labelled "GPS Antenna Meas", is checked against bit 0x10 and calls
            // LoadSAMode, which selects MeasureMode.SPECTRUM.
            if ( (DeviceInfoHw.option1 & 0x10) != 0 )          LoadSAMode();        // If GPS mode installed... load mode
            else Fnull();
            break;
        case 6:     // LoadARPMode
            if ( (DeviceInfoHw.option1 & 0x04) != 0 )          LoadRadPatternMode();// If ARP mode installed... load mode
            else Fnull();
            break;
        }
        btn1.Font1 = (btn == 1) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn2.Font1 = (btn == 2) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn3.Font1 = (btn == 3) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn4.Font1 = (btn == 4) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn5.Font1 = (btn == 5) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        btn6.Font1 = (btn == 6) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        // The font loop above removes all underlines, so for DTF SetButtonUnderline is called
        // again after it with ButtonToActivate.
        if (loadDtfMenu) SetButtonUnderline(ButtonToActivate); 
        return 0;
    }

    private void LoadVNAMode()
    {
        // If the form was shown with ShowDialog, setting DialogResult closes it and the caller can
        // read NewInstrumentModeId. LoadSAMode and LoadRadPatternMode do the same with their own
        // mode id.
        NewInstrumentModeId = (int)MeasureMode.VNA;  
        DialogResult = DialogResult.OK;
    }

    private void LoadSAMode()
    {
        NewInstrumentModeId = (int)MeasureMode.SPECTRUM;
        DialogResult = DialogResult.OK;
    }

    private void LoadRadPatternMode()
    {
        NewInstrumentModeId = (int)MeasureMode.RADPATTERN;
        DialogResult = DialogResult.OK;
    }

}
}
