/*
 * Entry point the game loads for the mod. It loads translations and registers the battery station
 * prototype once, reusing the layout and graphics of the game's Mainframe prototype. During
 * Initialize it stores a generator registrator factory resolved from the game. Translation loading
 * is requested in the constructor and again at each stage, but ModTranslation acts only on its
 * first call, so later calls do nothing.
 */
using Mafi;
using Mafi.Base;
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
using System;
using EVVANOR.StorageMOD;

namespace BatteryStorageMod
{
    public sealed class ModDefinition : IMod, IDisposable
    {
        /// <summary>
        /// Holds the registered or already present prototype; it is set on both paths of
        /// RegisterPrototypes.
        /// </summary>
        private static BatteryStorageProto s_cachedProto;

        public ModManifest Manifest { get; }
        public ModJsonConfig JsonConfig { get; }
        public Option<IConfig> ModConfig => Option<IConfig>.None;
        public bool IsUiOnly => false;

        public ModDefinition(ModManifest manifest)
        {
            Manifest = manifest;
            JsonConfig = new ModJsonConfig(this);
            
            // 尽早初始化翻译，确保所有后续注册都能使用
            ModTranslation.Initialize(this.Manifest.RootDirectoryPath);
            
            Log.Info("[BatteryStorageMod] 构造完成");
        }

        public void EarlyInit(DependencyResolver resolver)
        {
            // 确保翻译在EarlyInit阶段也已初始化
            ModTranslation.Initialize(this.Manifest.RootDirectoryPath);
            
            Log.Info("[BatteryStorageMod] EarlyInit 完成");
        }

        public void Initialize(DependencyResolver resolver, bool gameWasLoaded)
        {
            Log.Info("[BatteryStorageMod] MOD初始化开始");
            // 确保翻译在Initialize阶段也已初始化
            ModTranslation.Initialize(this.Manifest.RootDirectoryPath);
            BatteryStoragePatch.Initialize(resolver);
            
            Log.Info("[BatteryStorageMod] MOD初始化完成");
        }

        public void RegisterPrototypes(ProtoRegistrator registrator)
        {
            Log.Info("[BatteryStorageMod] 注册原型开始");
            ModTranslation.Initialize(this.Manifest.RootDirectoryPath);
            ProtosDb protosDb = registrator.PrototypesDb;
            
            var batteryId = new StaticEntityProto.ID("BatteryStorage");
            
            // When a prototype with this ID is already in the database, that one is cached and
            // nothing new is added.
            var existingProto = protosDb.Get<BatteryStorageProto>(batteryId);
            if (existingProto.HasValue)
            {
                s_cachedProto = existingProto.Value;
                Log.Info("[BatteryStorageMod] 原型已存在，跳过重复注册");
                return;
            }
            
            // 获取 MainframeProto 的布局
            var mainframeProtoId = new StaticEntityProto.ID("Mainframe");
            // Throws and stops registration if no Mainframe prototype is present, since its layout
            // and graphics are borrowed below.
            var mainframeProto = protosDb.GetOrThrow<MainframeProto>(mainframeProtoId);
            
            // 继续注册带独立 ID 的电池储能站
            EntityCostsTpl costs_tpl = new EntityCostsTpl.Builder().CP(80).MaintenanceT1((Fix32)10);
            var costs = costs_tpl.MapToEntityCosts(registrator);
            
            var batteryProto = new BatteryStorageProto(
                batteryId,
                Proto.CreateStr(batteryId, ModTranslation.Get("Battery Energy Storage Station"),
                               ModTranslation.Get("A large battery facility that stores and releases electricity. Supports three operating modes: Auto, Charge, and Discharge."),
                               ModTranslation.Get("Battery Energy Storage Station")),
                mainframeProto.Layout, // 使用大型计算机的布局
                costs,
                Computing.Zero,
                Electricity.Zero,
                new Electricity(10000), // 10k kW·h 储能能力
                new Electricity(500), // 500 kW/s 充电速率
                new Electricity(500), // 500 kW/s 放电速率
                0.9f, // 充电效率 90%
                0.9f, // 放电效率 90%
                0.001f, // 自放电率 0.1%
                mainframeProto.Graphics // 使用大型计算机的外观
            );
            
            // Added only on the path where no prototype with this ID existed, so the ID is
            // registered once.
            protosDb.Add<BatteryStorageProto>(batteryProto);
            s_cachedProto = batteryProto;
            
            Log.Info("[BatteryStorageMod] 电池储能站注册完成");
        }

        public void RegisterDependencies(DependencyResolverBuilder depBuilder, ProtosDb protosDb, bool wasLoaded)
        {
            Log.Info("[BatteryStorageMod] 注册依赖完成");
        }

        public void MigrateJsonConfig(VersionSlim fromVersion, Mafi.Collections.Dict<string, object> json) { }
        public void Dispose() => Log.Info("[BatteryStorageMod] MOD已卸载");
    }

    public static class BatteryStoragePatch
    {
        public static IElectricityGeneratorRegistratorFactory GeneratorFactory { get; private set; }

        /// <summary>
        /// GeneratorFactory stays null until this runs; ModDefinition.Initialize calls it.
        /// </summary>
        public static void Initialize(DependencyResolver resolver)
        {
            GeneratorFactory = resolver.Resolve<IElectricityGeneratorRegistratorFactory>();
            Log.Info("[BatteryStorageMod] GeneratorFactory 初始化完成");
        }
    }
}
