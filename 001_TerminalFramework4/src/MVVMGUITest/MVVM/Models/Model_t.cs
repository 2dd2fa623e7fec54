/*
 * Names two values, DWCS and WCM, numbered 0 and 1 by default.
 */
namespace MVVMGUITest.MVVM.Models
{
    public enum Model_t
    {
        DWCS,
        WCM,
    }
}
