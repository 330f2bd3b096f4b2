/*
 * Names three battery modes: Auto, Charge and Discharge.
 */
namespace BatteryStorageMod;

public enum BatteryMode
{
    Auto,
    Charge,
    Discharge
}
