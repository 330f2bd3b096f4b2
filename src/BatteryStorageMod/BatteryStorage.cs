/*
 * Simulates a battery station as a layout entity. Each sim tick it applies self-discharge, sets
 * how much electricity it asks for, then adds charge and sets its charging and discharging flags
 * according to the selected mode. Capacity, charge rate, efficiency and self-discharge come from
 * its prototype through a typed cast, with fixed fallbacks when the prototype is null. Mode,
 * charge, the three flags and the demand are written to saves and read back in the same fixed
 * order. The maintenance provider is not saved and is rebuilt after load from the resolver.
 */
using Mafi;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Priorities;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Maintenance;
using Mafi.Serialization;
using System;

namespace BatteryStorageMod
{
    /// <summary>
    /// 电池储能站实体类 - 继承自布局实体
    /// </summary>
    [GenerateSerializer]
    public class BatteryStorage : LayoutEntity, IMaintainedEntity, IEntityWithGeneralPriority, IEntityWithSimUpdate
    {
        // 模式字段
        private BatteryMode m_mode = BatteryMode.Auto;
        // 序列化字段
        private int m_currentCharge;
        private bool m_isCharging;
        private bool m_isDischarging;
        /// <summary>
        /// Set whenever the last state update charged or offered power; cleared at the start of
        /// each state update and whenever the station is disabled.
        /// </summary>
        private bool m_wasWorking;
        
        // 电力需求字段 - 序列化以确保重启后需求正确暴露
        private Electricity m_electricityRequired = Electricity.Zero;

        /// <summary>
        /// Cached delegates handed to the writer and reader, so the field data is written and read
        /// later through this instance's SerializeData and DeserializeData; the casts assume the
        /// queued object is a BatteryStorage.
        /// </summary>
        private static readonly Action<object, BlobWriter> s_serializeDataDelayedAction =
            (obj, writer) => ((BatteryStorage)obj).SerializeData(writer);
        private static readonly Action<object, BlobReader> s_deserializeDataDelayedAction =
            (obj, reader) => ((BatteryStorage)obj).DeserializeData(reader);

        // 类型安全的原型访问器
        private BatteryStorageProto GetTypedPrototype()
        {
            // A hard cast: it throws if the prototype is of another type and gives null if the
            // base prototype is null, which the null checks below rely on.
            return (BatteryStorageProto)base.Prototype;
        }

        // 模式属性
        public BatteryMode Mode
        {
            get => m_mode;
            set => m_mode = value;
        }

        // 属性
        public int CurrentCharge => m_currentCharge;
        /// <summary>
        /// Falls back to a capacity of 10000 when no prototype is available.
        /// </summary>
        public int MaxCharge => GetTypedPrototype() != null ? GetTypedPrototype().MaxStorageCapacity.Value : 10000;
        /// <summary>
        /// Divides in double, so 2500 of 10000 stored gives 0.25; a capacity of zero or less
        /// returns 0 instead of dividing.
        /// </summary>
        public float ChargePercentage => MaxCharge > 0 ? (float)((double)CurrentCharge / MaxCharge) : 0f;
        public bool IsCharging => m_isCharging;
        public bool IsDischarging => m_isDischarging;
        public bool IsFull => m_currentCharge >= MaxCharge;
        public bool IsEmpty => m_currentCharge <= 0;

        [DoNotSave(0UL, null)]
        public MaintenanceCosts MaintenanceCosts => GetTypedPrototype() != null ? GetTypedPrototype().Costs.Maintenance : MaintenanceCosts.Empty;

        [DoNotSave(0UL, null)]
        public IEntityMaintenanceProvider Maintenance => m_maintenance;

        public override bool CanBePaused => true;
        public bool IsIdleForMaintenance => false;

        [DoNotSave(0UL, null)]
        private IEntityMaintenanceProvider m_maintenance;

        public int GeneralPriority => 0;
        public bool IsGeneralPriorityVisible => false;
        public bool IsCargoAffectedByGeneralPriority => false;

