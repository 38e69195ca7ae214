using System;
using System.Windows.Automation;
using Framework;

namespace LyncAddin
{
    /// <summary>
    /// One element of the Lync main window seen through UI Automation, with the event handlers
    /// the main window monitor adds to it; RemoveAutomationHandlers takes them all off again.
    /// </summary>
    public class WindowAutomationItem
    {
        private const string LOGTAG = "WindowAutomationItem: ";

        private readonly AutomationElement automationItem;
        private readonly string itemName;
        private AutomationEventHandler invokedEventHandler;
        private AutomationEventHandler selectionChangeEventHandler;
        private StructureChangedEventHandler structureChangeEventHandler;
        private AutomationPropertyChangedEventHandler propertyChangedEventHandler;

        public WindowAutomationItem(AutomationElement element, string name)
        {
            automationItem = element;
            itemName = name;
        }

        public AutomationElement AutomationItem
        {
            get { return automationItem; }
        }

        /// <summary>
        /// The element, a button, is invoked.
        /// </summary>
        public void AutomationItemAddInvokedEventHandler(AutomationEventHandler handler)
        {
            Automation.AddAutomationEventHandler(InvokePattern.InvokedEvent, automationItem, TreeScope.Element, handler);
            invokedEventHandler = handler;
            Logger.Debug(LOGTAG + itemName + ": invoked handler added.");
        }

        /// <summary>
        /// An item of the element, a list, is selected.
        /// </summary>
        public void AutomationItemAddSeletionChangeEventHandler(AutomationEventHandler handler)
        {
            Automation.AddAutomationEventHandler(SelectionItemPattern.ElementSelectedEvent, automationItem, TreeScope.Subtree, handler);
            selectionChangeEventHandler = handler;
            Logger.Debug(LOGTAG + itemName + ": selection handler added.");
        }

        /// <summary>
        /// Elements are added to, removed from or reordered in the element's subtree.
        /// </summary>
        public void AutomationItemAddStructureChangeEventHandler(StructureChangedEventHandler handler)
        {
            Automation.AddStructureChangedEventHandler(automationItem, TreeScope.Subtree, handler);
            structureChangeEventHandler = handler;
            Logger.Debug(LOGTAG + itemName + ": structure handler added.");
        }

        /// <summary>
        /// The value of the element, a scroll bar, changes.
        /// </summary>
        public void AutomationItemAddPropertyChangedEventHandler(AutomationPropertyChangedEventHandler handler)
        {
            Automation.AddAutomationPropertyChangedEventHandler(automationItem, TreeScope.Element, handler, RangeValuePattern.ValueProperty);
            propertyChangedEventHandler = handler;
            Logger.Debug(LOGTAG + itemName + ": property handler added.");
        }

        public void RemoveAutomationHandlers()
        {
            try
            {
                if (invokedEventHandler != null)
                {
                    Automation.RemoveAutomationEventHandler(InvokePattern.InvokedEvent, automationItem, invokedEventHandler);
                    invokedEventHandler = null;
                }
                if (selectionChangeEventHandler != null)
                {
                    Automation.RemoveAutomationEventHandler(SelectionItemPattern.ElementSelectedEvent, automationItem, selectionChangeEventHandler);
                    selectionChangeEventHandler = null;
                }
                if (structureChangeEventHandler != null)
                {
                    Automation.RemoveStructureChangedEventHandler(automationItem, structureChangeEventHandler);
                    structureChangeEventHandler = null;
                }
                if (propertyChangedEventHandler != null)
                {
                    Automation.RemoveAutomationPropertyChangedEventHandler(automationItem, propertyChangedEventHandler);
                    propertyChangedEventHandler = null;
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                // The element may be gone with its window; its handlers go with it.
                Logger.Debug(LOGTAG + itemName + ": removing handlers failed. " + e.Message);
            }
        }
    }
}
