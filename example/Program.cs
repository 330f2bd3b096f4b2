// The game's part: loads the mod, builds a station from its prototype, runs it, shows its
// inspector, pauses it, and saves and loads it. First argument: the game's language (default en).
using System;
using System.IO;
using BatteryStorageMod;
using BatteryStorageMod.Ui;
using EVVANOR.StorageMOD;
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

LocalizationManager.CurrentLangInfo = new LangInfo(args.Length > 0 ? args[0] : "en");

var protosDb = new ProtosDb();
var mainframeId = new StaticEntityProto.ID("Mainframe");
protosDb.Add(new MainframeProto(mainframeId, Proto.CreateStr(mainframeId, "Mainframe", "Computing for research.", ""),
    new EntityLayout(6, 6), new EntityCosts(60, MaintenanceCosts.Empty), Computing.Zero, new Electricity(400),
    new LayoutEntityProto.Gfx("Assets/Base/Buildings/Mainframe.prefab")));
var maintenanceFactory = new EntityMaintenanceProvidersFactory();
var resolver = new DependencyResolver();
resolver.RegisterInstance<IEntityMaintenanceProvidersFactory>(maintenanceFactory);
resolver.RegisterInstance<IElectricityGeneratorRegistratorFactory>(new ElectricityGeneratorRegistratorFactory());
resolver.RegisterInstance(protosDb);
resolver.RegisterInstance(new EntityContext());

// The mod folder is where the built mod and its translations/ are.
var mod = new ModDefinition(new ModManifest(Path.GetDirectoryName(typeof(ModDefinition).Assembly.Location)));
mod.EarlyInit(resolver);
mod.RegisterPrototypes(new ProtoRegistrator(protosDb));
mod.RegisterDependencies(new DependencyResolverBuilder(), protosDb, false);
mod.Initialize(resolver, false);
Console.WriteLine($"Generator factory stored: {BatteryStoragePatch.GeneratorFactory != null}");

var proto = protosDb.GetOrThrow<BatteryStorageProto>(new StaticEntityProto.ID("BatteryStorage"));
var station = (BatteryStorage)Activator.CreateInstance(proto.EntityType,
    new EntityId(1), proto, new TileTransform(10, 20), new EntityContext(), maintenanceFactory);
Console.WriteLine($"Built '{proto.Strings.Name}' ({proto.Strings.DescShort}), layout {proto.Layout}, {proto.Costs.ConstructionParts} CP");
Console.WriteLine($"Capacity {station.MaxCharge}, maintenance {station.MaintenanceCosts}, provider charges {station.Maintenance.Costs}");

var inspector = new BatteryStorageInspector(new UiContext(), new ShortcutsManager());
void Run(int steps)
{
    for (int i = 0; i < steps; i++)
    {
        station.SimUpdate();
    }
    Console.WriteLine($"\nAfter {steps} step(s) in {station.Mode}, paused {!station.IsEnabled}: charge {station.CurrentCharge}, charging {station.IsCharging}, discharging {station.IsDischarging}");
    inspector.SyncUpdate();
    Console.WriteLine(inspector.ToText());
}

inspector.Open(station);
Run(4);
inspector.ClickButton(ModTranslation.Get("Discharge Mode"));
Run(2);
station.SetPaused(true);
Run(1);
station.SetPaused(false);
Run(1);
inspector.ClickButton(ModTranslation.Get("Charge Mode"));
Run(25);

var save = new MemoryStream();
var writer = new BlobWriter(save);
BatteryStorage.Serialize(station, writer);
writer.FinishSerialization();
save.Position = 0;
var reader = new BlobReader(save, resolver);
BatteryStorage loaded = BatteryStorage.Deserialize(reader);
reader.FinishLoading();
Console.WriteLine($"\nSaved {save.Length} bytes; loaded a new station: {loaded != station}, mode {loaded.Mode}, charge {loaded.CurrentCharge}, " +
    $"charging {loaded.IsCharging}, discharging {loaded.IsDischarging}, maintenance provider charges {loaded.Maintenance?.Costs}");

mod.Dispose();
