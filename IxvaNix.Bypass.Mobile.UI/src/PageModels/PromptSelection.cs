/*
 * Answers a prompt can return; Dismiss and Cancel take the values 98 and 99.
 */
namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    public enum PromptSelection
    {
        OK = 0,
        Dismiss = 98,
        Cancel = 99
    }
}
