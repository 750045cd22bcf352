/*
 * Builds the left-hand control panel of the main window from QAButton and QARoller controls at
 * fixed pixel positions. Each press or knob turn is written into the shared AppState.AppSettings,
 * after which AcquisitionController is called to redraw, reprocess or change playback. Every
 * control is registered in a static dictionary: buttons under a ButtonId, rollers under a
 * RollerId, and input-range buttons under their integer range value. The handlers find out which
 * control fired by searching those dictionaries for the sender. Initialize must run before
 * BuildControlPanel, and BuildControlPanel must run only once. The public setters and
 * LoadSettingsToUi work the other way, pushing settings or controller state back onto the buttons.
 */
using System.Linq;

internal static class ControlPanelBuilder
{
    private static MainForm mainForm;
    private static GraphView graphView;
    /// <summary>
    /// Created by Initialize and shared by every button that AddButton makes. Rollers keep their
    /// tooltip text on their own ToolTip property instead.
    /// </summary>
    private static System.Windows.Forms.ToolTip toolTip;
    private static System.Windows.Forms.Panel controlPanel;

    /// <summary>
    /// Must be called before BuildControlPanel. AddButton calls SetToolTip on toolTip, so building
    /// the panel first would hit a null toolTip on the very first button.
    /// </summary>
    public static void Initialize(MainForm form, GraphView graph)
    {
        mainForm = form;
        graphView = graph;
        toolTip = new System.Windows.Forms.ToolTip();
    }

    public static void BuildControlPanel(System.Windows.Forms.Panel panelControlsLeft)
    {
        // Kept so that SetPanelEnabled can switch the whole block later. Calling SetPanelEnabled
        // before this assignment dereferences null.
        controlPanel = panelControlsLeft;
        // Each group has its own hard-coded origin, so this call order only decides the order in
        // which controls enter c.Controls, not where they appear. AddInputRangeButtons reads
        // AppState.Engine.LeftBins and RightBins, so the engine must exist before this runs. The
        // dictionaries are filled with Add, so calling BuildControlPanel a second time throws on
        // the first duplicate id.
        AddViewButtons(panelControlsLeft);
        AddInputRangeButtons(panelControlsLeft);
        AddAxisButtons(panelControlsLeft);
        AddAcquisitionRollers(panelControlsLeft);
        AddWeightingButtons(panelControlsLeft);
        AddWindowFunctionButtons(panelControlsLeft);
        AddMeasurementButtons(panelControlsLeft);
        AddGeneratorControls(panelControlsLeft);
        AddRunButtons(panelControlsLeft);
    }


    /// <summary>
    /// The four fonts share the family name from Strings.Get(10891), at 8, 9, 10 and 11 points,
    /// which is the default unit of this Font constructor. AddButton gives every button normalFont,
    /// and callers swap in smallFont or mediumFont afterwards where a label needs less room.
    /// </summary>
    private static System.Drawing.Font smallFont = new System.Drawing.Font(Strings.Get(10891), 8);
    private static System.Drawing.Font mediumFont = new System.Drawing.Font(Strings.Get(10891), 9);
    private static System.Drawing.Font normalFont = new System.Drawing.Font(Strings.Get(10891), 10);
    private static System.Drawing.Font largeFont = new System.Drawing.Font(Strings.Get(10891), 11);

    // Allows us to look up an input range button by its input range
    private static System.Collections.Generic.Dictionary<
        int,
        QAControls.QAButton
    > inputRangeButtons = new System.Collections.Generic.Dictionary<int, QAControls.QAButton>();

    // Allows us to look up a button by a ButtonId enum
    private static System.Collections.Generic.Dictionary<
        ButtonId,
        QAControls.QAButton
    > buttons = new System.Collections.Generic.Dictionary<ButtonId, QAControls.QAButton>();

    // Allows us to look up a roller by a RollerId enum
    private static System.Collections.Generic.Dictionary<
        RollerId,
        QAControls.QARoller
    > rollers = new System.Collections.Generic.Dictionary<RollerId, QAControls.QARoller>();

    /// <summary>
    /// Places six buttons in one row starting at (28, 115), each 54 by 35 pixels. All six go to
    /// OnGraphPresetChanged, which tells them apart by ButtonId. The first four pass group strings,
    /// while the two channel buttons pass an empty group name.
    /// </summary>
    private static void AddViewButtons(System.Windows.Forms.Panel c)
    {
        var pos = new LayoutCursor(28, 115);
        var roll_height = 35;
        var roll_width = 54;

        var size = new System.Drawing.Size(roll_width, roll_height);

        var spacing_x = 4;

        // The step between buttons is 54 + 4 = 58 pixels. The third and fifth buttons receive
        // next_x + spacing_x = 62 instead, so the row reads as three pairs separated by 4 extra
        // pixels.
        int next_x = size.Width + spacing_x;

        // After the handler, the positional arguments are group name, label and tooltip. No call
        // in this file passes the optional textWhenOff, so every button made by AddButton shows
        // the same label on and off.
        AddButton(
            c,
            ButtonId.WindowScrollWide,
            pos.Position(),
            size,
            OnGraphPresetChanged,
            Strings.Get(8795),
            Strings.Get(8780),
            Strings.Get(8777)
        );

        AddButton(
            c,
            ButtonId.WindowScrollMedium,
            pos.MoveRight(next_x).Position(),
            size,
            OnGraphPresetChanged,
            Strings.Get(8795),
            Strings.Get(14459),
            Strings.Get(8720)
        );

        // AddButton returns the new control, so its Font can be overridden in the same statement.
        // This pair uses mediumFont, while the first pair keeps normalFont.
        AddButton(
            c,
            ButtonId.WindowScrollNarrow,
            pos.MoveRight(next_x + spacing_x).Position(),
            size,
            OnGraphPresetChanged,
            Strings.Get(8741),
            Strings.Get(8739),
            Strings.Get(8745)
        ).Font = mediumFont;

        AddButton(
            c,
            ButtonId.WindowScrollVeryNarrow,
            pos.MoveRight(next_x).Position(),
            size,
            OnGraphPresetChanged,
            Strings.Get(8741),
            Strings.Get(8959),
            Strings.Get(8934)
        ).Font = mediumFont;

        // Y axis displays
        AddButton(
            c,
            ButtonId.WindowYAxisDbr,
            pos.MoveRight(next_x + spacing_x).Position(),
            size,
            OnGraphPresetChanged,
            "",
            Strings.Get(8841),
            Strings.Get(8886)
        );

        // OnGraphPresetChanged copies this button's On state into DisplayRight, and the button
        // above into DisplayLeft. OnMeasurementChanged reads the same two buttons to decide
        // whether the R or L variant of a measurement is added or removed.
        AddButton(
            c,
            ButtonId.WindowYAxisV_pm_1,
            pos.MoveRight(next_x).Position(),
            size,
            OnGraphPresetChanged,
            "",
            Strings.Get(8873),
            Strings.Get(9047)
        );
    }

    /// <summary>
    /// Builds a 2 by 2 block of axis buttons (65 by 35, with a 68-pixel step), two Y rollers to its
    /// right, and two one-shot range buttons between them. All four axis buttons go to
    /// OnScaleChanged. Each also carries an option-menu indicator, whose ButtonOptions event opens
    /// a settings dialog.
    /// </summary>
    private static void AddAxisButtons(System.Windows.Forms.Panel c)
    {
        var pos = new LayoutCursor(28, 205);
        var button_height = 35;
        var button_width = 65;

        var size = new System.Drawing.Size(button_width, button_height);

        var spacing_x = 3;

        int next_x = size.Width + spacing_x;

        var ButtonAuto = AddButton(
            c,
            ButtonId.AxisAuto,
            pos.Position(),
            size,
            OnScaleChanged,
            Strings.Get(9035),
            Strings.Get(22758),
            Strings.Get(9074)
        );
        // Here the option action opens GainSettingsForm, which calls FinishAcquisition only when
        // the form closes with OK.
        ButtonAuto.OptionMenuIndicator = true;
        ButtonAuto.ButtonOptions += ShowGainSettings;

        var ButtonRelative = AddButton(
            c,
            ButtonId.Axis_dB,
            pos.MoveRight(next_x).Position(),
            size,
            OnScaleChanged,
            Strings.Get(9035),
            Strings.Get(22754),
            Strings.Get(8979)
        );
        ButtonRelative.OptionMenuIndicator = true;
        // ShowRelativeLevelDialog turns this button on and selects the relative spectrum preset
        // whatever the dialog result, so using the option action always ends in relative view.
        ButtonRelative.ButtonOptions += ShowRelativeLevelDialog;

        // The second row starts from y 200 and moves down 40, landing at 240. That is 35 pixels
        // below the first row's 205, matching the button height.
        pos = new LayoutCursor(28, 200).MoveDown(40);

        var btnLinAxis = AddButton(
            c,
            ButtonId.AxisLinear,
            pos.Position(),
            size,
            OnScaleChanged,
            Strings.Get(9016),
            Strings.Get(8999),
            Strings.Get(9005)
        );
        btnLinAxis.OptionMenuIndicator = true;
        // The linear and log option actions open their axis dialogs. Both dialogs call
        // FinishAcquisition only after OK.
        btnLinAxis.ButtonOptions += ShowLinAxisDialog;

        var btnLogAxis = AddButton(
            c,
            ButtonId.AxisLog,
            pos.MoveRight(next_x).Position(),
            size,
            OnScaleChanged,
            Strings.Get(9016),
            Strings.Get(9157),
            Strings.Get(9155)
        );
        btnLogAxis.OptionMenuIndicator = true;
        btnLogAxis.ButtonOptions += ShowLogAxisDialog;

        // Now the Y-axis rollers
        pos = new LayoutCursor(285, 200);

        // The Lower roller sits at (285, 200) and the Upper roller at (340, 200), both 40 by 50.
        // OnYAxisKnobTurned decides by RollerId whether the bottom or the top of the Y range
        // moves.
        size = new System.Drawing.Size(40, 50);

        AddRoller(c, RollerId.Lower, pos.Position(), size, OnYAxisKnobTurned, Strings.Get(9208));

        pos = new LayoutCursor(340, 200);

        size = new System.Drawing.Size(40, 50);

        AddRoller(c, RollerId.Upper, pos.Position(), size, OnYAxisKnobTurned, Strings.Get(8298));

        pos = new LayoutCursor(200, 205);

        size = new System.Drawing.Size(75, 25);

        // This one-shot button, registered as ButtonId.MakeActive, writes fixed limits of 20 and
        // -160 into UiSettings.YMax and YMin. It then calls FinishAcquisition, as the other
        // display handlers do after changing settings.
        var wideRange = AddButton(
            c,
            ButtonId.MakeActive,
            pos.Position(),
            size,
            (x, y) =>
            {
                AppState.AppSettings.UiSettings.YMax = 20;
                AppState.AppSettings.UiSettings.YMin = -160;
                AcquisitionController.FinishAcquisition();
            },
            "",
            Strings.Get(8347)
        );
        wideRange.OneShot = true;
        wideRange.Font = smallFont;
        // The second one-shot button is 27 pixels lower, 2 pixels under the 25-pixel first one. It
        // is registered as ButtonId.LiveMode and sets the limits to 1 and -1.
        pos = pos.MoveDown(27);

        var narrowRange = AddButton(
            c,
            ButtonId.LiveMode,
            pos.Position(),
            size,
            (x, y) =>
            {
                AppState.AppSettings.UiSettings.YMax = 1;
                AppState.AppSettings.UiSettings.YMin = -1;
                AcquisitionController.FinishAcquisition();
            },
            "",
            Strings.Get(8335)
        );
        narrowRange.OneShot = true;
        narrowRange.Font = smallFont;
    }

