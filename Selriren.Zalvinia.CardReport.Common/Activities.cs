/*
 * Names four activity kinds that ActivityChangeInfo casts parsed integers into.
 */
namespace Selriren.Zalvinia.CardReport.Common
{
    public enum Activities
    {
        Rest = 0,
        Ready = 1,
        Work = 2,
        Driving = 3
    }
}
