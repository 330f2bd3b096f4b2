using System;
using System.IO;
using BatteryStorageMod.Ui;
using Mafi;
using Mafi.Base.Prototypes.Machines.ComputingEntities;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Factory.ElectricPower;
using Mafi.Core.Game;
using Mafi.Core.Maintenance;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Localization;
using Mafi.Serialization;
using Mafi.Unity.InputControl;
using Mafi.Unity.Ui;
using Xunit;

// BatteryStoragePatch and ModTranslation are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BatteryStorageMod.Tests;

/// <summary>The game's part: the base game's Mainframe and services, and the mod loaded on them.</summary>
internal sealed class Game
{
    public readonly ProtosDb Protos = new ProtosDb();
    public readonly DependencyResolver Resolver = new DependencyResolver();
    public readonly ModDefinition Mod;

    // ModTranslation loads once per process, so the whole run is in this language.
    static Game() => LocalizationManager.CurrentLangInfo = new LangInfo("zh-CN");

    public Game(bool withMainframe = true)
    {
        if (withMainframe)
        {
            var id = new StaticEntityProto.ID("Mainframe");
            Protos.Add(new MainframeProto(id, Proto.CreateStr(id, "Mainframe", "", ""), new EntityLayout(6, 6),
                new EntityCosts(60, MaintenanceCosts.Empty), Computing.Zero, new Electricity(400), new LayoutEntityProto.Gfx("mainframe")));
        }
        Resolver.RegisterInstance<IEntityMaintenanceProvidersFactory>(new EntityMaintenanceProvidersFactory());
        Resolver.RegisterInstance<IElectricityGeneratorRegistratorFactory>(new ElectricityGeneratorRegistratorFactory());
        Resolver.RegisterInstance(Protos);
        Mod = new ModDefinition(new ModManifest(AppContext.BaseDirectory));
        Mod.EarlyInit(Resolver);
        Mod.RegisterPrototypes(new ProtoRegistrator(Protos));
        Mod.RegisterDependencies(new DependencyResolverBuilder(), Protos, false);
        Mod.Initialize(Resolver, false);
    }

    public BatteryStorageProto StationProto => Protos.GetOrThrow<BatteryStorageProto>(new StaticEntityProto.ID("BatteryStorage"));

    /// <summary>A station of the registered prototype, or of a copy of it with another self-discharge rate.</summary>
    public BatteryStorage Station(float? selfDischargeRate = null)
    {
        BatteryStorageProto proto = StationProto;
        if (selfDischargeRate.HasValue)
        {
            proto = new BatteryStorageProto(new StaticEntityProto.ID("BatteryCopy"), proto.Strings, proto.Layout, proto.Costs,
                Computing.Zero, Electricity.Zero, proto.MaxStorageCapacity, proto.MaxChargeRate, proto.MaxDischargeRate,
                proto.ChargeEfficiency, proto.DischargeEfficiency, selfDischargeRate.Value, proto.Graphics);
            Protos.Add(proto);
        }
        return (BatteryStorage)Activator.CreateInstance(proto.EntityType, new EntityId(1), proto, new TileTransform(0, 0),
            new EntityContext(), Resolver.Resolve<IEntityMaintenanceProvidersFactory>());
    }

    /// <summary>Saves the station and loads it back; the power demand is the last value saved.</summary>
    public BatteryStorage SaveAndLoad(BatteryStorage station, out int savedDemand)
    {
        var save = new MemoryStream();
        var writer = new BlobWriter(save);
        BatteryStorage.Serialize(station, writer);
        writer.FinishSerialization();
        savedDemand = BitConverter.ToInt32(save.ToArray(), (int)save.Length - 4);
        save.Position = 0;
        var reader = new BlobReader(save, Resolver);
        BatteryStorage loaded = BatteryStorage.Deserialize(reader);
        reader.FinishLoading();
        return loaded;
    }
}

internal static class StationSteps
{
    public static BatteryStorage Run(this BatteryStorage station, BatteryStorage.BatteryMode mode, int steps)
    {
        station.Mode = mode;
        for (int i = 0; i < steps; i++)
        {
            station.SimUpdate();
        }
        return station;
    }

    public static BatteryStorageInspector OpenInspector(this BatteryStorage station)
    {
        var inspector = new BatteryStorageInspector(new UiContext(), new ShortcutsManager());
        inspector.Open(station);
        inspector.SyncUpdate();
        return inspector;
    }
}