    /// <summary>
    /// Adds the InputLevel and Averaging rollers side by side at (29, 327), plus one small one-shot
    /// button. The second roller is offset by 40 + 18 = 58 pixels through ArrayHelpers.OffsetX on
    /// the Point value, so pos itself is not moved by it.
    /// </summary>
    private static void AddAcquisitionRollers(System.Windows.Forms.Panel c)
    {
        var pos = new LayoutCursor(29, 327);
        var roll_height = 50;
        var roll_width = 40;

        var size = new System.Drawing.Size(roll_width, roll_height);

        var roll1 = AddRoller(c, RollerId.InputLevel, pos.Position(), size, OnAcquisitionKnobTurned, Strings.Get(8374));
        var roll2 = AddRoller(
            c,
            RollerId.Averaging,
            ArrayHelpers.OffsetX(pos.Position(), size.Width + 18),
            size,
            OnAcquisitionKnobTurned,
            Strings.Get(8639)
        );

        pos = pos.MoveRight(110);
        pos = pos.MoveDown(15);

        size = new System.Drawing.Size(45, 25);

        // Registered as ButtonId.WindowingMode, 110 right and 15 down from the roller origin. Its
        // handler ignores both event arguments and the button state, and only calls
        // SampleHistory.ResetBuffers.
        var wm = AddButton(
            c,
            ButtonId.WindowingMode,
            pos.Position(),
            size,
            (a, b) => SampleHistory.ResetBuffers(),
            "",
            Strings.Get(11974)
        );
        wm.Font = smallFont;
        wm.OneShot = true;
    }

    /// <summary>
    /// Three weighting buttons share one group string and OnWeightingChanged. Two sit in the first
    /// row at y 330, and the third sits under the second at y 365. AllowAllOff is false on all
    /// three.
    /// </summary>
    private static void AddWeightingButtons(System.Windows.Forms.Panel c)
    {
        var pos = new LayoutCursor(235, 330);
        var button_width = 65;
        var button_height = 30;

        var size = new System.Drawing.Size(button_width, button_height);
        var spacing = 3;

        var next_x = size.Width + spacing;

        var ButtonNoWeighting = AddButton(
            c,
            ButtonId.AdcModeLinear,
            pos.Position(),
            size,
            OnWeightingChanged,
            Strings.Get(11980),
            Strings.Get(12022),
            Strings.Get(12018)
        );
        // This is the starting state before any settings are loaded. LoadSettingsToUi later turns
        // on whichever button matches s.Weighting.
        ButtonNoWeighting.SetState(true);
        ButtonNoWeighting.AllowAllOff = false;

        pos = pos.MoveRight(next_x);

        var ButtonAWeighting = AddButton(
            c,
            ButtonId.AdcModeA,
            pos.Position(),
            size,
            OnWeightingChanged,
            Strings.Get(11980),
            Strings.Get(11925),
            Strings.Get(11927)
        );
        ButtonAWeighting.AllowAllOff = false;

        pos = pos.MoveDown(35);

        var ButtonUserEq = AddButton(
            c,
            ButtonId.AdcModeUserEq,
            pos.Position(),
            size,
            OnWeightingChanged,
            Strings.Get(11980),
            Strings.Get(11907),
            Strings.Get(11912)
        );
        ButtonUserEq.OptionMenuIndicator = true;
        // The user EQ option action opens FileLoadForm. Only an OK result selects User weighting
        // and turns this button on.
        ButtonUserEq.ButtonOptions += ShowUserEqDialog;
        ButtonUserEq.AllowAllOff = false;
    }

    /// <summary>
    /// Five window-function buttons form a row at y 453, each 66 by 35 with a 70-pixel step, all in
    /// one group and all routed to OnWindowFunctionChanged. None has a tooltip, because only group
    /// name and label follow the handler in these calls.
    /// </summary>
    private static void AddWindowFunctionButtons(System.Windows.Forms.Panel c)
    {
        var pos = new LayoutCursor(29, 453);
        var button_width = 66;
        var button_height = 35;

        var size = new System.Drawing.Size(button_width, button_height);
        var spacing = 4;

        var next_x = size.Width + spacing;

        var Rect = AddButton(
            c,
            ButtonId.WindowFunctionRectangle,
            pos.Position(),
            size,
            OnWindowFunctionChanged,
            Strings.Get(11945),
            Strings.Get(12120)
        );
        Rect.Font = smallFont;

        AddButton(
            c,
            ButtonId.WindowFunctionHann,
            pos.MoveRight(next_x).Position(),
            size,
            OnWindowFunctionChanged,
            Strings.Get(11945),
            Strings.Get(12098)
        );

        AddButton(
            c,
            ButtonId.WindowFunctionBartlett,
            pos.MoveRight(next_x).Position(),
            size,
            OnWindowFunctionChanged,
            Strings.Get(11945),
            Strings.Get(12111)
        );

        var Hamming = AddButton(
            c,
            ButtonId.WindowFunctionHamming,
            pos.MoveRight(next_x).Position(),
            size,
            OnWindowFunctionChanged,
            Strings.Get(11945),
            Strings.Get(12144)
        );
        Hamming.Font = smallFont;

        AddButton(
            c,
            ButtonId.WindowFunctionFlatTop,
            pos.MoveRight(next_x).Position(),
            size,
            OnWindowFunctionChanged,
            Strings.Get(11945),
            Strings.Get(12152)
        );
    }

    /// <summary>
    /// Five measurement buttons form a row at y 545, each 65 by 35 with a 69-pixel step, all with
    /// empty group names and all routed to OnMeasurementChanged. Three also have option dialogs:
    /// RMS settings, THD settings, and DisplayDialog for the ThdnDb button.
    /// </summary>
    private static void AddMeasurementButtons(System.Windows.Forms.Panel c)
    {
        var pos = new LayoutCursor(29, 545);
        var button_width = 65;
        var button_height = 35;

        var size = new System.Drawing.Size(button_width, button_height);
        var spacing = 4;

        var next_x = size.Width + spacing;

        AddButton(
            c,
            ButtonId.GainDb,
            pos.Position(),
            size,
            OnMeasurementChanged,
            "",
            Strings.Get(12128)
        );

        var btnRmsDbv = AddButton(
            c,
            ButtonId.RmsDbv,
            pos.MoveRight(next_x).Position(),
            size,
            OnMeasurementChanged,
            "",
            Strings.Get(12141)
        );
        btnRmsDbv.OptionMenuIndicator = true;
        btnRmsDbv.ButtonOptions += ShowRmsDialog;

        var btnThd = AddButton(
            c,
            ButtonId.ThdDb,
            pos.MoveRight(next_x).Position(),
            size,
            OnMeasurementChanged,
            "",
            Strings.Get(12137)
        );
        btnThd.OptionMenuIndicator = true;
        btnThd.ButtonOptions += ShowThdSettingsDialog;

        var btnThdn = AddButton(
            c,
            ButtonId.ThdnDb,
            pos.MoveRight(next_x).Position(),
            size,
            OnMeasurementChanged,
            "",
            Strings.Get(12053),
            ""
        );
        btnThdn.OptionMenuIndicator = true;
        btnThdn.Font = smallFont;
        btnThdn.ButtonOptions += ShowDisplayDialog;

        AddButton(
            c,
            ButtonId.SnrDb,
            pos.MoveRight(next_x).Position(),
            size,
            OnMeasurementChanged,
            "",
            Strings.Get(12051)
        );
    }

    /// <summary>
    /// Places two narrow sine-generator buttons side by side, three double-width source buttons
    /// stacked below them, and four rollers to the right. Every source button allows all-off and
    /// goes to OnGeneratorChanged. That handler keeps the sources mutually exclusive through
    /// SetOutputSourceState.
    /// </summary>
    private static void AddGeneratorControls(System.Windows.Forms.Panel c)
    {
        var pos = new LayoutCursor(28, 640);
        var button_width = 55;
        var button_height = 30;
        var spacing_x = 3;
        var spacing_y = 3;

        var size1 = new System.Drawing.Size(button_width, button_height);
        // The double width is 55 * 2 + 3 = 113 pixels, exactly the span of the two sine buttons
        // and the gap between them.
        var wideSize = new System.Drawing.Size(button_width * 2 + spacing_x, button_height);

        var next_y = size1.Height + spacing_y;

        var ButtonSource1 = AddButton(
            c,
            ButtonId.Generator1Enable,
            pos.Position(),
            size1,
            OnGeneratorChanged,
            "",
            Strings.Get(12063),
            ""
        );
        ButtonSource1.AllowAllOff = true;
        ButtonSource1.OptionMenuIndicator = true;
        ButtonSource1.Font = mediumFont;
        // Both sine buttons share ShowGeneratorDialog, which tells them apart by comparing the
        // button text with the Generator1 label.
        ButtonSource1.ButtonOptions += ShowGeneratorDialog;

        var ButtonSource2 = AddButton(
            c,
            ButtonId.Generator2Enable,
            pos.MoveRight(button_width + spacing_x).Position(),
            size1,
            OnGeneratorChanged,
            "",
            Strings.Get(12037),
            ""
        );
        ButtonSource2.AllowAllOff = true;
        ButtonSource2.OptionMenuIndicator = true;
        ButtonSource2.Font = mediumFont;
        ButtonSource2.ButtonOptions += ShowGeneratorDialog;

        // Move(-(55 + 3), 30 + 3) steps back to the first column and down one row, so the wide
        // buttons start under Generator1.
        var ButtonMultitone = AddButton(
            c,
            ButtonId.GeneratorMultitoneEnable,
            pos.Move(-(button_width + spacing_x), next_y).Position(),
            wideSize,
            OnGeneratorChanged,
            Strings.Get(12035),
            Strings.Get(12086),
            Strings.Get(12088)
        );
        ButtonMultitone.AllowAllOff = true;
        ButtonMultitone.OptionMenuIndicator = true;
        ButtonMultitone.ButtonOptions += ShowMultitoneDialog;
        ButtonMultitone.Enabled = true;

        var ButtonWhiteNoise = AddButton(
            c,
            ButtonId.GeneratorWhiteNoiseEnable,
            pos.MoveDown(button_height + spacing_y).Position(),
            wideSize,
            OnGeneratorChanged,
            Strings.Get(12035),
            Strings.Get(12258),
            ""
        );
        ButtonWhiteNoise.AllowAllOff = true;

        var ButtonExpoChirp = AddButton(
            c,
            ButtonId.GeneratorExpoChirpEnable,
            pos.MoveDown(button_height + spacing_y).Position(),
            wideSize,
            OnGeneratorChanged,
            Strings.Get(12035),
            Strings.Get(12184),
            Strings.Get(12163)
        );
        ButtonExpoChirp.AllowAllOff = true;
        ButtonExpoChirp.OptionMenuIndicator = true;
        ButtonExpoChirp.ButtonOptions += ShowFrequencyResponseDialog;

        // The rollers start 168 pixels right of and 75 pixels above the last wide button. All four
        // are 40 by 55, go to OnGeneratorKnobTurned, and get no tooltip.
        pos = pos.Move(168, -75);
        var size = new System.Drawing.Size(40, 55);

        AddRoller(c, RollerId.Output1Levell, pos.Position(), size, OnGeneratorKnobTurned);
        AddRoller(
            c,
            RollerId.Output1Freq,
            pos.MoveRight(42).Position(),
            size,
            OnGeneratorKnobTurned
        );

        pos = pos.Move(50, 0);

        AddRoller(c, RollerId.Output2Level, pos.Position(), size, OnGeneratorKnobTurned);
        AddRoller(
            c,
            RollerId.Output2Freq,
            pos.MoveRight(40).Position(),
            size,
            OnGeneratorKnobTurned
        );
    }

