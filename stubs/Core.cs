// Stand-in for the game's API: base types, attributes, dependency resolution and the mod
// interface. Only the members that the mod and the example call; the game is not part of this project.
using System;
using System.Collections.Generic;
using System.Globalization;
using Mafi.Core.Prototypes;

namespace Mafi
{
    public static class Log
    {
        public static void Info(string message) => Console.WriteLine("[Info] " + message);
        public static void Warning(string message) => Console.WriteLine("[Warning] " + message);
    }

    public readonly struct Option<T>
    {
        public static readonly Option<T> None = default;
        public readonly bool HasValue;
        private readonly T m_value;

        public Option(T value)
        {
            m_value = value;
            HasValue = value != null;
        }

        public T Value => HasValue ? m_value : throw new InvalidOperationException("The option has no value.");
    }

    public readonly struct Electricity
    {
        public static readonly Electricity Zero = default;
        public readonly int Value;

        public Electricity(int value) { Value = value; }
    }

    public readonly struct Computing
    {
        public static readonly Computing Zero = default;
    }

    /// <summary>Fixed-point number with 10 fractional bits.</summary>
    public readonly struct Fix32
    {
        private readonly int m_raw;

        private Fix32(int raw) { m_raw = raw; }

        public static explicit operator Fix32(int value) => new Fix32(value << 10);

        public override string ToString() => (m_raw / 1024.0).ToString(CultureInfo.InvariantCulture);
    }

    public readonly struct VersionSlim { }

    public enum InitPriority { Normal }

    public enum RegistrationMode { AsSelf }

    // Markers read by the game's serializer generator and dependency registration.
    public sealed class GenerateSerializerAttribute : Attribute { }

    public sealed class DoNotSaveAttribute : Attribute
    {
        public DoNotSaveAttribute(ulong addedInSaveVersion, string reason) { }
    }

    public sealed class InitAfterLoadAttribute : Attribute
    {
        public InitAfterLoadAttribute(InitPriority priority) { }
    }

    public sealed class GlobalDependencyAttribute : Attribute
    {
        public GlobalDependencyAttribute(RegistrationMode mode) { }
    }

    /// <summary>The game's services, by the type they were registered as.</summary>
    public class DependencyResolver
    {
        private readonly Dictionary<Type, object> m_instances = new Dictionary<Type, object>();

        public void RegisterInstance<T>(T instance) where T : class => m_instances[typeof(T)] = instance;

        public T Resolve<T>() where T : class => m_instances.TryGetValue(typeof(T), out object instance) ? (T)instance : null;
    }

    public class DependencyResolverBuilder { }
}

namespace Mafi.Collections
{
    public class Dict<TKey, TValue> : Dictionary<TKey, TValue> { }
}

namespace Mafi.Core.Mods
{
    public interface IConfig { }

    public sealed class ModManifest
    {
        public ModManifest(string rootDirectoryPath) { RootDirectoryPath = rootDirectoryPath; }

        public string RootDirectoryPath { get; }
    }

    public sealed class ModJsonConfig
    {
        public ModJsonConfig(IMod mod) { }
    }

    /// <summary>The steps that the game runs on a loaded mod, in this order.</summary>
    public interface IMod
    {
        void EarlyInit(DependencyResolver resolver);
        void RegisterPrototypes(ProtoRegistrator registrator);
        void RegisterDependencies(DependencyResolverBuilder depBuilder, ProtosDb protosDb, bool wasLoaded);
        void Initialize(DependencyResolver resolver, bool gameWasLoaded);
    }
}
