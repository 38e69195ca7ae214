// Stand-in for the COM interop assembly of UI Automation (interop.UIAutomationCore). The call
// control bar lists this interface among its bases and nothing calls a member of it, so only the
// interface is declared.
namespace interop.UIAutomationCore
{
    public interface IUIAutomationStructureChangedEventHandler
    {
    }
}