    /// <summary>
    /// The generator is chosen by comparing the pressed control's Text with Strings.Get(12063). Any
    /// other text, including Generator2's label, opens Generator2. A sender that is not a QAButton
    /// makes the cast yield null and the Text access throw. On OK, the results panel rereads
    /// AppSettings.
    /// </summary>
    private static void ShowGeneratorDialog(object sender, System.EventArgs e)
    {
        var button = (sender as QAControls.QAButton).Text;

        var shortcut =
            button == Strings.Get(12063)
                ? SignalGenDialog.SignalGenerator.Generator1
                : SignalGenDialog.SignalGenerator.Generator2;

        SignalGenDialog dlgAudioGeneratorSetup = new SignalGenDialog(shortcut);
        if (dlgAudioGeneratorSetup.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            ResultsPanel.UpdateValuesFromSettings(AppState.AppSettings);
        }
    }

    /// <summary>
    /// Creates one button per range value: LeftBins in a row at y 820 and RightBins in a row at y
    /// 863. Both rows start at x 40 and step 65 + 10 = 75 pixels, so index 2 lands at x 190. Both
    /// rows share one group name. Buttons are keyed by value in inputRangeButtons, so a value
    /// present in both arrays makes Dictionary.Add throw ArgumentException.
    /// </summary>
    private static void AddInputRangeButtons(System.Windows.Forms.Panel c)
    {
        // Input ranges
        // ------------------

        var posSamp = new System.Drawing.Point(40, 820);
        var button_width = 65;
        int spacing = button_width + 10;

        // Setup the input range buttons
        for (int i = 0; i < AppState.Engine.LeftBins.Length; i++)
        {
            // These buttons are built directly rather than through AddButton. They get no tooltip
            // and no font override, and they are absent from the buttons dictionary.
            // SetInputRangeButtonsEnabled and SelectInputRangeButton reach them through
            // inputRangeButtons instead.
            var Q = new QAControls.QAButton();
            Q.Size = new System.Drawing.Size(button_width, 30);
            Q.Location = new System.Drawing.Point(
                posSamp.X + spacing * i,
                posSamp.Y
            );
            // The label is the range value itself. OnInputRangeButtonPressed and
            // SetInputRangeButtonsEnabled parse it back with Convert.ToInt32, so it must stay a
            // plain integer string.
            Q.TextWhenOn = AppState.Engine.LeftBins[i].ToString();
            Q.TextWhenOff = AppState.Engine.LeftBins[i].ToString();
            Q.GroupName = Strings.Get(11353);
            Q.AllowAllOff = false;

            Q.ButtonPressed += OnInputRangeButtonPressed;

            c.Controls.Add(Q);

            inputRangeButtons.Add(AppState.Engine.LeftBins[i], Q);
        }

        var pos = new System.Drawing.Point(40, 863);

        for (int i = 0; i < AppState.Engine.RightBins.Length; i++)
        {
            var Q = new QAControls.QAButton();
            Q.Size = new System.Drawing.Size(button_width, 30);
            Q.Location = new System.Drawing.Point(
                pos.X + spacing * i,
                pos.Y
            );
            Q.TextWhenOn = AppState.Engine.RightBins[i].ToString();
            Q.TextWhenOff = AppState.Engine.RightBins[i].ToString();
            Q.GroupName = Strings.Get(11353);
            Q.AllowAllOff = false;

            Q.ButtonPressed += OnInputRangeButtonPressed;

            c.Controls.Add(Q);

            inputRangeButtons.Add(AppState.Engine.RightBins[i], Q);
        }
    }

    /// <summary>
    /// Builds the run row: a large acquisition button at (28, 987), three sample-rate buttons
    /// sharing one group, and two toggles at y 1043. The rate buttons are registered as
    /// OctaveResolutionWhole, OctaveResolutionThird and OctaveResolutionSixth for 48000, 96000 and
    /// 192000. UpdateSampleRateButtons and LoadSettingsToUi rely on that exact pairing.
    /// </summary>
    private static void AddRunButtons(System.Windows.Forms.Panel c)
    {
        var pos = new LayoutCursor(28, 987);
        var button_width = 100;
        var button_height = 40;

        var size = new System.Drawing.Size(button_width, button_height);

        {
            var AcquisitionSetup = AddButton(
                c,
                ButtonId.SetAcquisitionMode,
                pos.Position(),
                size,
                OnRunButtonPressed,
                "",
                Strings.Get(11340),
                ""
            );
            // Overriding TextWhenOn makes this the one button in the file with two labels:
            // Strings.Get(11340) while off and Strings.Get(11377) while on. OnRunButtonPressed,
            // StartRunState and StopRunState all work through its On state.
            AcquisitionSetup.TextWhenOn = Strings.Get(11377);
            AcquisitionSetup.Font = mediumFont;
            AcquisitionSetup.OptionMenuIndicator = true;
            AcquisitionSetup.ButtonOptions += ShowAcquisitionDialog;
        }

        size = new System.Drawing.Size(58, 28);
        // The rate row starts 146 right of and 5 above the acquisition button. Each 58-pixel
        // button is followed by a 63-pixel step, leaving 5 pixels between them.
        pos = pos.Move(146, -5);

        // Each inline handler passes a fixed rate to ChangeSampleRate, whatever the button's new
        // state is.
        AddButton(
            c,
            ButtonId.OctaveResolutionWhole,
            pos.Position(),
            size,
            (x, y) => AcquisitionController.ChangeSampleRate(48000),
            Strings.Get(11367),
            Strings.Get(16514),
            ""
        );

        pos = pos.MoveRight(63);

        AddButton(
            c,
            ButtonId.OctaveResolutionThird,
            pos.Position(),
            size,
            (x, y) => AcquisitionController.ChangeSampleRate(96000),
            Strings.Get(11367),
            Strings.Get(16526),
            ""
        );

        pos = pos.MoveRight(63);

        AddButton(
            c,
            ButtonId.OctaveResolutionSixth,
            pos.Position(),
            size,
            (x, y) => AcquisitionController.ChangeSampleRate(192000),
            Strings.Get(11367),
            Strings.Get(16522),
            ""
        );

        size = new System.Drawing.Size(70, 30);
        pos = new LayoutCursor(170, 1043);

        // Registered as OctaveResolutionProgress. Its On state goes straight to ToggleIdleTone,
        // LoadSettingsToUi sets it from IdleToneGeneration, and SetRunControlsEnabled turns it off
        // when disabling.
        AddButton(
            c,
            ButtonId.OctaveResolutionProgress,
            pos.Position(),
            size,
            RunIdleToneAsync,
            "",
            Strings.Get(11370),
            Strings.Get(11283)
        );

        pos = pos.Move(123, 0);
        // Registered as GenerateAuxillaryWire. ToggleMonitorAsync starts or stops the aux stream
        // from its On state, and the option action opens the monitor settings dialog.
        var auxiliary = AddButton(
            c,
            ButtonId.GenerateAuxillaryWire,
            pos.Position(),
            size,
            ToggleMonitorAsync,
            "",
            Strings.Get(11516),
            Strings.Get(11512)
        );
        auxiliary.OptionMenuIndicator = true;
        auxiliary.ButtonOptions += ShowMonitorSettingsDialog;
    }

    //And all the functions that go with the buttons


    public static void OnGraphPresetChanged(object sender, System.EventArgs e)
    {
        // Finds the sender's ButtonId by scanning buttons for the entry holding the same control.
        // The query is deferred and runs at First(), which throws InvalidOperationException when
        // the sender is not a registered QAButton. Ids with no case here fall to the default
        // branch and throw CalibrationException.
        var clickedButton =
            from b in buttons
            where b.Value == (sender as QAControls.QAButton)
            select b.Key;

        QAControls.QAButton SenderButton = (sender as QAControls.QAButton);

        switch (clickedButton.First())
        {
            case ButtonId.WindowScrollWide:

                // The time view uses a fixed Y range of -2 to 2 and an X range starting at 0. The
                // four axis buttons are disabled, and the Medium case and LoadSettingsToUi enable
                // them again.
                AppState.AppSettings.UiSettings.SetPreset(RalleTra.GraphType.Time);
                AppState.AppSettings.UiSettings.YMax = 2;
                AppState.AppSettings.UiSettings.YMin = -2;
                AppState.AppSettings.UiSettings.XMin = 0;

                // Get the buffer size and the time period [in seconds]
                double timePeriodS =
                    (double)
                        (
                            AppState.AppSettings.AcqSettings.BufferSize
                            + AppState.AppSettings.AcqSettings.PreBuf
                            + AppState.AppSettings.AcqSettings.PostBuf
                        ) / AppState.AppSettings.AcqSettings.SampleRate;
                // Round up to be on the safe side
                timePeriodS = System.Math.Ceiling(timePeriodS * 10) / 10;
                // XMax is the capture length in seconds, (BufferSize + PreBuf + PostBuf) /
                // SampleRate, rounded up to the next tenth. For example, 65536 + 0 + 0 samples at
                // 48000 Hz gives 1.3653 s; times 10 is 13.653, whose ceiling is 14, so XMax is
                // 1.4. The cast to double makes the division floating point before rounding.
                AppState.AppSettings.UiSettings.XMax = timePeriodS;

                buttons[ButtonId.AxisAuto].Enabled = false;
                buttons[ButtonId.Axis_dB].Enabled = false;
                buttons[ButtonId.AxisLinear].Enabled = false;
                buttons[ButtonId.AxisLog].Enabled = false;

                break;

            case ButtonId.WindowScrollMedium:
                // Absolute spectrum view: AxisAuto is switched on, and all four axis buttons
                // become usable again after the time view disabled them.
                AppState.AppSettings.UiSettings.SetPreset(RalleTra.GraphType.SpectrumAbsolute);
                buttons[ButtonId.AxisAuto].SetState(true);
                buttons[ButtonId.AxisAuto].Enabled = true;
                buttons[ButtonId.Axis_dB].Enabled = true;
                buttons[ButtonId.AxisLinear].Enabled = true;
                buttons[ButtonId.AxisLog].Enabled = true;
                if (buttons[ButtonId.AxisLinear].On)
                {
                    AppState.AppSettings.UiSettings.SetPreset(RalleTra.GraphType.SpectrumAbsolute);
                }
                AppState.AppSettings.UiSettings.SetPreset(RalleTra.GraphType.SpectrumAbsolute);
                break;

            case ButtonId.WindowScrollNarrow:
                // The Narrow and VeryNarrow buttons choose input or output for displayOptions.
                // LoadSettingsToUi maps displayOptions back onto the same two buttons.
                AppState.AppSettings.UiSettings.displayOptions = RalleTra.DisplayOptionsInputOutput.Input;
                break;

            case ButtonId.WindowScrollVeryNarrow:
                AppState.AppSettings.UiSettings.displayOptions = RalleTra.DisplayOptionsInputOutput.Output;
                break;

            case ButtonId.WindowYAxisDbr:
                // Each channel button copies its own On state, so pressing one changes only that
                // channel's flag.
                AppState.AppSettings.UiSettings.DisplayLeft = SenderButton.On;
                break;

            case ButtonId.WindowYAxisV_pm_1:
                AppState.AppSettings.UiSettings.DisplayRight = SenderButton.On;
                break;

            case ButtonId.AxisLinear:
                AppState.AppSettings.UiSettings.GetActivePreset().XScaleType = RalleTra.ScaleType.Linear;
                break;

            case ButtonId.AxisLog:
                AppState.AppSettings.UiSettings.GetActivePreset().XScaleType = RalleTra.ScaleType.Log;
                break;

            default:
                throw new CalibrationException(Strings.Get(11587));
        }

        // Reached after every case that does not throw, including the channel and input/output
        // toggles.
        AcquisitionController.FinishAcquisition();
    }

    /// <summary>
    /// Opens GainSettingsForm for the AxisAuto option action. A result other than OK triggers
    /// nothing here.
    /// </summary>
    private static void ShowGainSettings(object sender, System.EventArgs e)
    {
        GainSettingsForm dlgGainSettings = new GainSettingsForm();

        if (dlgGainSettings.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            AcquisitionController.FinishAcquisition();
        }
    }

