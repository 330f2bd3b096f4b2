// The game's part, shared by the start and the tests: the base game's Mainframe prototype, the
// game's services, the mod's load steps, building a station, and saving and loading it.
using System;
using System.IO;
using BatteryStorageMod;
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
using Mafi.Serialization;

namespace Example;

/// <summary>
/// Holds the prototype database and the service resolver, and loads the mod in the constructor.
/// BuildStation and SaveAndLoad both depend on these services afterwards.
/// </summary>
public sealed class Game
{
    /// <summary>
    /// This is the one database the mod registers into and the one the resolver hands out. Loading
    /// finds each entity's prototype here again by its id.
    /// </summary>
    public readonly ProtosDb Protos = new ProtosDb();
    public readonly DependencyResolver Resolver = new DependencyResolver();
    public readonly ModDefinition Mod;

    public Game()
    {
        var mainframeId = new StaticEntityProto.ID("Mainframe");
        // The Mainframe is added before any mod step runs, so it is already in the database when
        // RegisterPrototypes receives it. Adding a second prototype with the same id would throw.
        Protos.Add(new MainframeProto(mainframeId, Proto.CreateStr(mainframeId, "Mainframe", "Computing for research.", ""),
            new EntityLayout(6, 6), new EntityCosts(60, MaintenanceCosts.Empty), Computing.Zero, new Electricity(400),
            new LayoutEntityProto.Gfx("Assets/Base/Buildings/Mainframe.prefab")));
        // Each service is stored under the type it is registered as, so the first two can only be
        // resolved by their interface. A type that was never registered resolves to null. All four
        // services must be in place before the mod steps below and before BuildStation and
        // SaveAndLoad.
        Resolver.RegisterInstance<IEntityMaintenanceProvidersFactory>(new EntityMaintenanceProvidersFactory());
        Resolver.RegisterInstance<IElectricityGeneratorRegistratorFactory>(new ElectricityGeneratorRegistratorFactory());
        Resolver.RegisterInstance(Protos);
        Resolver.RegisterInstance(new EntityContext());

        // The mod folder is where the built mod and its translations/ are.
        Mod = new ModDefinition(new ModManifest(Path.GetDirectoryName(typeof(ModDefinition).Assembly.Location)));
        // The four steps run in the game's order. The false arguments say that no saved game was
        // loaded. The builder is created here and never kept, so nothing added to it reaches
        // Resolver.
        Mod.EarlyInit(Resolver);
        Mod.RegisterPrototypes(new ProtoRegistrator(Protos));
        Mod.RegisterDependencies(new DependencyResolverBuilder(), Protos, false);
        Mod.Initialize(Resolver, false);
    }

    /// <summary>
    /// The prototype is looked up on every call. This throws if the mod registered no
    /// BatteryStorageProto under this id.
    /// </summary>
    public BatteryStorageProto StationProto => Protos.GetOrThrow<BatteryStorageProto>(new StaticEntityProto.ID("BatteryStorage"));

    /// <summary>
    /// The station is created by reflection from the prototype's entity type, with id 1 at tile
    /// (10, 20). The type needs a constructor that takes these five arguments in this order, and it
    /// must be a BatteryStorage for the cast to succeed.
    /// </summary>
    public BatteryStorage BuildStation(BatteryStorageProto proto) =>
        (BatteryStorage)Activator.CreateInstance(proto.EntityType, new EntityId(1), proto, new TileTransform(10, 20),
            Resolver.Resolve<EntityContext>(), Resolver.Resolve<IEntityMaintenanceProvidersFactory>());

    /// <summary>
    /// The station is round-tripped through memory and a different object is returned.
    /// FinishSerialization has to run before ToArray, because queued data is written only then.
    /// FinishLoading has to run before the result is used, because it fills the data and runs the
    /// init-after-load methods.
    /// </summary>
    public BatteryStorage SaveAndLoad(BatteryStorage station, out byte[] save)
    {
        var stream = new MemoryStream();
        var writer = new BlobWriter(stream);
        BatteryStorage.Serialize(station, writer);
        writer.FinishSerialization();
        save = stream.ToArray();
        var reader = new BlobReader(new MemoryStream(save), Resolver);
        BatteryStorage loaded = BatteryStorage.Deserialize(reader);
        reader.FinishLoading();
        return loaded;
    }
}
