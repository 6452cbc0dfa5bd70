/*
 * Pop-up answers in which Ok and Yes share 1 and Cancel and No share 2, so each pair compares
 * equal.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum PopUpAnswer
    {
        None = 0x00,
        Ok = 0x01,
        Yes = 0x01,
        Cancel = 0x02,
        No = 0x02,
        OKShowMessage = 0x03,
        CancelShowMessage = 0x04,
    }
}