    public static void OnScaleChanged(object sender, System.EventArgs e)
    {
        // Uses the same sender lookup as OnGraphPresetChanged. AxisAuto and Axis_dB switch between
        // the absolute and relative spectrum presets, while AxisLinear and AxisLog change only the
        // active preset's X scale and range.
        var clickedButton =
            from b in buttons
            where b.Value == (sender as QAControls.QAButton)
            select b.Key;

        switch (clickedButton.First())
        {
            case ButtonId.AxisAuto:
                AppState.AppSettings.UiSettings.SetPreset(RalleTra.GraphType.SpectrumAbsolute);
                break;

            case ButtonId.Axis_dB:
                AppState.AppSettings.UiSettings.SetPreset(RalleTra.GraphType.SpectrumRelative);
                break;

            case ButtonId.AxisLinear:
                AppState.AppSettings.UiSettings.GetActivePreset().XScaleType = RalleTra.ScaleType.Linear;
                // Each scale restores its own range from AppSettings: linear uses LinStartFreq to
                // LinStopFreq, and log uses LogStartFreq to LogStopFreq. LoadSettingsToUi applies
                // the same values.
                AppState.AppSettings.UiSettings.GetActivePreset().XMax = AppState.AppSettings.LinStopFreq;
                AppState.AppSettings.UiSettings.GetActivePreset().XMin = AppState.AppSettings.LinStartFreq;
                break;

            case ButtonId.AxisLog:
                AppState.AppSettings.UiSettings.GetActivePreset().XScaleType = RalleTra.ScaleType.Log;
                AppState.AppSettings.UiSettings.GetActivePreset().XMax = AppState.AppSettings.LogStopFreq;
                AppState.AppSettings.UiSettings.GetActivePreset().XMin = AppState.AppSettings.LogStartFreq;
                break;

            // AxisNone is accepted without change but still reaches FinishAcquisition below.
            case ButtonId.AxisNone:
                break;

            default:
                throw new CalibrationException(Strings.Get(11538));
        }

        AcquisitionController.FinishAcquisition();
    }

    /// <summary>
    /// Opens the log-axis dialog and calls FinishAcquisition only when it closes with OK.
    /// </summary>
    private static void ShowLogAxisDialog(object sender, System.EventArgs e)
    {
        RalleTra.DlgLogAxisSettings dlgLogAxisSettings = new RalleTra.DlgLogAxisSettings();

        if (
            dlgLogAxisSettings.ShowDialog()
            == System.Windows.Forms.DialogResult.OK
        )
        {
            AcquisitionController.FinishAcquisition();
        }
    }

    /// <summary>
    /// Linear counterpart of ShowLogAxisDialog, with the same OK-only FinishAcquisition.
    /// </summary>
    private static void ShowLinAxisDialog(object sender, System.EventArgs e)
    {
        RalleTra.DlgLinAxisSettings dlgLinAxisSettings = new RalleTra.DlgLinAxisSettings();

        if (
            dlgLinAxisSettings.ShowDialog()
            == System.Windows.Forms.DialogResult.OK
        )
        {
            AcquisitionController.FinishAcquisition();
        }
    }

    /// <summary>
    /// MeasuredLevel is stored as OffsetDbr only on OK. On any result, Axis_dB is turned on, the
    /// relative spectrum preset is selected and FinishAcquisition runs, so a cancel keeps the
    /// previously stored offset.
    /// </summary>
    private static void ShowRelativeLevelDialog(object sender, System.EventArgs e)
    {
        FrequencyLevelDialog dlgRefDbSetup = new FrequencyLevelDialog();

        if (dlgRefDbSetup.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            AppState.AppSettings.OffsetDbr = dlgRefDbSetup.MeasuredLevel;
        }

        buttons[ButtonId.Axis_dB].SetState(true);

        AppState.AppSettings.UiSettings.SetPreset(RalleTra.GraphType.SpectrumRelative);

        AcquisitionController.FinishAcquisition();
    }

    private static void OnYAxisKnobTurned(object sender, QAControls.KnobTurnedEventArgs e)
    {
        // Identifies the roller by value search in rollers. Lower moves the bottom of the range,
        // and Upper or any other roller moves the top.
        var sendingButton = (from b in rollers where b.Value == (sender) select b.Key);

        // The modifier keys set the spectrum step multiplier. The zoom key alone gives 5 * 4 = 20,
        // the pan key alone gives 5 * 0.2 = 1, and otherwise the step is 5. ModifierKeys is
        // compared for equality, so a combination with extra keys matches neither; if both
        // settings name the same key, the pan check wins because it runs second.
        double coarse = 1;

        if (System.Windows.Forms.Control.ModifierKeys == AppDefaults.ZoomModifierKey)
            coarse = 4;
        if (System.Windows.Forms.Control.ModifierKeys == AppDefaults.PanModifierKey)
            coarse = 0.2;

        switch (sendingButton.First())
        {
            case RollerId.Lower:
                // Spectrum example: with YMin -160, YMax 20 and no modifier, an increase moves
                // YMin to -155. The guard refuses a step that would bring YMin to or above YMax,
                // so YMin 16 and YMax 20 stay as they are.
                if (e.Increase)
                {
                    if (AppState.AppSettings.UiSettings.IsTimeDisplay())
                    {
                        // In time displays both limits scale about zero, whichever roller turns:
                        // -2 to 2 becomes -4 to 4 on an increase and -1 to 1 on a decrease. Each
                        // limit is then passed to Utils.Clamp with 100 and -100 as bounds, and the
                        // coarse multiplier is not used.
                        AppState.AppSettings.UiSettings.GetActivePreset().YMin *= 2;
                        AppState.AppSettings.UiSettings.GetActivePreset().YMax *= 2;

                        AppState.AppSettings.UiSettings.GetActivePreset().YMin = Utils.Clamp(
                            AppState.AppSettings.UiSettings.GetActivePreset().YMin,
                            100,
                            -100
                        );
                        AppState.AppSettings.UiSettings.GetActivePreset().YMax = Utils.Clamp(
                            AppState.AppSettings.UiSettings.GetActivePreset().YMax,
                            100,
                            -100
                        );
                    }
                    else
                    {
                        // Check wether the minimum graph scale does not cross the maximum
                        if (
                            AppState.AppSettings.UiSettings.GetActivePreset().YMin + 5 * coarse
                            < AppState.AppSettings.UiSettings.GetActivePreset().YMax
                        )
                            AppState.AppSettings.UiSettings.GetActivePreset().YMin += 5 * coarse;
                    }
                }
                else
                {
                    if (AppState.AppSettings.UiSettings.IsTimeDisplay())
                    {
                        AppState.AppSettings.UiSettings.GetActivePreset().YMin /= 2;
                        AppState.AppSettings.UiSettings.GetActivePreset().YMax /= 2;

                        AppState.AppSettings.UiSettings.GetActivePreset().YMin = Utils.Clamp(
                            AppState.AppSettings.UiSettings.GetActivePreset().YMin,
                            100,
                            -100
                        );
                        AppState.AppSettings.UiSettings.GetActivePreset().YMax = Utils.Clamp(
                            AppState.AppSettings.UiSettings.GetActivePreset().YMax,
                            100,
                            -100
                        );
                    }
                    else
                    {
                        // Lowering the bottom limit only widens the range, so it needs no crossing
                        // check. For example, -160 becomes -165, or -180 with the zoom key.
                        AppState.AppSettings.UiSettings.GetActivePreset().YMin -= 5 * coarse;
                    }
                }
                break;
            case RollerId.Upper:
            default:
                if (e.Increase)
                {
                    if (AppState.AppSettings.UiSettings.IsTimeDisplay())
                    {
                        AppState.AppSettings.UiSettings.GetActivePreset().YMin *= 2;
                        AppState.AppSettings.UiSettings.GetActivePreset().YMax *= 2;

                        AppState.AppSettings.UiSettings.GetActivePreset().YMin = Utils.Clamp(
                            AppState.AppSettings.UiSettings.GetActivePreset().YMin,
                            100,
                            -100
                        );
                        AppState.AppSettings.UiSettings.GetActivePreset().YMax = Utils.Clamp(
                            AppState.AppSettings.UiSettings.GetActivePreset().YMax,
                            100,
                            -100
                        );
                    }
                    else
                    {
                        // Raising the top limit also only widens the range. For example, YMax 20
                        // becomes 25, or 40 with the zoom key.
                        AppState.AppSettings.UiSettings.GetActivePreset().YMax += 5 * coarse;
                    }
                }
                else
                {
                    if (AppState.AppSettings.UiSettings.IsTimeDisplay())
                    {
                        AppState.AppSettings.UiSettings.GetActivePreset().YMin /= 2;
                        AppState.AppSettings.UiSettings.GetActivePreset().YMax /= 2;

                        AppState.AppSettings.UiSettings.GetActivePreset().YMin = Utils.Clamp(
                            AppState.AppSettings.UiSettings.GetActivePreset().YMin,
                            100,
                            -100
                        );
                        AppState.AppSettings.UiSettings.GetActivePreset().YMax = Utils.Clamp(
                            AppState.AppSettings.UiSettings.GetActivePreset().YMax,
                            100,
                            -100
                        );
                    }
                    else
                    {
                        // Check wether the minimum graph scale does not cross the maximum
                        if (
                            AppState.AppSettings.UiSettings.GetActivePreset().YMax
                            > AppState.AppSettings.UiSettings.GetActivePreset().YMin + 5 * coarse
                        )
                            AppState.AppSettings.UiSettings.GetActivePreset().YMax -= 5 * coarse;
                    }
                }

                break;
        }

        // Every roller turn ends here, so the new limits are applied the same way as after the
        // range buttons in AddAxisButtons.
        AcquisitionController.FinishAcquisition();
    }

    private static void OnAcquisitionKnobTurned(object sender, QAControls.KnobTurnedEventArgs e)
    {
        // Uses the same roller lookup; an unrecognised roller throws CalibrationException. Only
        // the Averaging path reaches the results panel refresh at the end.
        var sendingButton = (from b in rollers where b.Value == (sender) select b.Key);

        switch (sendingButton.First())
        {
            case RollerId.InputLevel:
                if (e.Increase)
                {
                    // The roller registered as InputLevel doubles or halves
                    // AcqSettings.BufferSize, for example 8192 to 16384 or to 4096. It hands the
                    // new size to SelectMeasurement and then returns, skipping the refresh below.
                    AppState.AppSettings.AcqSettings.BufferSize *= 2;
                }
                else
                {
                    AppState.AppSettings.AcqSettings.BufferSize /= 2;
                }
                AcquisitionController.SelectMeasurement(AppState.AppSettings.AcqSettings.BufferSize);

                return;

            case RollerId.Averaging:
                if (e.Increase)
                {
                    // With the zoom key, averaging moves to a multiple of 5 by rounding (value +
                    // 5) / 5. From 7, 12 / 5 = 2.4 rounds to 2, giving 10; from 8, 13 / 5 = 2.6
                    // rounds to 3, giving 15. Such quotients never fall on a .5 midpoint, so the
                    // rounding mode does not matter.
                    if (System.Windows.Forms.Control.ModifierKeys == AppDefaults.ZoomModifierKey)
                    {
                        // Go up in steps of 5
                        AppState.AppSettings.Averaging = (int)System.Math.Round((double)(
                            (AppState.AppSettings.Averaging + 5) / 5f
                        )) * 5;
                    }
                    else
                    {
                        // Go up in steps of 1
                        AppState.AppSettings.Averaging++;
                    }
                    // Both directions end with Utils.Clamp given 100 and 1. The clamped value is
                    // what SampleCapacity receives below.
                    AppState.AppSettings.Averaging = (int)Utils.Clamp(
                        AppState.AppSettings.Averaging,
                        100,
                        1
                    );
                }
                else
                {
                    // A zoom-key decrease rounds (value - 5) / 5 the same way. From 13, 8 / 5 =
                    // 1.6 rounds to 2, giving 10. From 7, 0.4 rounds to 0, and the clamp with
                    // lower bound 1 then applies. The plain decrement is skipped at 1.
                    if (
                        System.Windows.Forms.Control.ModifierKeys
                        == AppDefaults.ZoomModifierKey
                    )
                    {
                        // Go down in steps of 5
                        AppState.AppSettings.Averaging = (int)(System.Math.Round((double)(
                            (AppState.AppSettings.Averaging - 5) / 5f
                        )) * 5d);
                    }
                    else if (AppState.AppSettings.Averaging > 1)
                    {
                        // Go down in steps of 1
                        AppState.AppSettings.Averaging--;
                    }
                    AppState.AppSettings.Averaging = (int)Utils.Clamp(
                        AppState.AppSettings.Averaging,
                        100,
                        1
                    );
                }
                // The Averages measurement is re-added with false as its second argument.
                // SampleHistory.SampleCapacity is set to the new averaging count after every turn
                // of this roller.
                AcquisitionController.AddMeasurement(
                    RalleTra.Measurements.Averages,
                    false
                );
                SampleHistory.SampleCapacity = AppState.AppSettings.Averaging;
                break;

            default:
                throw new CalibrationException(Strings.Get(11559));
        }

        ResultsPanel.UpdateValuesFromSettings(AppState.AppSettings);
    }