        /// <summary>
        /// Starts empty with no demand; a maintenance provider is created only when a factory is
        /// passed, otherwise the field stays null.
        /// </summary>
        public BatteryStorage(EntityId id, BatteryStorageProto proto, TileTransform transform, EntityContext context, IEntityMaintenanceProvidersFactory maintenanceProvidersFactory)
            : base(id, proto, transform, context)
        {
            m_currentCharge = 0;
            m_isCharging = false;
            m_isDischarging = false;
            m_wasWorking = false;
            m_electricityRequired = Electricity.Zero;
            if (maintenanceProvidersFactory != null)
            {
                m_maintenance = maintenanceProvidersFactory.CreateFor(this);
            }
        }

        #region 序列化

        public static void Serialize(BatteryStorage value, BlobWriter writer)
        {
            // The instance is written only the first time the writer meets it; its field data is
            // queued and written afterwards by SerializeData.
            if (writer.TryStartClassSerialization<BatteryStorage>(value))
            {
                writer.EnqueueDataSerialization(value, s_serializeDataDelayedAction);
            }
        }

        public static BatteryStorage Deserialize(BlobReader reader)
        {
            BatteryStorage instance;
            if (reader.TryStartClassDeserialization<BatteryStorage>(out instance))
            {
                reader.EnqueueDataDeserialization(instance, s_deserializeDataDelayedAction);
            }
            return instance;
        }

        protected override void SerializeData(BlobWriter writer)
        {
            base.SerializeData(writer);
            // The order of writes here must match DeserializeData exactly; the mode is stored as
            // its enum integer.
            writer.WriteInt((int)m_mode);
            writer.WriteInt(m_currentCharge);
            writer.WriteBool(m_isCharging);
            writer.WriteBool(m_isDischarging);
            writer.WriteBool(m_wasWorking);
            writer.WriteInt(m_electricityRequired.Value); // 序列化电力需求
        }

        protected override void DeserializeData(BlobReader reader)
        {
            base.DeserializeData(reader);
            m_mode = (BatteryMode)reader.ReadInt();
            m_currentCharge = reader.ReadInt();
            m_isCharging = reader.ReadBool();
            m_isDischarging = reader.ReadBool();
            m_wasWorking = reader.ReadBool();
            m_electricityRequired = new Electricity(reader.ReadInt()); // 反序列化电力需求
            // Schedules InitAfterLoad so the maintenance provider, which is not saved, can be
            // recreated once dependencies can be resolved.
            reader.RegisterInitAfterLoad<BatteryStorage>(this, "InitAfterLoad", InitPriority.Normal);
        }

        [InitAfterLoad(InitPriority.Normal)]
        private void InitAfterLoad(int saveVersion, DependencyResolver resolver)
        {
            // Only builds a provider when none exists; if the factory cannot be resolved the field
            // stays null.
            if (m_maintenance == null)
            {
                var factory = resolver.Resolve<IEntityMaintenanceProvidersFactory>();
                if (factory != null)
                {
                    m_maintenance = factory.CreateFor(this);
                }
            }
        }

        #endregion

        #region 游戏逻辑

        public void SimUpdate()
        {
            // A disabled station neither charges nor asks for power, and self-discharge is
            // skipped; its flags are cleared so it reports idle.
            if (!IsEnabled)
            {
                m_isCharging = false;
                m_isDischarging = false;
                m_wasWorking = false;
                m_electricityRequired = Electricity.Zero;
                return;
            }

            // 自放电计算
            if (m_currentCharge > 0 && GetTypedPrototype() != null && GetTypedPrototype().SelfDischargeRate > 0)
            {
                // The loss is truncated to an int: at rate 0.001 a charge of 5000 loses 5, while
                // any charge below 1000 loses 0.
                int selfDischarge = (int)(m_currentCharge * GetTypedPrototype().SelfDischargeRate);
                m_currentCharge = Math.Max(m_currentCharge - selfDischarge, 0);
            }

            // 先更新电力需求（每帧）
            UpdatePowerRequired();

            // 再更新电池状态
            UpdateBatteryState();
        }

