/*
 * The tests pin the edge cases of the battery simulation, prototype registration, translation
 * lookup and the inspector's status line, each starting from a new Game. Simulation tests drive
 * stations through GameSteps.Run and read the power demand through GameSteps.SavedDemand. Stations
 * built with selfDischargeRate 0 come from a copy of the prototype, so a full station stays
 * exactly full.
 */
using System;
using EVVANOR.StorageMOD;
using Example;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Xunit;
using Mode = BatteryStorageMod.BatteryStorage.BatteryMode;

namespace BatteryStorageMod.Tests;

public class SimulationRuleTests
{
    [Fact]
    public void Charge_is_capped_at_capacity()
    {
        // 25 steps at 450 would reach 11250, so the charge must stop at the 10000 capacity.
        Assert.Equal(10000, new Game().Station().Run(Mode.Charge, 25).CurrentCharge);
    }

    [Fact]
    public void Self_discharge_is_truncated_to_whole_units()
    {
        BatteryStorage station = new Game().Station().Run(Mode.Charge, 3).Run(Mode.Discharge, 1);
        // Three charge steps store 1350; the discharge step removes only the self-discharge, 1350
        // × 0.001 = 1.35, truncated to 1.
        Assert.Equal(1349, station.CurrentCharge);
        // At 900 the loss is 0.9, which truncates to 0, so the charge is unchanged.
        Assert.Equal(900, new Game().Station().Run(Mode.Charge, 2).Run(Mode.Discharge, 1).CurrentCharge);
    }

    [Fact]
    public void Discharge_when_empty_and_charge_when_full_wait()
    {
        var game = new Game();
        BatteryStorage empty = game.Station().Run(Mode.Discharge, 1);
        Assert.False(empty.IsDischarging || empty.IsCharging);

        // With no self-discharge, 22 steps reach 9900, the 23rd is capped at 10000 and the 24th
        // finds the station full.
        BatteryStorage full = game.Station(selfDischargeRate: 0f).Run(Mode.Charge, 24);
        Assert.Equal(10000, full.CurrentCharge);
        Assert.False(full.IsCharging || full.IsDischarging);
        // A waiting station asks for no power.
        Assert.Equal(0, game.SavedDemand(full));
    }

    [Fact]
    public void Auto_discharges_when_full_and_charges_again_below_full()
    {
        var game = new Game();
        // The lossless station reaches 10000 on step 23 and switches to discharging on step 24.
        BatteryStorage lossless = game.Station(selfDischargeRate: 0f).Run(Mode.Auto, 24);
        Assert.True(lossless.IsDischarging && !lossless.IsCharging);

        // With the registered rate a full station loses 10 before the check, and charges again.
        BatteryStorage leaking = game.Station().Run(Mode.Auto, 30);
        Assert.Equal(10000, leaking.CurrentCharge);
        Assert.True(leaking.IsCharging && !leaking.IsDischarging);
    }

    [Fact]
    public void Paused_station_clears_flags_and_demand_and_keeps_its_charge()
    {
        var game = new Game();
        BatteryStorage station = game.Station().Run(Mode.Auto, 4);
        station.SetPaused(true);
        station.SimUpdate();
        Assert.False(station.IsCharging || station.IsDischarging);
        // Pausing keeps the 1799 reached after four Auto steps; only the flags and the demand are
        // cleared.
        Assert.Equal(1799, station.CurrentCharge);
        Assert.Equal(0, game.SavedDemand(station));
    }
}

public class RegistrationRuleTests
{
    [Fact]
    public void Second_registration_reuses_the_prototype()
    {
        var game = new Game();
        BatteryStorageProto first = game.StationProto;
        // Registering again on the same ProtosDb must return the existing prototype instead of
        // adding another.
        game.Mod.RegisterPrototypes(new ProtoRegistrator(game.Protos));
        Assert.Same(first, game.StationProto);
    }

    [Fact]
    public void Registration_without_the_mainframe_throws()
    {
        var mod = new ModDefinition(new ModManifest(AppContext.BaseDirectory));
        // An empty ProtosDb has no mainframe to take the layout and graphics from, so registration
        // stops with an exception.
        Assert.Throws<InvalidOperationException>(() => mod.RegisterPrototypes(new ProtoRegistrator(new ProtosDb())));
    }
}

public class TranslationAndInspectorRuleTests
{
    [Fact]
    public void Text_with_no_translation_stays_english()
    {
        // The Game is created only for its effect on the mod's setup before the lookup.
        new Game();
        Assert.Equal("Not translated", ModTranslation.Get("Not translated"));
    }

    [Fact]
    public void Status_shows_full_before_charging()
    {
        BatteryStorage station = new Game().Station().Run(Mode.Charge, 25);
        Assert.True(station.IsCharging);
        // After 25 charge steps the station is at capacity yet IsCharging is still set; the status
        // shows full rather than charging, with progress 100.
        Assert.Contains("进度 100\n状态 电池已满\n", station.OpenInspector().ToText());
    }
}