    /// <summary>
    /// Ignores which button fired and reads all three states, with linear taking precedence over A
    /// and A over user EQ. If none is on, Weighting is left unchanged, but the display is cleared
    /// in every case.
    /// </summary>
    private static void OnWeightingChanged(object sender, System.EventArgs e)
    {
        if (buttons[ButtonId.AdcModeLinear].On)
        {
            AppState.AppSettings.Weighting = RalleTra.WeightingType.None;
        }
        else if (buttons[ButtonId.AdcModeA].On)
        {
            AppState.AppSettings.Weighting = RalleTra.WeightingType.AWeight;
        }
        else if (buttons[ButtonId.AdcModeUserEq].On)
        {
            AppState.AppSettings.Weighting = RalleTra.WeightingType.User;
        }

        AcquisitionController.ClearDisplay();
    }

    /// <summary>
    /// Opened by the user EQ option action. A result other than OK leaves weighting and button
    /// states untouched.
    /// </summary>
    private static void ShowUserEqDialog(object sender, System.EventArgs e)
    {
        FileLoadForm dlgUserEq = new FileLoadForm();

        var result = dlgUserEq.ShowDialog();

        if (result == System.Windows.Forms.DialogResult.OK)
        {
            AppState.AppSettings.Weighting = RalleTra.WeightingType.User;
            buttons[ButtonId.AdcModeUserEq].SetState(true);
        }
    }

    private static void OnWindowFunctionChanged(object sender, System.EventArgs e)
    {
        // Select the window function type
        var clickedButton =
            from b in buttons
            where b.Value == (sender as QAControls.QAButton)
            select b.Key;

        // Each ButtonId maps to exactly one WindowTypes value, and the default throws. The new
        // type must be written to AcqSettings before ProcessSpectra, because ProcessSpectra
        // receives those same AcqSettings together with the stored result.
        switch (clickedButton.First())
        {
            case ButtonId.WindowFunctionRectangle:
                AppState.AppSettings.AcqSettings.WindowType = RalleTra.WindowTypes.Rectangle;
                break;

            case ButtonId.WindowFunctionHann:
                AppState.AppSettings.AcqSettings.WindowType = RalleTra.WindowTypes.Hann;
                break;

            case ButtonId.WindowFunctionBartlett:
                AppState.AppSettings.AcqSettings.WindowType = RalleTra.WindowTypes.Bartlett;
                break;

            case ButtonId.WindowFunctionHamming:
                AppState.AppSettings.AcqSettings.WindowType = RalleTra.WindowTypes.Hamming;
                break;

            case ButtonId.WindowFunctionFlatTop:
                AppState.AppSettings.AcqSettings.WindowType = RalleTra.WindowTypes.FlatTop;
                break;

            default:
                throw new CalibrationException(Strings.Get(11726));
        }

        // Before the first capture there is nothing to process again
        if (AppState.CurrentResult != null && AppState.CurrentResult.ResultLeft != null)
        {
            // Spectra are recomputed from AppState.CurrentResult first, then ProcessCapture runs.
            // FinishAcquisition below runs whether or not a result existed.
            AcquisitionController.ProcessSpectra(null, AppState.AppSettings.AcqSettings, AppState.CurrentResult);
            AcquisitionController.ProcessCapture(null);
        }
        AcquisitionController.FinishAcquisition();
    }

    private static void OnMeasurementChanged(object sender, System.EventArgs e)
    {
        // Handle the analyzer settings radio buttons

        var clickedButton =
            from b in buttons
            where b.Value == (sender as QAControls.QAButton)
            select b.Key;

        QAControls.QAButton SenderButton = (sender as QAControls.QAButton);

        // Every case follows one pattern. Switching a button on turns the expo chirp button off,
        // then adds the L variant if WindowYAxisDbr is on and the R variant if WindowYAxisV_pm_1
        // is on. Switching it off removes those same variants. With both channel buttons off, a
        // toggle changes no measurement. All calls pass false as the second argument, unlike the
        // SysGen calls in ApplyGeneratorStates.
        switch (clickedButton.First())
        {
            case ButtonId.GainDb:
                if (SenderButton.On)
                {
                    buttons[ButtonId.GeneratorExpoChirpEnable].SetState(false);
                    if (buttons[ButtonId.WindowYAxisDbr].On)
                        AcquisitionController.AddMeasurement(RalleTra.Measurements.LGainDb, false);
                    if (buttons[ButtonId.WindowYAxisV_pm_1].On)
                        AcquisitionController.AddMeasurement(RalleTra.Measurements.RGainDb, false);
                }
                else
                {
                    if (buttons[ButtonId.WindowYAxisDbr].On)
                        AcquisitionController.RemoveMeasurement(RalleTra.Measurements.LGainDb, false);
                    if (buttons[ButtonId.WindowYAxisV_pm_1].On)
                        AcquisitionController.RemoveMeasurement(RalleTra.Measurements.RGainDb, false);
                }
                break;

            case ButtonId.RmsDbv:
                if (SenderButton.On)
                {
                    buttons[ButtonId.GeneratorExpoChirpEnable].SetState(false);
                    if (buttons[ButtonId.WindowYAxisDbr].On)
                        AcquisitionController.AddMeasurement(RalleTra.Measurements.LRmsDbv, false);
                    if (buttons[ButtonId.WindowYAxisV_pm_1].On)
                        AcquisitionController.AddMeasurement(RalleTra.Measurements.RRmsDbv, false);
                }
                else
                {
                    if (buttons[ButtonId.WindowYAxisDbr].On)
                        AcquisitionController.RemoveMeasurement(RalleTra.Measurements.LRmsDbv, false);
                    if (buttons[ButtonId.WindowYAxisV_pm_1].On)
                        AcquisitionController.RemoveMeasurement(RalleTra.Measurements.RRmsDbv, false);
                }
                break;

            case ButtonId.ThdDb:
                if (SenderButton.On)
                {
                    buttons[ButtonId.GeneratorExpoChirpEnable].SetState(false);
                    if (buttons[ButtonId.WindowYAxisDbr].On)
                        AcquisitionController.AddMeasurement(RalleTra.Measurements.LThdDb, false);
                    if (buttons[ButtonId.WindowYAxisV_pm_1].On)
                        AcquisitionController.AddMeasurement(RalleTra.Measurements.RThdDb, false);
                }
                else
                {
                    if (buttons[ButtonId.WindowYAxisDbr].On)
                        AcquisitionController.RemoveMeasurement(RalleTra.Measurements.LThdDb, false);
                    if (buttons[ButtonId.WindowYAxisV_pm_1].On)
                        AcquisitionController.RemoveMeasurement(RalleTra.Measurements.RThdDb, false);
                }
                break;

            case ButtonId.ThdnDb:
                if (SenderButton.On)
                {
                    buttons[ButtonId.GeneratorExpoChirpEnable].SetState(false);
                    if (buttons[ButtonId.WindowYAxisDbr].On)
                        AcquisitionController.AddMeasurement(RalleTra.Measurements.LThdnDb, false);
                    if (buttons[ButtonId.WindowYAxisV_pm_1].On)
                        AcquisitionController.AddMeasurement(RalleTra.Measurements.RThdnDb, false);
                }
                else
                {
                    if (buttons[ButtonId.WindowYAxisDbr].On)
                        AcquisitionController.RemoveMeasurement(RalleTra.Measurements.LThdnDb, false);
                    if (buttons[ButtonId.WindowYAxisV_pm_1].On)
                        AcquisitionController.RemoveMeasurement(RalleTra.Measurements.RThdnDb, false);
                }
                break;

            case ButtonId.SnrDb:
                if (SenderButton.On)
                {
                    buttons[ButtonId.GeneratorExpoChirpEnable].SetState(false);
                    if (buttons[ButtonId.WindowYAxisDbr].On)
                        AcquisitionController.AddMeasurement(RalleTra.Measurements.LSnrDb, false);
                    if (buttons[ButtonId.WindowYAxisV_pm_1].On)
                        AcquisitionController.AddMeasurement(RalleTra.Measurements.RSnrDb, false);
                }
                else
                {
                    if (buttons[ButtonId.WindowYAxisDbr].On)
                        AcquisitionController.RemoveMeasurement(RalleTra.Measurements.LSnrDb, false);
                    if (buttons[ButtonId.WindowYAxisV_pm_1].On)
                        AcquisitionController.RemoveMeasurement(RalleTra.Measurements.RSnrDb, false);
                }
                break;

            default:
                throw new CalibrationException(Strings.Get(11677));
        }
    }

    /// <summary>
    /// Puts the five generator buttons into the pattern for one source. Sine restores both sine
    /// buttons from SigGen1Enabled and SigGen2Enabled and clears the rest; Multitone, WhiteNoise
    /// and ExpoChirp each leave only their own button on; Off clears all five. Any other value,
    /// OutputSources.User included, throws before ApplyGeneratorStates runs.
    /// </summary>
    public static void SetOutputSourceState(RalleTra.OutputSources outputSource)
    {
        switch (outputSource)
        {
            case RalleTra.OutputSources.Sine:
                buttons[ButtonId.Generator1Enable].SetState(AppState.AppSettings.AcqSettings.SigGen1Enabled);
                buttons[ButtonId.Generator2Enable].SetState(AppState.AppSettings.AcqSettings.SigGen2Enabled);
                buttons[
                    ButtonId.GeneratorMultitoneEnable
                ].SetState(false);
                buttons[ButtonId.GeneratorWhiteNoiseEnable].SetState(false);
                buttons[ButtonId.GeneratorExpoChirpEnable].SetState(false);
                break;

            case RalleTra.OutputSources.Multitone:
                buttons[ButtonId.Generator1Enable].SetState(false);
                buttons[ButtonId.Generator2Enable].SetState(false);
                buttons[
                    ButtonId.GeneratorMultitoneEnable
                ].SetState(true);
                buttons[ButtonId.GeneratorWhiteNoiseEnable].SetState(false);
                buttons[ButtonId.GeneratorExpoChirpEnable].SetState(false);
                break;

            case RalleTra.OutputSources.WhiteNoise:
                buttons[ButtonId.Generator1Enable].SetState(false);
                buttons[ButtonId.Generator2Enable].SetState(false);
                buttons[
                    ButtonId.GeneratorMultitoneEnable
                ].SetState(false);
                buttons[ButtonId.GeneratorWhiteNoiseEnable].SetState(true);
                buttons[ButtonId.GeneratorExpoChirpEnable].SetState(false);
                break;

            case RalleTra.OutputSources.ExpoChirp:
                buttons[ButtonId.Generator1Enable].SetState(false);
                buttons[ButtonId.Generator2Enable].SetState(false);
                buttons[
                    ButtonId.GeneratorMultitoneEnable
                ].SetState(false);
                buttons[ButtonId.GeneratorWhiteNoiseEnable].SetState(false);
                buttons[ButtonId.GeneratorExpoChirpEnable].SetState(true);
                break;

            case RalleTra.OutputSources.Off:
                buttons[ButtonId.Generator1Enable].SetState(false);
                buttons[ButtonId.Generator2Enable].SetState(false);
                buttons[
                    ButtonId.GeneratorMultitoneEnable
                ].SetState(false);
                buttons[ButtonId.GeneratorWhiteNoiseEnable].SetState(false);
                buttons[ButtonId.GeneratorExpoChirpEnable].SetState(false);
                break;

            default:
                throw new System.NotImplementedException(Strings.Get(11680));
        }

        // Brings the SysGen measurements in line with the buttons just set, so callers of this
        // method never need to do it themselves.
        ApplyGeneratorStates();
    }

