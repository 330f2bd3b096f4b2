using Mafi;
using Mafi.Base.Prototypes.Machines.ComputingEntities;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Game;
using Mafi.Core.Prototypes;
using System;
using Mafi.Core;

namespace BatteryStorageMod
{
    /// <summary>
    /// 电池储能站原型 - 基于 MainframeProto
    /// </summary>
    public class BatteryStorageProto : MainframeProto
    {
        /// <summary>
        /// 最大储能容量 (kW·h)
        /// </summary>
        public readonly Electricity MaxStorageCapacity;
        /// <summary>
        /// 最大充电功率 (kW)
        /// </summary>
        public readonly Electricity MaxChargeRate;
        /// <summary>
        /// 最大放电功率 (kW)
        /// </summary>
        public readonly Electricity MaxDischargeRate;
        /// <summary>
        /// 充电效率 (0-1)
        /// </summary>
        public readonly float ChargeEfficiency;
        /// <summary>
        /// 放电效率 (0-1)
        /// </summary>
        public readonly float DischargeEfficiency;
        /// <summary>
        /// 自放电率 (每次更新衰减比例)
        /// </summary>
        public readonly float SelfDischargeRate;

        /// <summary>
        /// Links this prototype to the entity class the game builds from it.
        /// </summary>
        public override Type EntityType => typeof(BatteryStorage);

        /// <summary>
        /// 构造函数
        /// </summary>
        public BatteryStorageProto(StaticEntityProto.ID id, Proto.Str strings, EntityLayout layout, EntityCosts costs,
            Computing computingGenerated, Electricity electricityConsumed, Electricity maxStorageCapacity,
            Electricity maxChargeRate, Electricity maxDischargeRate, float chargeEfficiency,
            float dischargeEfficiency, float selfDischargeRate, LayoutEntityProto.Gfx graphics)
            : base(id, strings, layout, costs, computingGenerated, electricityConsumed, graphics)
        {
            // The discharge efficiency and rate are stored here, but the station's update reads
            // only capacity, charge rate, charge efficiency and self-discharge rate.
            MaxStorageCapacity = maxStorageCapacity;
            MaxChargeRate = maxChargeRate;
            MaxDischargeRate = maxDischargeRate;
            ChargeEfficiency = chargeEfficiency;
            DischargeEfficiency = dischargeEfficiency;
            // The self-discharge rate is the fraction of the stored charge lost on each update;
            // 0.001 removes one thousandth of it.
            SelfDischargeRate = selfDischargeRate;
        }
    }
}