        private void UpdatePowerRequired()
        {
            if (GetTypedPrototype() == null)
            {
                m_electricityRequired = Electricity.Zero;
                return;
            }

            // 如果电池未满，需要充电
            switch (m_mode)
            {
                // Auto and Charge request the full prototype charge rate until MaxCharge is
                // reached; Discharge and any value outside the enum request nothing.
                case BatteryMode.Auto:
                case BatteryMode.Charge:
                    if (m_currentCharge < MaxCharge)
                    {
                        m_electricityRequired = GetTypedPrototype().MaxChargeRate;
                    }
                    else
                    {
                        m_electricityRequired = Electricity.Zero;
                    }
                    break;
                
                case BatteryMode.Discharge:
                    m_electricityRequired = Electricity.Zero;
                    break;

                default:
                    m_electricityRequired = Electricity.Zero;
                    break;
            }
        }

        private void UpdateBatteryState()
        {
            // Cleared first so only a branch below that charges or offers power marks the station
            // as working this tick.
            m_wasWorking = false;

            // The checks are repeated here because the branches read prototype rates directly.
            if (!IsEnabled || GetTypedPrototype() == null)
            {
                m_isCharging = false;
                m_isDischarging = false;
                return;
            }

            switch (m_mode)
            {
                case BatteryMode.Charge:
                    // 充电模式: 优先充电
                    if (m_currentCharge < MaxCharge)
                    {
                        // Truncated to an int: a rate of 500 at 0.9 efficiency adds 450 per tick.
                        int chargeAmount = (int)(GetTypedPrototype().MaxChargeRate.Value * GetTypedPrototype().ChargeEfficiency);
                        // The rate drawn is stored at the charge efficiency and capped at capacity;
                        // with 9800 stored, 500 at 0.9 gives 10000, not 10250.
                        m_currentCharge = Math.Min(m_currentCharge + chargeAmount, MaxCharge);
                        m_isCharging = true;
                        m_isDischarging = false;
                        m_wasWorking = true;
                    }
                    else
                    {
                        m_isCharging = false;
                        m_isDischarging = false;
                    }
                    break;
                
                case BatteryMode.Discharge:
                    // 放电模式: 释放电力
                    if (m_currentCharge > 0)
                    {
                        // Discharging is flagged while any charge remains; an empty battery
                        // reports neither state.
                        m_isDischarging = true;
                        m_isCharging = false;
                        m_wasWorking = true;
                    }
                    else
                    {
                        m_isCharging = false;
                        m_isDischarging = false;
                    }
                    break;
                
                // Unlike Charge mode, a full battery in Auto is flagged as discharging and working
                // instead of idle.
                case BatteryMode.Auto:
                    // 自动模式: 优先充电，充满后可用于其他工厂放电
                    if (m_currentCharge < MaxCharge)
                    {
                        // 正常充电
                        int chargeAmount = (int)(GetTypedPrototype().MaxChargeRate.Value * GetTypedPrototype().ChargeEfficiency);
                        m_currentCharge = Math.Min(m_currentCharge + chargeAmount, MaxCharge);
                        m_isCharging = true;
                        m_isDischarging = false;
                        m_wasWorking = true;
                    }
                    else
                    {
                        // 电池已满，可以对外提供电力
                        m_isDischarging = true;
                        m_isCharging = false;
                        m_wasWorking = true;
                    }
                    break;
            }
        }

        // 模式枚举
        public enum BatteryMode
        {
            /// <summary>
            /// Saves store these as integers (Auto 0, Charge 1, Discharge 2), so reordering or
            /// inserting members changes how existing saves load.
            /// </summary>
            Auto,      // 自动模式
            Charge,    // 充电模式
            Discharge  // 放电模式
        }

        #endregion
    }
}