    // Function which checks the button states and sets the actual generator states accordingly
    private static void ApplyGeneratorStates()
    {
        // Every call visits all five buttons and adds or removes the matching SysGen measurement,
        // so the measurement list follows the buttons even when only one changed. The first four
        // pass true as the second argument, and the expo chirp pair passes false.
        if (buttons[ButtonId.Generator1Enable].On)
        {
            AcquisitionController.AddMeasurement(
                RalleTra.Measurements.SysGen1,
                true
            );
        }
        else
        {
            AcquisitionController.RemoveMeasurement(
                RalleTra.Measurements.SysGen1,
                true
            );
        }

        if (buttons[ButtonId.Generator2Enable].On)
        {
            AcquisitionController.AddMeasurement(
                RalleTra.Measurements.SysGen2,
                true
            );
        }
        else
        {
            AcquisitionController.RemoveMeasurement(
                RalleTra.Measurements.SysGen2,
                true
            );
        }

        if (buttons[ButtonId.GeneratorMultitoneEnable].On)
        {
            AcquisitionController.AddMeasurement(
                RalleTra.Measurements.SysGenMultitone,
                true
            );
        }
        else
        {
            AcquisitionController.RemoveMeasurement(
                RalleTra.Measurements.SysGenMultitone,
                true
            );
        }

        if (buttons[ButtonId.GeneratorWhiteNoiseEnable].On)
        {
            AcquisitionController.AddMeasurement(
                RalleTra.Measurements.SysGenWhiteNoise,
                true
            );
        }
        else
        {
            AcquisitionController.RemoveMeasurement(
                RalleTra.Measurements.SysGenWhiteNoise,
                true
            );
        }

        if (buttons[ButtonId.GeneratorExpoChirpEnable].On)
        {
            AcquisitionController.AddMeasurement(
                RalleTra.Measurements.SysGenExpoChirp,
                false
            );
        }
        else
        {
            AcquisitionController.RemoveMeasurement(
                RalleTra.Measurements.SysGenExpoChirp,
                false
            );
        }
    }

    /// <summary>
    /// Option action of the expo chirp button. The dialog result is not examined and nothing is
    /// refreshed afterwards.
    /// </summary>
    private static void ShowFrequencyResponseDialog(object sender, System.EventArgs e)
    {
        FrequencyResponseDialog dlgFrequencyResponse = new FrequencyResponseDialog();

        dlgFrequencyResponse.ShowDialog();
    }

    public static void DoNothing()
    {
    }


    /// <summary>
    /// Option action of the ThdnDb button. The dialog result is not examined.
    /// </summary>
    private static void ShowDisplayDialog(object sender, System.EventArgs e)
    {
        DisplayDialog dlgDisplay = new DisplayDialog();

        dlgDisplay.ShowDialog();
    }


    /// <summary>
    /// Option action of the ThdDb button. The dialog result is not examined.
    /// </summary>
    private static void ShowThdSettingsDialog(object sender, System.EventArgs e)
    {
        ThdSettingsDialog dlgThdSettings = new ThdSettingsDialog();

        dlgThdSettings.ShowDialog();
    }

    /// <summary>
    /// Option action of the RmsDbv button. The dialog result is not examined.
    /// </summary>
    private static void ShowRmsDialog(object sender, System.EventArgs e)
    {
        RalleTra.DlgRms dlgRmsdBv = new RalleTra.DlgRms();

        dlgRmsdBv.ShowDialog();
    }

    /// <summary>
    /// Option action of the multitone button. The dialog result is not examined.
    /// </summary>
    private static void ShowMultitoneDialog(object sender, System.EventArgs e)
    {
        RalleTra.DlgGenMultitone dlgGenMultitone = new RalleTra.DlgGenMultitone();

        dlgGenMultitone.ShowDialog();
    }

    private static void OnGeneratorChanged(object sender, System.EventArgs e)
    {
        // Handle the generator enable radio buttons

        var clickedButton =
            from b in buttons
            where b.Value == (sender as QAControls.QAButton)
            select b.Key;

        // Each sine button copies its On state into its own enable flag and makes Sine the source,
        // so both sine generators can be on together. The multitone, white noise and chirp buttons
        // change the source only when switched on. Switching one of them off leaves OutputSource
        // at its old value until the all-off check below.
        switch (clickedButton.First())
        {
            case ButtonId.Generator1Enable:
                // Example: while multitone is selected, pressing Generator1 on sets SigGen1Enabled
                // and OutputSource = Sine. SetOutputSourceState(Sine) then turns the multitone
                // button off and sets Generator2 from SigGen2Enabled.
                AppState.AppSettings.AcqSettings.SigGen1Enabled = (sender as QAControls.QAButton).On;
                AppState.AppSettings.AcqSettings.OutputSource = RalleTra.OutputSources.Sine;
                break;

            case ButtonId.Generator2Enable:
                AppState.AppSettings.AcqSettings.SigGen2Enabled = (sender as QAControls.QAButton).On;
                AppState.AppSettings.AcqSettings.OutputSource = RalleTra.OutputSources.Sine;
                break;

            case ButtonId.GeneratorMultitoneEnable:
                if (buttons[ButtonId.GeneratorMultitoneEnable].On)
                {
                    AppState.AppSettings.AcqSettings.OutputSource = RalleTra.OutputSources.Multitone;
                }
                break;

            case ButtonId.GeneratorWhiteNoiseEnable:
                if (buttons[ButtonId.GeneratorWhiteNoiseEnable].On)
                {
                    AppState.AppSettings.AcqSettings.OutputSource = RalleTra.OutputSources.WhiteNoise;
                }
                break;

            case ButtonId.GeneratorExpoChirpEnable:
                if (buttons[ButtonId.GeneratorExpoChirpEnable].On)
                {
                    AppState.AppSettings.AcqSettings.OutputSource = RalleTra.OutputSources.ExpoChirp;
                }
                break;

            default:
                throw new CalibrationException(Strings.Get(10864));
        }

        // If the click left all five buttons off, such as turning off white noise when it was the
        // only source, the source becomes Off. SetOutputSourceState then applies Off to every
        // button.
        if (
            AllOff(
                new ButtonId[]
                {
                    ButtonId.Generator1Enable,
                    ButtonId.Generator2Enable,
                    ButtonId.GeneratorMultitoneEnable,
                    ButtonId.GeneratorWhiteNoiseEnable,
                    ButtonId.GeneratorExpoChirpEnable
                }
            )
        )
        {
            AppState.AppSettings.AcqSettings.OutputSource = RalleTra.OutputSources.Off;
        }
        // Re-applying the source makes the buttons mutually exclusive again and resynchronises the
        // SysGen measurements through ApplyGeneratorStates.
        SetOutputSourceState(AppState.AppSettings.AcqSettings.OutputSource);

        AcquisitionController.ClearDisplay();

        // Playback follows the two sine enable flags, not the button states. With either flag set,
        // playback starts only from Idle and only when IdleToneGeneration is on. With both flags
        // cleared, StopPlaybackAsync is called only when the controller state is Generating.
        if (
            AppState.AppSettings.AcqSettings.SigGen1Enabled
            || AppState.AppSettings.AcqSettings.SigGen2Enabled
        )
        {
            // Start the tone only when playback is not already running
            if (AcquisitionController.State == ConnectionState.Idle && AppState.AppSettings.IdleToneGeneration)
            {
                AcquisitionController.StartPlayback(null);
            }
        }
        else if (AcquisitionController.State == ConnectionState.Generating)
        {
            AcquisitionController.StopPlaybackAsync();
        }
    }


