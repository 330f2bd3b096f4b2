/*
 * Each test creates a new Game, reads the registered station prototype or builds a station from
 * it, drives it with the GameSteps helpers and checks one result the mod hands back to the game.
 * The expected numbers follow from the registered prototype: a charge rate of 500 at efficiency
 * 0.9 stores 450 per step, and all text is compared in the Chinese language chosen when the test
 * assembly loads.
 */
using BatteryStorageMod.Ui;
using EVVANOR.StorageMOD;
using Example;
using Mafi;
using Mafi.Core.Factory.ElectricPower;
using Xunit;
using Mode = BatteryStorageMod.BatteryStorage.BatteryMode;

namespace BatteryStorageMod.Tests;

/// <summary>One test for each job the game gives the mod.</summary>
public class JobTests
{
    [Fact]
    public void Mod_load_stores_the_games_generator_factory()
    {
        var game = new Game();
        // The patch keeps the factory in a static field, so the check is by reference against the
        // instance the game's resolver returns.
        Assert.Same(game.Resolver.Resolve<IElectricityGeneratorRegistratorFactory>(), BatteryStoragePatch.GeneratorFactory);
    }

    [Fact]
    public void Registration_builds_the_station_prototype_on_the_mainframe()
    {
        var game = new Game();
        BatteryStorageProto proto = game.StationProto;
        var mainframe = game.Protos.GetOrThrow<Mafi.Base.Prototypes.Machines.ComputingEntities.MainframeProto>(
            new Mafi.Core.Entities.Static.StaticEntityProto.ID("Mainframe"));
        Assert.Same(mainframe.Layout, proto.Layout);
        Assert.Same(mainframe.Graphics, proto.Graphics);
        Assert.Equal(80, proto.Costs.ConstructionParts);
        Assert.Equal("10 a month (tier 1)", proto.Costs.Maintenance.ToString());
        // Capacity 10000 at 450 stored per step means an empty station with no self-discharge
        // needs 23 steps to fill, the last one capped.
        Assert.Equal((10000, 500, 500), (proto.MaxStorageCapacity.Value, proto.MaxChargeRate.Value, proto.MaxDischargeRate.Value));
        Assert.Equal((0.9f, 0.9f, 0.001f), (proto.ChargeEfficiency, proto.DischargeEfficiency, proto.SelfDischargeRate));
        Assert.Equal(typeof(BatteryStorage), proto.EntityType);
    }

    [Fact]
    public void Translations_of_the_games_language_name_the_station()
    {
        var proto = new Game().StationProto;
        Assert.Equal("电池储能站", proto.Strings.Name);
        Assert.Equal("大型电池设施，可储存和释放电力。支持三种运行模式：自动、充电和放电。", proto.Strings.DescShort);
    }

    [Fact]
    public void Simulation_charges_the_rate_at_its_efficiency_each_step()
    {
        // Two charge steps store 2 × 500 × 0.9 = 900; self-discharge at 0.001 removes nothing here
        // because 450 × 0.001 truncates to 0.
        BatteryStorage station = new Game().Station().Run(Mode.Charge, 2);
        Assert.Equal(900, station.CurrentCharge);
        Assert.True(station.IsCharging);
    }

    [Fact]
    public void Save_and_load_keep_mode_charge_flags_and_demand_and_recreate_maintenance()
    {
        var game = new Game();
        // SaveAndLoad returns the station read back from the save, so the asserts check the loaded
        // copy rather than the running one.
        BatteryStorage loaded = game.SaveAndLoad(game.Station().Run(Mode.Charge, 2), out _);
        Assert.Equal((Mode.Charge, 900, true, false), (loaded.Mode, loaded.CurrentCharge, loaded.IsCharging, loaded.IsDischarging));
        // While charging, the saved demand equals the prototype's charge rate of 500.
        Assert.Equal(500, game.SavedDemand(loaded));
        Assert.Equal(game.StationProto.Costs.Maintenance, loaded.Maintenance.Costs);
    }

    [Fact]
    public void Maintenance_comes_from_the_games_factory_at_the_prototypes_costs()
    {
        var game = new Game();
        BatteryStorage station = game.Station();
        // The cost the station reports and the cost held by its maintenance object must both match
        // the prototype.
        Assert.Equal(game.StationProto.Costs.Maintenance, station.MaintenanceCosts);
        Assert.Equal(station.MaintenanceCosts, station.Maintenance.Costs);
    }

    [Fact]
    public void Inspector_shows_the_charge_and_its_buttons_set_the_mode()
    {
        BatteryStorage station = new Game().Station().Run(Mode.Auto, 4);
        BatteryStorageInspector inspector = station.OpenInspector();
        // After four Auto steps the charge is 1799: three steps give 1350, and the fourth loses
        // 1350 × 0.001 truncated to 1 before adding 450; progress shows 1799 of 10000 as 17,
        // truncated, and the selected mode is marked with > and <.
        Assert.Equal("Working\n== Production ==\n电量 1799 / 10000\n进度 17\n状态 充电中\n模式 [>自动<] [充电模式] [放电模式]", inspector.ToText());

        // The button is found by its translated label, so the key passed is the English text that
        // ModTranslation maps.
        inspector.ClickButton(ModTranslation.Get("Discharge Mode"));
        // As in OpenInspector, the inspector reads the station on SyncUpdate, so it runs again
        // before the text is checked.
        inspector.SyncUpdate();
        Assert.Equal(Mode.Discharge, station.Mode);
        Assert.EndsWith("[自动] [充电模式] [>放电模式<]", inspector.ToText());
    }
}
