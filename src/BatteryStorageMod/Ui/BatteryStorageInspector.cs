/*
 * Builds the inspector panel for a BatteryStorage entity, showing current charge over capacity, a
 * percentage, a status line and three mode buttons. The constructor moves the status to the top,
 * then adds the panel that CreateBatteryPanel builds under a header. That method creates each
 * display once and registers observers on the entity's properties to keep them current. The
 * buttons only write Entity.Mode. The mode observer then marks the matching button as selected. A
 * combined observer recomputes percentage and status whenever charge, capacity, the charging and
 * discharging flags or the mode change.
 */
using System;
using EVVANOR.StorageMOD;
using Mafi;
using Mafi.Core;
using Mafi.Core.Syncers;
using Mafi.Localization;
using Mafi.Unity.Ui;
using Mafi.Unity.Ui.Library.Inspectors;
using Mafi.Unity.Ui.Library;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;
using Mafi.Unity.InputControl;

namespace BatteryStorageMod.Ui;
using BatteryMode = BatteryStorageMod.BatteryStorage.BatteryMode;

[GlobalDependency(RegistrationMode.AsSelf)]
public class BatteryStorageInspector : BaseInspector<BatteryStorage>
{
    /// <summary>
    /// Display and button fields are assigned in CreateBatteryPanel, and the observers registered
    /// there update them.
    /// </summary>
    private DisplayWithIcon m_chargeDisplay;
    private DisplayWithIcon m_maxChargeDisplay;
    private DisplayWithIcon m_percentDisplay;
    private DisplayWithIcon m_statusDisplay;
    private ButtonText m_autoButton;
    private ButtonText m_chargeButton;
    private ButtonText m_dischargeButton;

    public BatteryStorageInspector(UiContext context, ShortcutsManager shortcutsManager) : base(context)
    {
        base.EmbedStatusToTheTop();
        UiComponent[] panelContent = CreateBatteryPanel();
        base.AddPanelWithHeader(panelContent).Title(Tr.Production);
    }

    private UiComponent[] CreateBatteryPanel()
    {
        // The charge row holds a label, a power icon and a nested row that reads "current / max".
        Row chargeRow = new Row(2.pt());
        chargeRow.Add(new Label(ModTranslation.Loc("Charge")));
        chargeRow.Add(new Icon("Assets/Unity/UserInterface/General/Power.svg").Small());

        Row valueRow = new Row(1.pt());
        m_chargeDisplay = new DisplayWithIcon(null);
        m_maxChargeDisplay = new DisplayWithIcon(null);
        valueRow.Add(m_chargeDisplay);
        valueRow.Add(new Label("/".AsLoc()));
        valueRow.Add(m_maxChargeDisplay);
        chargeRow.Add(valueRow);

        Row progressRow = new Row(1.pt());
        progressRow.Add(new Label(ModTranslation.Loc("Progress")));
        m_percentDisplay = new DisplayWithIcon(null);
        progressRow.Add(m_percentDisplay);

        Row statusRow = new Row(2.pt());
        statusRow.Add(new Label(ModTranslation.Loc("Status")));
        m_statusDisplay = new DisplayWithIcon(null);
        statusRow.Add(m_statusDisplay);

        Row modeRow = new Row(3.pt());
        modeRow.Add(new Label(ModTranslation.Loc("Mode")));
        // Each button sets the entity's mode and logs it. Selection highlighting is left to the
        // mode observer, so the highlight always reflects Entity.Mode rather than the last click.
        m_autoButton = new ButtonText(ModTranslation.Loc("Auto"), () => { Entity.Mode = BatteryMode.Auto; Log.Info("[BatteryStorageMod] Battery mode changed to: Auto"); });
        m_chargeButton = new ButtonText(ModTranslation.Loc("Charge Mode"), () => { Entity.Mode = BatteryMode.Charge; Log.Info("[BatteryStorageMod] Battery mode changed to: Charge"); });
        m_dischargeButton = new ButtonText(ModTranslation.Loc("Discharge Mode"), () => { Entity.Mode = BatteryMode.Discharge; Log.Info("[BatteryStorageMod] Battery mode changed to: Discharge"); });
        modeRow.Add(m_autoButton);
        modeRow.Add(m_chargeButton);
        modeRow.Add(m_dischargeButton);

        // Data synchronization
        this.Observe(() => Entity.CurrentCharge).Do(delegate(int charge)
        {
            // Each of these observers updates only its own display from the one value it watches.
            m_chargeDisplay.Value(charge);
        });
        this.Observe(() => Entity.MaxCharge).Do(delegate(int max)
        {
            m_maxChargeDisplay.Value(max);
        });
        this.Observe(() => Entity.Mode).Do(delegate(BatteryMode mode)
        {
            // A button is selected only when the observed mode equals its own value.
            m_autoButton.Selected(mode == BatteryMode.Auto);
            m_chargeButton.Selected(mode == BatteryMode.Charge);
            m_dischargeButton.Selected(mode == BatteryMode.Discharge);
        });
        // Observe all to update percentage + status
        this.Observe(() => Entity.CurrentCharge).Observe(() => Entity.MaxCharge).Observe(() => Entity.IsCharging).Observe(() => Entity.IsDischarging).Observe(() => Entity.Mode)
            .Do(delegate(int charge, int max, bool isCharging, bool isDischarging, BatteryMode mode)
            {
                // Calculate and display integer percentage directly
                if (max > 0)
                {
                    // Float division, then truncation toward zero. For example, charge 333 of max
                    // 1000 gives 33.3, shown as 33. Charge above max would show over 100. When max
                    // is 0 this branch is skipped and the display keeps its previous text.
                    int pct = (int)((float)charge / max * 100f);
                    // After this, status is chosen by first match: full (charge at or above a
                    // positive max), then empty, then active charging or discharging, then waiting
                    // in a forced mode, else Standby. So charge 0 with max 0 reads Battery Empty.
                    m_percentDisplay.Value(pct.ToString().AsLoc());
                }

                // Update status display text dynamically
                if (charge >= max && max > 0)
                    m_statusDisplay.Value(ModTranslation.Loc("Battery Full"));
                else if (charge <= 0)
                    m_statusDisplay.Value(ModTranslation.Loc("Battery Empty"));
                else if (isCharging)
                    m_statusDisplay.Value(ModTranslation.Loc("Charging"));
                else if (isDischarging)
                    m_statusDisplay.Value(ModTranslation.Loc("Discharging"));
                else if (mode == BatteryMode.Charge)
                    m_statusDisplay.Value(ModTranslation.Loc("Waiting to Charge"));
                else if (mode == BatteryMode.Discharge)
                    m_statusDisplay.Value(ModTranslation.Loc("Waiting to Discharge"));
                else
                    m_statusDisplay.Value(ModTranslation.Loc("Standby"));
            });

        // Rows are stacked and centered, with extra top margin before the mode buttons. The column
        // is returned as a one-element array for AddPanelWithHeader.
        Column column = new Column(2.pt());
        column.Add(chargeRow.AlignSelfCenter());
        column.Add(progressRow.AlignSelfCenter());
        column.Add(statusRow.AlignSelfCenter());
        column.Add(modeRow.AlignSelfCenter().MarginTop(5.pt()));

        return new UiComponent[] { column.AlignSelfCenter() };
    }
}