    private static void OnGeneratorKnobTurned(object sender, QAControls.KnobTurnedEventArgs e)
    {
        var sendingButton = (
            from b in rollers
            where b.Value == (sender)
            select b.Key
        );

        // coarse holds the signed step. adder multiplies level steps by 10 with the zoom key
        // alone, by 0.1 with the pan key alone, and by 1 otherwise. The frequency rollers do not
        // use adder.
        double coarse = 0;
        double adder = 1;

        if (System.Windows.Forms.Control.ModifierKeys == AppDefaults.ZoomModifierKey)
            adder = 10;

        if (System.Windows.Forms.Control.ModifierKeys == AppDefaults.PanModifierKey)
            adder = 0.1;

        switch (sendingButton.First())
        {
            case RollerId.Output1Levell:

                // The output 1 level step is SigGen1AmpInc * adder, negated on a decrease; with
                // SigGen1AmpInc 0.5 and the zoom key, a turn down subtracts 5. The step goes to
                // the level of whichever source is active. Off and User change nothing and skip
                // AddMeasurement.
                coarse = AppState.AppSettings.AcqSettings.SigGen1AmpInc * adder;
                if (e.Increase == false)
                    coarse = -coarse;

                switch (AppState.AppSettings.AcqSettings.OutputSource)
                {
                    case RalleTra.OutputSources.Off:
                    case RalleTra.OutputSources.User:
                        break;

                    case RalleTra.OutputSources.Sine:
                        AppState.AppSettings.AcqSettings.SigGen1AmpDbv += coarse;
                        // The upper bound given to Utils.Clamp is the largest entry of
                        // AppState.Engine.GainSteps, and the lower bound is MinGeneratorLevelDbv.
                        AppState.AppSettings.AcqSettings.SigGen1AmpDbv = Utils.Clamp(
                            AppState.AppSettings.AcqSettings.SigGen1AmpDbv,
                            AppState.Engine.GainSteps.Max(),
                            AppDefaults.MinGeneratorLevelDbv
                        );
                        AcquisitionController.AddMeasurement(
                            RalleTra.Measurements.SysGen1,
                            false
                        );
                        break;

                    case RalleTra.OutputSources.Multitone:
                        AppState.AppSettings.AcqSettings.SigGenMultitoneAmpDbv += coarse;
                        AppState.AppSettings.AcqSettings.SigGenMultitoneAmpDbv = Utils.Clamp(
                            AppState.AppSettings.AcqSettings.SigGenMultitoneAmpDbv,
                            AppState.Engine.GainSteps.Max(),
                            AppDefaults.MinGeneratorLevelDbv
                        );
                        AcquisitionController.AddMeasurement(
                            RalleTra.Measurements.SysGenMultitone,
                            false
                        );
                        break;

                    case RalleTra.OutputSources.WhiteNoise:
                        AppState.AppSettings.AcqSettings.SigGenWhiteNoiseAmpDbv += coarse;
                        // White noise gets a lower ceiling: the GainSteps maximum minus
                        // NoiseGenHeadroomDb.
                        AppState.AppSettings.AcqSettings.SigGenWhiteNoiseAmpDbv = Utils.Clamp(
                            AppState.AppSettings.AcqSettings.SigGenWhiteNoiseAmpDbv,
                            AppState.Engine.GainSteps.Max() - AppDefaults.NoiseGenHeadroomDb,
                            AppDefaults.MinGeneratorLevelDbv
                        );
                        AcquisitionController.AddMeasurement(
                            RalleTra.Measurements.SysGenWhiteNoise,
                            false
                        );
                        break;

                    case RalleTra.OutputSources.ExpoChirp:
                        AppState.AppSettings.AcqSettings.SigGenExpoChirpAmpDbv += coarse;
                        AppState.AppSettings.AcqSettings.SigGenExpoChirpAmpDbv = Utils.Clamp(
                            AppState.AppSettings.AcqSettings.SigGenExpoChirpAmpDbv,
                            AppState.Engine.GainSteps.Max(),
                            AppDefaults.MinGeneratorLevelDbv
                        );
                        AcquisitionController.AddMeasurement(
                            RalleTra.Measurements.SysGenExpoChirp,
                            false
                        );
                        break;

                    default:
                        break;
                }
                break;

            case RollerId.Output1Freq:
                // In Hz mode, SigGen1FreqInc is added or subtracted, then clamped between
                // MinFrequencyHz and half the sample rate (24000 at 48000). In octave mode,
                // ScaleUp or ScaleDown receives 1 / SigGen1FreqIncOneOverOctaves, for example 1/3
                // when that setting is 3.
                if (AppState.AppSettings.AcqSettings.SigGen1FreqIncUseHz)
                {
                    coarse = AppState.AppSettings.AcqSettings.SigGen1FreqInc;
                    AppState.AppSettings.AcqSettings.SigGen1FreqHz += (e.Increase ? coarse : -coarse);
                    AppState.AppSettings.AcqSettings.SigGen1FreqHz = Utils.Clamp(
                        AppState.AppSettings.AcqSettings.SigGen1FreqHz,
                        AppState.AppSettings.AcqSettings.SampleRate / 2,
                        AppDefaults.MinFrequencyHz
                    );
                }
                else
                {
                    double d1;
                    if (e.Increase)
                    {
                        d1 = SignalMath.ScaleUp(AppState.AppSettings.AcqSettings.SigGen1FreqHz, 1d / AppState.AppSettings.AcqSettings.SigGen1FreqIncOneOverOctaves);
                    }
                    else
                    {
                        d1 = SignalMath.ScaleDown(AppState.AppSettings.AcqSettings.SigGen1FreqHz, 1d / AppState.AppSettings.AcqSettings.SigGen1FreqIncOneOverOctaves);
                    }
                    // In octave mode the new frequency is stored only while the source is Sine,
                    // whereas the Hz branch writes it for any source. AddMeasurement for SysGen1
                    // follows in both modes.
                    if (AppState.AppSettings.AcqSettings.OutputSource == RalleTra.OutputSources.Sine)
                    {
                        AppState.AppSettings.AcqSettings.SigGen1FreqHz = d1;
                        AppState.AppSettings.AcqSettings.SigGen1FreqHz = Utils.Clamp(
                            AppState.AppSettings.AcqSettings.SigGen1FreqHz,
                            AppState.AppSettings.AcqSettings.SampleRate / 2,
                            AppDefaults.MinFrequencyHz
                        );
                    }
                }
                AcquisitionController.AddMeasurement(
                    RalleTra.Measurements.SysGen1,
                    false
                );
                break;

            case RollerId.Output2Level:
                coarse = AppState.AppSettings.AcqSettings.SigGen2AmpIncDb * adder;
                if (e.Increase == false)
                    coarse = -coarse;
                // The output 2 level changes only while the source is Sine. For any other source,
                // the break skips the update, but ClearDisplay and the panel refresh at the end
                // still run.
                if (AppState.AppSettings.AcqSettings.OutputSource != RalleTra.OutputSources.Sine)
                    break;
                AppState.AppSettings.AcqSettings.SigGen2AmpDbv += coarse;
                AppState.AppSettings.AcqSettings.SigGen2AmpDbv = Utils.Clamp(
                    AppState.AppSettings.AcqSettings.SigGen2AmpDbv,
                    AppState.Engine.GainSteps.Max(),
                    AppDefaults.MinGeneratorLevelDbv
                );
                AcquisitionController.AddMeasurement(
                    RalleTra.Measurements.SysGen2,
                    false
                );
                break;

            // Output 2 frequency follows the same two modes as output 1. In octave mode,
            // AddMeasurement is called only when the new value was stored.
            case RollerId.Output2Freq:
                if (AppState.AppSettings.AcqSettings.SigGen2FreqIncUseHz)
                {
                    coarse = AppState.AppSettings.AcqSettings.SigGen2FreqInc;
                    AppState.AppSettings.AcqSettings.SigGen2FreqHz += e.Increase ? coarse : -coarse;
                    AppState.AppSettings.AcqSettings.SigGen2FreqHz = Utils.Clamp(
                        AppState.AppSettings.AcqSettings.SigGen2FreqHz,
                        AppState.AppSettings.AcqSettings.SampleRate / 2,
                        AppDefaults.MinFrequencyHz
                    );
                    AcquisitionController.AddMeasurement(
                        RalleTra.Measurements.SysGen2,
                        false
                    );
                }
                else
                {
                    double d2;
                    if (e.Increase)
                    {
                        d2 = SignalMath.ScaleUp(AppState.AppSettings.AcqSettings.SigGen2FreqHz, 1d / AppState.AppSettings.AcqSettings.SigGen2FreqIncOneOverOctaves);
                    }
                    else
                    {
                        d2 = SignalMath.ScaleDown(AppState.AppSettings.AcqSettings.SigGen2FreqHz, 1d / AppState.AppSettings.AcqSettings.SigGen2FreqIncOneOverOctaves);
                    }
                    if (AppState.AppSettings.AcqSettings.OutputSource == RalleTra.OutputSources.Sine)
                    {
                        AppState.AppSettings.AcqSettings.SigGen2FreqHz = d2;
                        AppState.AppSettings.AcqSettings.SigGen2FreqHz = Utils.Clamp(
                            AppState.AppSettings.AcqSettings.SigGen2FreqHz,
                            AppState.AppSettings.AcqSettings.SampleRate / 2,
                            AppDefaults.MinFrequencyHz
                        );
                        AcquisitionController.AddMeasurement(
                            RalleTra.Measurements.SysGen2,
                            false
                        );
                    }
                }
                break;

            default:
                throw new CalibrationException(Strings.Get(10766));
        }

        // Every roller turn that does not throw ends by clearing the display and refreshing the
        // results panel from AppSettings.
        AcquisitionController.ClearDisplay();
        ResultsPanel.UpdateValuesFromSettings(AppState.AppSettings);
    }


    public static void OnInputRangeButtonPressed(object sender, System.EventArgs e)
    {
        // Returns without effect when UsbConnection reports no connection. The range comes from
        // parsing the button's TextWhenOn, which AddInputRangeButtons set to the range value; a
        // button labelled 5 sets a maximum input of 5.
        if (!UsbConnection.IsConnected)
            return;

        // Since this can be called programmatically, we must explicitly change the input range here
        AcquisitionController.SetMaxInput(System.Convert.ToInt32((sender as QAControls.QAButton).TextWhenOn), true, false);
    }

    public static void OnRunButtonPressed(object sender, System.EventArgs e)
    {
        // Reads the acquisition button's state rather than the sender. On starts
        // RunAcquisitionAsync with true and two nulls, and off calls Stop. StartRunState and
        // StopRunState set the same button from code.
        if (buttons[ButtonId.SetAcquisitionMode].On)
        {
            AcquisitionController.RunAcquisitionAsync(true, null, null);
        }
        else
        {
            AcquisitionController.Stop();
        }
    }

    private static void ShowAcquisitionDialog(object sender, System.EventArgs e)
    {
        // Acquisition is stopped before the dialog is created. Nothing in this method restarts it
        // after the dialog closes.
        AcquisitionController.Stop();
        RalleTra.DlgAcquisition dlgAcquisition = new RalleTra.DlgAcquisition();

        dlgAcquisition.ShowDialog();
    }

    public static async void RunIdleToneAsync(object sender, System.EventArgs e)
    {
        // Passes the idle-tone button's current On state to ToggleIdleTone.
        AcquisitionController.ToggleIdleTone(buttons[ButtonId.OctaveResolutionProgress].On);
    }

    private static void ShowMonitorSettingsDialog(object sender, System.EventArgs e)
    {
        RalleTra.DlgMonitorSettings dlgMonitorSettings = new RalleTra.DlgMonitorSettings();

        dlgMonitorSettings.ShowDialog();
    }

    public static async void ToggleMonitorAsync(object sender, System.EventArgs e)
    {
        // On starts the aux stream. Off awaits StopAuxStreamAsync, so this async void handler
        // hands control back to the UI message loop while the stop is in progress.
        if (buttons[ButtonId.GenerateAuxillaryWire].On)
        {
            AcquisitionController.StartAuxStream();
        }
        else
        {
            await AcquisitionController.StopAuxStreamAsync();
        }
    }

    private static bool AllOff(ButtonId[] ids)
    {
        // Returns true only when the count of buttons that are on is zero, so an empty array also
        // gives true. An id not present in buttons throws KeyNotFoundException.
        var count = 0;

        // Count the buttons that are on
        foreach (var button in ids)
        {
            if (buttons[button].On)
                count++;
        }
        return count == 0;
    }

    public static void UpdateSampleRateButtons(int sampleRate)
    {
        // Runs through InvokeIfRequired on AppState.MainWindow, like the other public setters
        // below. Only 48000, 96000 and 192000 have buttons. Any other rate throws
        // CalibrationException with the rate formatted into the message, whereas LoadSettingsToUi
        // skips unknown rates.
        RalleTra.SynchronizeInvokeExtensions.InvokeIfRequired<MainForm>(
            AppState.MainWindow,
            (c) =>
            {
                switch (sampleRate)
                {
                    case 48000:
                        buttons[ButtonId.OctaveResolutionWhole].SetState(true);
                        break;
                    case 96000:
                        buttons[ButtonId.OctaveResolutionThird].SetState(true);
                        break;
                    case 192000:
                        buttons[ButtonId.OctaveResolutionSixth].SetState(true);
                        break;
                    default:
                        throw new CalibrationException(string.Format(Strings.Get(10929), sampleRate));
                }
            }
        );
    }

    public static void SetSampleRateButtonsEnabled(bool enable)
    {
        RalleTra.SynchronizeInvokeExtensions.InvokeIfRequired<MainForm>(
            AppState.MainWindow,
            (c) =>
            {
                // Switches all three rate buttons together. StartRunState and StopRunState call
                // this, so the rate buttons cannot be pressed while a run is marked as started.
                buttons[ButtonId.OctaveResolutionSixth].Enabled = enable;
                buttons[ButtonId.OctaveResolutionThird].Enabled = enable;
                buttons[ButtonId.OctaveResolutionWhole].Enabled = enable;
            }
        );
    }

    public static void SetInputRangeButtonsEnabled(bool enable, bool onlyInBand)
    {
        RalleTra.SynchronizeInvokeExtensions.InvokeIfRequired<MainForm>(
            AppState.MainWindow,
            (c) =>
            {
                foreach (var kvp in inputRangeButtons)
                {
                    // Disabling, or enabling without onlyInBand, applies to every range button.
                    // Enabling with onlyInBand enables only buttons whose parsed label appears in
                    // RightBins and leaves the others as they were; after a full disable, only the
                    // RightBins row comes back. Contains here is the System.Linq extension.
                    if (!enable || !onlyInBand)
                    {
                        kvp.Value.Enabled = enable;
                    }
                    else if (
                        AppState.Engine.RightBins.Contains(
                            System.Convert.ToInt32(kvp.Value.TextWhenOn)
                        )
                    )
                    {
                        kvp.Value.Enabled = enable;
                    }
                }
            }
        );
    }

