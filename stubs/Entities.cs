// Stand-in for the game's API: entities, maintenance and the services that the game hands to them.
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Prototypes;
using Mafi.Serialization;

namespace Mafi.Core
{
    /// <summary>
    /// This holds only an X and a Y tile, unlike the game's transform, which also holds height,
    /// rotation and reflection.
    /// </summary>
    public readonly struct TileTransform
    {
        public readonly int X;
        public readonly int Y;

        public TileTransform(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    public sealed class EntityContext { }
}

namespace Mafi.Core.Entities
{
    public readonly struct EntityId
    {
        public readonly int Value;

        public EntityId(int value) { Value = value; }
    }

    public interface IEntityWithSimUpdate
    {
        void SimUpdate();
    }
}

namespace Mafi.Core.Entities.Priorities
{
    public interface IEntityWithGeneralPriority { }
}

namespace Mafi.Core.Factory.ElectricPower
{
    public interface IElectricityGeneratorRegistratorFactory { }

    public sealed class ElectricityGeneratorRegistratorFactory : IElectricityGeneratorRegistratorFactory { }
}

namespace Mafi.Core.Maintenance
{
    public readonly struct MaintenanceCosts
    {
        public static readonly MaintenanceCosts Empty = default;
        public readonly int Tier;
        public readonly Fix32 PerMonth;

        public MaintenanceCosts(int tier, Fix32 perMonth)
        {
            Tier = tier;
            PerMonth = perMonth;
        }

        public override string ToString() => Tier == 0 ? "none" : $"{PerMonth} a month (tier {Tier})";
    }

    public interface IMaintainedEntity
    {
        MaintenanceCosts MaintenanceCosts { get; }
    }

    public interface IEntityMaintenanceProvider
    {
        MaintenanceCosts Costs { get; }
    }

    public interface IEntityMaintenanceProvidersFactory
    {
        IEntityMaintenanceProvider CreateFor(IMaintainedEntity entity);
    }

    /// <summary>The game's factory: one provider for each maintained entity, charging its costs.</summary>
    public sealed class EntityMaintenanceProvidersFactory : IEntityMaintenanceProvidersFactory
    {
        public IEntityMaintenanceProvider CreateFor(IMaintainedEntity entity) => new Provider(entity);

        private sealed class Provider : IEntityMaintenanceProvider
        {
            private readonly IMaintainedEntity m_entity;

            public Provider(IMaintainedEntity entity) { m_entity = entity; }

            public MaintenanceCosts Costs => m_entity.MaintenanceCosts;
        }
    }
}

namespace Mafi.Core.Entities.Static.Layout
{
    public abstract class LayoutEntity
    {
        private bool m_isPaused;

        protected LayoutEntity(EntityId id, LayoutEntityProto proto, TileTransform transform, EntityContext context)
        {
            Id = id;
            Prototype = proto;
            Transform = transform;
            Context = context;
        }

        public EntityId Id { get; private set; }
        public LayoutEntityProto Prototype { get; private set; }
        public TileTransform Transform { get; private set; }
        public EntityContext Context { get; private set; }

        public virtual bool CanBePaused => false;

        /// <summary>False while the game has paused the entity; only one that can be paused is.</summary>
        public bool IsEnabled => !(CanBePaused && m_isPaused);

        public void SetPaused(bool isPaused) => m_isPaused = isPaused;

        protected virtual void SerializeData(BlobWriter writer)
        {
            writer.WriteInt(Id.Value);
            writer.WriteString(Prototype.Id.Value);
            writer.WriteInt(Transform.X);
            writer.WriteInt(Transform.Y);
            writer.WriteBool(m_isPaused);
        }

        /// <summary>The prototype is found again by id, and the context from the game's services.</summary>
        protected virtual void DeserializeData(BlobReader reader)
        {
            Id = new EntityId(reader.ReadInt());
            Prototype = reader.Resolver.Resolve<ProtosDb>().GetOrThrow<LayoutEntityProto>(new Proto.ID(reader.ReadString()));
            Transform = new TileTransform(reader.ReadInt(), reader.ReadInt());
            m_isPaused = reader.ReadBool();
            Context = reader.Resolver.Resolve<EntityContext>();
        }
    }
}
