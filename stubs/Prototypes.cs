// Stand-in for the game's API: prototypes, their costs and the prototype database.
using System;
using System.Collections.Generic;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Game;
using Mafi.Core.Maintenance;
using Mafi.Core.Prototypes;

namespace Mafi.Core.Prototypes
{
    public abstract class Proto
    {
        public class ID
        {
            public readonly string Value;

            public ID(string value) { Value = value; }

            public override string ToString() => Value;
        }

        public readonly struct Str
        {
            public readonly string Name;
            public readonly string DescShort;

            public Str(string name, string descShort)
            {
                Name = name;
                DescShort = descShort;
            }
        }

        public readonly ID Id;
        public readonly Str Strings;

        protected Proto(ID id, Str strings)
        {
            Id = id;
            Strings = strings;
        }

        /// <summary>
        /// The id and the translation comment are ignored, and the plain strings are kept. The
        /// game's version builds localized strings keyed by the prototype's id.
        /// </summary>
        public static Str CreateStr(ID id, string name, string descShort, string translationComment) => new Str(name, descShort);
    }

    /// <summary>Every prototype of the game, by id.</summary>
    public class ProtosDb
    {
        private readonly Dictionary<string, Proto> m_protos = new Dictionary<string, Proto>();

        public void Add<T>(T proto) where T : Proto => m_protos.Add(proto.Id.Value, proto);

        /// <summary>Empty when no prototype has this id, or it is not a <typeparamref name="T"/>.</summary>
        public Option<T> Get<T>(Proto.ID id) where T : Proto =>
            new Option<T>(m_protos.TryGetValue(id.Value, out Proto proto) ? proto as T : null);

        public T GetOrThrow<T>(Proto.ID id) where T : Proto
        {
            Option<T> proto = Get<T>(id);
            if (!proto.HasValue)
            {
                throw new InvalidOperationException($"No {typeof(T).Name} with id '{id}'.");
            }
            return proto.Value;
        }
    }

    public class ProtoRegistrator
    {
        public ProtoRegistrator(ProtosDb prototypesDb) { PrototypesDb = prototypesDb; }

        public ProtosDb PrototypesDb { get; }
    }
}

namespace Mafi.Core.Game
{
    public sealed class EntityCosts
    {
        public readonly int ConstructionParts;
        public readonly MaintenanceCosts Maintenance;

        public EntityCosts(int constructionParts, MaintenanceCosts maintenance)
        {
            ConstructionParts = constructionParts;
            Maintenance = maintenance;
        }
    }
}

namespace Mafi.Base
{
    public sealed class EntityCostsTpl
    {
        private readonly int m_constructionParts;
        private readonly MaintenanceCosts m_maintenance;

        private EntityCostsTpl(int constructionParts, MaintenanceCosts maintenance)
        {
            m_constructionParts = constructionParts;
            m_maintenance = maintenance;
        }

        /// <summary>
        /// The registrator is ignored here, and the stored values are returned unchanged.
        /// </summary>
        public EntityCosts MapToEntityCosts(ProtoRegistrator registrator) => new EntityCosts(m_constructionParts, m_maintenance);

        public sealed class Builder
        {
            private int m_constructionParts;
            private MaintenanceCosts m_maintenance = MaintenanceCosts.Empty;

            public Builder CP(int count)
            {
                m_constructionParts = count;
                return this;
            }

            public Builder MaintenanceT1(Fix32 perMonth)
            {
                m_maintenance = new MaintenanceCosts(1, perMonth);
                return this;
            }

            public static implicit operator EntityCostsTpl(Builder builder) =>
                new EntityCostsTpl(builder.m_constructionParts, builder.m_maintenance);
        }
    }
}

namespace Mafi.Core.Entities.Static
{
    public abstract class StaticEntityProto : Proto
    {
        public new class ID : Proto.ID
        {
            public ID(string value) : base(value) { }
        }

        public readonly EntityCosts Costs;

        protected StaticEntityProto(ID id, Str strings, EntityCosts costs) : base(id, strings) { Costs = costs; }

        /// <summary>The entity class that the game builds from this prototype; the base game's own
        /// entity classes are not part of this stand-in.</summary>
        public virtual Type EntityType => null;
    }
}

namespace Mafi.Core.Entities.Static.Layout
{
    public sealed class EntityLayout
    {
        public readonly int Width;
        public readonly int Height;

        public EntityLayout(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public override string ToString() => $"{Width}x{Height}";
    }

    public abstract class LayoutEntityProto : StaticEntityProto
    {
        public sealed class Gfx
        {
            public readonly string PrefabPath;

            public Gfx(string prefabPath) { PrefabPath = prefabPath; }
        }

        public readonly EntityLayout Layout;
        public readonly Gfx Graphics;

        protected LayoutEntityProto(ID id, Str strings, EntityLayout layout, EntityCosts costs, Gfx graphics)
            : base(id, strings, costs)
        {
            Layout = layout;
            Graphics = graphics;
        }
    }
}

namespace Mafi.Base.Prototypes.Machines.ComputingEntities
{
    public class MainframeProto : LayoutEntityProto
    {
        /// <summary>
        /// The computing and electricity arguments are ignored in this stub, whereas the game's
        /// Mainframe prototype keeps them.
        /// </summary>
        public MainframeProto(ID id, Str strings, EntityLayout layout, EntityCosts costs, Computing computingGenerated,
            Electricity electricityConsumed, Gfx graphics)
            : base(id, strings, layout, costs, graphics) { }
    }
}