    public static void SetRunControlsEnabled(bool enable, bool toneFlag)
    {
        RalleTra.SynchronizeInvokeExtensions.InvokeIfRequired<MainForm>(
            AppState.MainWindow,
            (c) =>
            {
                // Switches the run row as a unit and passes toneFlag on as onlyInBand for the
                // range buttons. The nested setters go through InvokeIfRequired again from inside
                // this lambda. When disabling, the acquisition, idle-tone and aux buttons are also
                // turned off, so none of them stays on while it cannot be pressed.
                buttons[ButtonId.SetAcquisitionMode].Enabled = enable;
                SetSampleRateButtonsEnabled(enable);
                SetInputRangeButtonsEnabled(enable, toneFlag);
                buttons[ButtonId.OctaveResolutionProgress].Enabled = enable;
                buttons[ButtonId.GenerateAuxillaryWire].Enabled = enable;

                if (!enable)
                {
                    buttons[ButtonId.SetAcquisitionMode].SetState(false);
                    buttons[ButtonId.OctaveResolutionProgress].SetState(false);
                    buttons[ButtonId.GenerateAuxillaryWire].SetState(false);
                }
            }
        );
    }

    public static void SetButtonOn(ButtonId button, bool enabled)
    {
        RalleTra.SynchronizeInvokeExtensions.InvokeIfRequired<MainForm>(
            AppState.MainWindow,
            (c) =>
            {
                // Accepts any ButtonId registered by AddButton. An unregistered id throws
                // KeyNotFoundException inside the invoked lambda.
                buttons[button].SetState(enabled);
            }
        );
    }

    /// <summary>
    /// Returns the state of the given button
    /// </summary>
    public static bool IsButtonOn(ButtonId c)
    {
        // Throws KeyNotFoundException for an id that AddButton never registered.
        return buttons[c].On;
    }

    public static void SelectInputRangeButton(int maxInput)
    {
        // maxInput must be one of the LeftBins or RightBins values used as keys in
        // AddInputRangeButtons; otherwise the indexer throws KeyNotFoundException.
        inputRangeButtons[maxInput].SetState(true);
    }

    /// <summary>
    /// Helper function which generates a state button and appends it to the given control
    /// Also adds the button to the dictionary so that we can access it by a key.
    /// </summary>
    private static QAControls.QAButton AddButton(
        System.Windows.Forms.Panel c,
        ButtonId @enum,
        System.Drawing.Point pos,
        System.Drawing.Size size,
        System.EventHandler handler,
        string groupName,
        string text,
        string toolTipText = "",
        string textWhenOff = ""
    )
    {
        // Every button starts with normalFont and AllowAllOff false, and callers override these
        // after the call where needed. TextWhenOff falls back to the label when textWhenOff is
        // empty, which is the case for every call in this file.
        var b = new QAControls.QAButton()
        {
            Size = size,
            Location = pos,
            Font = normalFont,
            TextWhenOn = text,
            TextWhenOff = textWhenOff == "" ? text : textWhenOff,
            GroupName = groupName,
            AllowAllOff = false
        };

        b.ButtonPressed += handler;

        c.Controls.Add(b);

        // Dictionary.Add throws ArgumentException for a ButtonId already present, so each id can
        // be created only once. The handlers' reverse lookups depend on this one-to-one mapping
        // between id and control.
        buttons.Add(@enum, b);

        // All buttons share the single ToolTip made in Initialize. Buttons called without a
        // tooltip pass an empty string.
        toolTip.SetToolTip(b, toolTipText);

        return b;
    }

    /// <summary>
    /// Helper function which generates a Roller and appends it to the given panel.
    /// Also adds the roller to the dictionary so that we can access it by a key.
    /// </summary>
    private static QAControls.QARoller AddRoller(
        System.Windows.Forms.Panel c,
        RollerId @enum,
        System.Drawing.Point pos,
        System.Drawing.Size size,
        System.EventHandler<QAControls.KnobTurnedEventArgs> handler,
        string toolTipText = ""
    )
    {
        // Rollers get only size and location here. Their tooltip goes on the roller's own ToolTip
        // property, and the RollerId key must be unique, as with AddButton.
        var r = new QAControls.QARoller()
        {
            Size = size,
            Location = pos,
        };

        r.KnobTurned += handler;

        c.Controls.Add(r);

        rollers.Add(@enum, r);

        r.ToolTip = toolTipText;

        return r;
    }

    /// <summary>
    /// Pushes a settings object onto the buttons. PresetIndex, displayOptions and WindowType must
    /// each have a matching button, or CalibrationException is thrown part way through with earlier
    /// buttons already changed. Sample rate and weighting values without a button are skipped. The
    /// final SetOutputSourceState call also resynchronises the generator measurements, and it
    /// throws for OutputSources.User.
    /// </summary>
    public static void LoadSettingsToUi(RalleTra.Settings s)
    {
        // Apply the loaded setup to the GUI

        switch (s.UiSettings.PresetIndex)
        {
            // The spectrum and time presets reproduce the axis-button enabling that
            // OnGraphPresetChanged performs for the Medium and Wide buttons.
            case RalleTra.GraphType.SpectrumAbsolute:
                buttons[ButtonId.WindowScrollMedium].SetState(true);
                buttons[ButtonId.AxisAuto].SetState(true);

                buttons[ButtonId.AxisAuto].Enabled = true;
                buttons[ButtonId.Axis_dB].Enabled = true;
                buttons[ButtonId.AxisLinear].Enabled = true;
                buttons[ButtonId.AxisLog].Enabled = true;

                break;

            case RalleTra.GraphType.SpectrumRelative:
                buttons[ButtonId.WindowScrollMedium].SetState(true);
                buttons[ButtonId.Axis_dB].SetState(true);

                buttons[ButtonId.AxisAuto].Enabled = true;
                buttons[ButtonId.Axis_dB].Enabled = true;
                buttons[ButtonId.AxisLinear].Enabled = true;
                buttons[ButtonId.AxisLog].Enabled = true;
                break;

            case RalleTra.GraphType.Time:
                buttons[ButtonId.WindowScrollWide].SetState(true);

                buttons[ButtonId.AxisAuto].Enabled = false;
                buttons[ButtonId.Axis_dB].Enabled = false;
                buttons[ButtonId.AxisLinear].Enabled = false;
                buttons[ButtonId.AxisLog].Enabled = false;
                break;

            default:
                throw new CalibrationException(Strings.Get(10969));
        }

        switch (s.UiSettings.displayOptions)
        {
            case RalleTra.DisplayOptionsInputOutput.Input:
                buttons[ButtonId.WindowScrollNarrow].SetState(true);
                break;
            case RalleTra.DisplayOptionsInputOutput.Output:
                buttons[ButtonId.WindowScrollVeryNarrow].SetState(true);
                break;
            default:
                throw new CalibrationException(Strings.Get(10969));
        }

        switch (s.AcqSettings.WindowType)
        {
            case RalleTra.WindowTypes.Rectangle:
                buttons[ButtonId.WindowFunctionRectangle].SetState(true);
                break;
            case RalleTra.WindowTypes.Bartlett:
                buttons[ButtonId.WindowFunctionBartlett].SetState(true);
                break;
            case RalleTra.WindowTypes.Hamming:
                buttons[ButtonId.WindowFunctionHamming].SetState(true);
                break;
            case RalleTra.WindowTypes.Hann:
                buttons[ButtonId.WindowFunctionHann].SetState(true);
                break;
            case RalleTra.WindowTypes.FlatTop:
                buttons[ButtonId.WindowFunctionFlatTop].SetState(true);
                break;
            default:
                throw new CalibrationException(Strings.Get(10983));
        }

        // When a linear frequency display or a log scale is loaded, the active preset's X range is
        // reset from the Lin or Log start and stop frequencies of AppState.AppSettings, as
        // OnScaleChanged does.
        if (s.UiSettings.IsFreqDisplay() && s.UiSettings.GetActivePreset().XScaleType == RalleTra.ScaleType.Linear)
        {
            buttons[ButtonId.AxisLinear].SetState(true);
            AppState.AppSettings.UiSettings.GetActivePreset().XMax = AppState.AppSettings.LinStopFreq;
            AppState.AppSettings.UiSettings.GetActivePreset().XMin = AppState.AppSettings.LinStartFreq;
        }
        else if (s.UiSettings.GetActivePreset().XScaleType == RalleTra.ScaleType.Log)
        {
            buttons[ButtonId.AxisLog].SetState(true);
            AppState.AppSettings.UiSettings.GetActivePreset().XMax = AppState.AppSettings.LogStopFreq;
            AppState.AppSettings.UiSettings.GetActivePreset().XMin = AppState.AppSettings.LogStartFreq;
        }
        switch (s.AcqSettings.SampleRate)
        {
            case 48000:
                buttons[ButtonId.OctaveResolutionWhole].SetState(true);
                break;
            case 96000:
                buttons[ButtonId.OctaveResolutionThird].SetState(true);
                break;
            case 192000:
                buttons[ButtonId.OctaveResolutionSixth].SetState(true);
                break;
        }

        switch (s.Weighting)
        {
            case RalleTra.WeightingType.None:
                buttons[ButtonId.AdcModeLinear].SetState(true);
                break;
            case RalleTra.WeightingType.AWeight:
                buttons[ButtonId.AdcModeA].SetState(true);
                break;
            case RalleTra.WeightingType.User:
                buttons[ButtonId.AdcModeUserEq].SetState(true);
                break;
        }

        // The channel buttons take DisplayLeft and DisplayRight directly, the reverse of what
        // OnGraphPresetChanged writes.
        buttons[ButtonId.WindowYAxisDbr].SetState(s.UiSettings.DisplayLeft);
        buttons[ButtonId.WindowYAxisV_pm_1].SetState(s.UiSettings.DisplayRight);

        SetOutputSourceState(s.AcqSettings.OutputSource);

        // The idle-tone button reflects IdleToneGeneration, which OnGeneratorChanged also checks
        // before starting playback.
        buttons[ButtonId.OctaveResolutionProgress].SetState(s.IdleToneGeneration);
    }

    public static System.Drawing.Color ShadeColor(System.Drawing.Color inColor, float correctionFactor)
    {
        // lighten or darken the given color by the correctionFactor (-1 to 1)
        float red = inColor.R;
        float green = inColor.G;
        float blue = inColor.B;

        // A negative factor scales each channel by 1 + factor: R 200 with -0.5 becomes 100, and -1
        // gives 0. A positive factor moves each channel toward 255 by that fraction: R 100 with
        // 0.5 becomes 155 * 0.5 + 100 = 177.5, truncated to 177 by the int cast. Alpha is kept.
        // Factors outside -1 to 1 can produce channel values outside 0 to 255, which
        // Color.FromArgb rejects with ArgumentException.
        if (correctionFactor < 0)
        {
            correctionFactor = 1 + correctionFactor;
            red *= correctionFactor;
            green *= correctionFactor;
            blue *= correctionFactor;
        }
        else
        {
            red = (255 - red) * correctionFactor + red;
            green = (255 - green) * correctionFactor + green;
            blue = (255 - blue) * correctionFactor + blue;
        }

        return System.Drawing.Color.FromArgb(inColor.A, (int)red, (int)green, (int)blue);
    }

    /// <summary>
    /// Marks a run as started by disabling the rate buttons and setting the acquisition button on,
    /// the same button OnRunButtonPressed reads.
    /// </summary>
    public static void StartRunState()
    {
        SetSampleRateButtonsEnabled(false);
        buttons[ButtonId.SetAcquisitionMode].SetState(true);
    }

    /// <summary>
    /// Reverses StartRunState: the rate buttons are enabled again and the acquisition button is set
    /// off.
    /// </summary>
    public static void StopRunState()
    {
        SetSampleRateButtonsEnabled(true);
        buttons[ButtonId.SetAcquisitionMode].SetState(false);
    }

    public static void SetPanelEnabled(bool enable)
    {
        // Switches the whole panel handed to BuildControlPanel; Windows Forms disables child
        // controls along with their parent. Before BuildControlPanel has run, controlPanel is
        // null.
        controlPanel.Enabled = enable;
    }
}
