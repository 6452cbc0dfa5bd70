/*
 * Lists the button sets a pop-up can show, numbered from None = 0 to OkAndCheckBox = 7.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum PopUpButtons
    {
        None = 0,
        Ok,
        OkAndCancel,
        YesAndNo,
        Cancel,
        CancelAndMinimize,
        OkAndCancelCheckBox,
        OkAndCheckBox,
    };
}
