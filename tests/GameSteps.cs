using System;
using System.Runtime.CompilerServices;
using BatteryStorageMod.Ui;
using Example;
using Mafi;
using Mafi.Core.Entities.Static;
using Mafi.Localization;
using Mafi.Unity.InputControl;
using Mafi.Unity.Ui;
using Xunit;

// BatteryStoragePatch and ModTranslation are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BatteryStorageMod.Tests;

internal static class GameSteps
{
    // ModTranslation loads once per process, so the whole run is in this language.
    [ModuleInitializer]
    internal static void ChooseLanguage() => LocalizationManager.CurrentLangInfo = new LangInfo("zh-CN");

    /// <summary>A station of the registered prototype, or of a copy of it with another self-discharge rate.</summary>
    public static BatteryStorage Station(this Game game, float? selfDischargeRate = null)
    {
        BatteryStorageProto proto = game.StationProto;
        if (selfDischargeRate.HasValue)
        {
            proto = new BatteryStorageProto(new StaticEntityProto.ID("BatteryCopy"), proto.Strings, proto.Layout, proto.Costs,
                Computing.Zero, Electricity.Zero, proto.MaxStorageCapacity, proto.MaxChargeRate, proto.MaxDischargeRate,
                proto.ChargeEfficiency, proto.DischargeEfficiency, selfDischargeRate.Value, proto.Graphics);
            game.Protos.Add(proto);
        }
        return game.BuildStation(proto);
    }

    public static BatteryStorage Run(this BatteryStorage station, BatteryStorage.BatteryMode mode, int steps)
    {
        station.Mode = mode;
        for (int i = 0; i < steps; i++)
        {
            station.SimUpdate();
        }
        return station;
    }

    /// <summary>The power demand, which only the save shows: the last value written.</summary>
    public static int SavedDemand(this Game game, BatteryStorage station)
    {
        game.SaveAndLoad(station, out byte[] save);
        return BitConverter.ToInt32(save, save.Length - 4);
    }

    public static BatteryStorageInspector OpenInspector(this BatteryStorage station)
    {
        var inspector = new BatteryStorageInspector(new UiContext(), new ShortcutsManager());
        inspector.Open(station);
        inspector.SyncUpdate();
        return inspector;
    }
}
