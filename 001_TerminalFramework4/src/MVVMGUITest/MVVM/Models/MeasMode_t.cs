/*
 * Names five modes, AC, DC, ACDC, AT and ModbusRTU, as enum values 0 to 4.
 */
namespace MVVMGUITest.MVVM.Models
{
    public enum MeasMode_t
    {
        AC,
        DC,
        ACDC,
        AT,
        ModbusRTU,
    };
}
