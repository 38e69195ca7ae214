/*
 * Tracks a desktop chat client's main window through UI Automation so that a phone-number-list
 * button can be placed over the contact the user has selected. SubscribeToUIAutomation finds the
 * host pane, the contact list, the search result list, their buttons and a scroll bar. It wraps
 * each in a WindowAutomationItem and passes it one of three handlers. A selection event, or a 250
 * ms timer restarted by every structure change, reads the focused contact's HelpText and starts an
 * asynchronous contact lookup; the callback shows the button on the UI dispatcher at that
 * contact's rectangle. Button clicks, scrolling and list changes hide it. The lists, positions and
 * flags are shared by automation event threads and the timer thread, and UnsubscribeUIAutomation
 * removes every handler and clears them.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Timers;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.Linq;
using Framework;

namespace LyncAddin
{
    /// <summary>
    /// One instance serves one main-window handle. Its subscription flags keep repeated subscribe
    /// calls from attaching a second handler to an element that is already wrapped.
    /// </summary>
    public class LyncNativeMainWindowMonitor
    {
        private const string LOGTAG = "LyncNativeMainWindowMonitor: ";

        /// <summary>
        /// Held as the interface, but the constructor only accepts one of two concrete pane types.
        /// Every show and hide request is sent to it on the application dispatcher.
        /// </summary>
        private IUserOptionsPane optionPane = null;
        private LyncAddinContactManager myContactManager = null;
        private LyncClientManager myClientManager = null;
        /// <summary>
        /// The main window handle given at construction; mocWinElement below is resolved from it
        /// once and is the root of every window-wide search.
        /// </summary>
        private IntPtr mocWinHandle = IntPtr.Zero;
        private AutomationEventHandler UIAeventHandler = null;
        private StructureChangedEventHandler StructureHandler = null;
        private AutomationPropertyChangedEventHandler PropertyChangedEventHandler = null;

        private AutomationElement mocWinElement = null;

        /// <summary>
        /// Each wrapper keeps the element it was built from and the handlers added to it, so
        /// RemoveAllAutomationEventHandlers can detach them later; a null field means that element
        /// has not been found and subscribed yet.
        /// </summary>
        private WindowAutomationItem hostItem = null;
        private WindowAutomationItem contactListItem = null;
        private WindowAutomationItem searchResultListItem = null;
        private WindowAutomationItem scrollbarItem = null;
        private WindowAutomationItem showOptionButtonItem = null;
        private WindowAutomationItem contactButtonItem = null;
        private WindowAutomationItem statusButtonItem = null;
        private WindowAutomationItem relationshipButtonItem = null;
        private WindowAutomationItem displayOptionLeftButtonItem = null;
        private WindowAutomationItem displayOptionRightButtonItem = null;
        /// <summary>
        /// The last contact list and search result list found; structure changes and the timer
        /// refresh them, and CheckSelectedContact and the timer read them.
        /// </summary>
        private AutomationElement conList = null;
        private AutomationElement searchList = null;
        /// <summary>
        /// Set when a structure change reveals the search list, so the next timer tick does not
        /// hide the button it is about to place; that tick clears it again.
        /// </summary>
        private bool switchingToSearchList = false;
        /// <summary>
        /// Rectangle passed along with every show request, set from the host pane or from whichever
        /// list last reported a structure change.
        /// </summary>
        private Rect contactListPos;
        /// <summary>
        /// Rectangle of the last contact whose lookup was started; ContactorGroupCallback compares
        /// results against it and drops any whose position no longer matches.
        /// </summary>
        private Rect selectedContactPos;
        /// <summary>
        /// One-shot 250 ms timer; every structure change restarts it, so a burst of changes leads
        /// to a single position update once the window has been quiet for 250 ms.
        /// </summary>
        private System.Timers.Timer UpdateCallButtonPositionTimer;
        private bool contactListSubscribed;
        private bool searchResultSubscribed;
        private bool contactListButtonsSubscribed;
        /// <summary>
        /// True once a hide request has gone out and no contact lookup has started since; it keeps
        /// a removed host child from sending a second hide.
        /// </summary>
        private bool sentHidePhoneNumberListButton;
        /// <summary>
        /// In small-button mode the button is placed over the contact's add or call button rather
        /// than over the whole contact row.
        /// </summary>
        private bool enableSmallPhoneButton;

        /// <summary>
        /// Nothing is subscribed here; SubscribeToUIAutomation must be called afterwards. The three
        /// handler delegates are created once so the same instances can be attached to every
        /// element and removed later.
        /// </summary>
        public LyncNativeMainWindowMonitor(IUserOptionsPane pane, IntPtr mocHandle, IContactManager contactManager, IClientManager clientManager, bool GaldeviaDefaultTheme, bool smallPhoneButton)
        {
            Logger.Debug(LOGTAG + "LyncNativeMainWindowMonitor created.");
            // The flag picks which concrete pane type the pane must be; a pane of the other type
            // makes the cast throw InvalidCastException and the monitor is not built.
            if (GaldeviaDefaultTheme)
            {
                this.optionPane = (LyncAltUserOptionsPane)pane;
            }
            else
            {
                this.optionPane = (LyncUserOptionsPane)pane;
            }
            // Both managers must be these concrete types, or the casts throw.
            this.myContactManager = (LyncAddinContactManager)contactManager;
            this.myClientManager = (LyncClientManager)clientManager;
            this.mocWinHandle = mocHandle;
            // Resolved once; every later search of the whole window starts from this element.
            this.mocWinElement = AutomationElement.FromHandle(this.mocWinHandle);
            this.contactListSubscribed = false;
            this.searchResultSubscribed = false;
            this.contactListButtonsSubscribed = false;
            this.enableSmallPhoneButton = smallPhoneButton;
            this.StructureHandler = new StructureChangedEventHandler(this.OnStructureChange);
            this.UIAeventHandler = new AutomationEventHandler(this.OnUIAutomationEvent);
            this.PropertyChangedEventHandler = new AutomationPropertyChangedEventHandler(this.OnPropertyChange);
  
            // AutoReset false makes Elapsed fire once per Start. With no synchronizing object,
            // Elapsed runs on a thread-pool thread, not on the UI thread.
            this.UpdateCallButtonPositionTimer = new System.Timers.Timer(250); //ms
            this.UpdateCallButtonPositionTimer.AutoReset = false;
            this.UpdateCallButtonPositionTimer.Elapsed += new ElapsedEventHandler(UpdateCallButtonPosition);
        }

        /// <summary>
        /// The order matters: SubscribeForContactListEvents does nothing until hostItem exists, and
        /// only the list-switching step creates hostItem.
        /// </summary>
        public void SubscribeToUIAutomation()
        {
            this.SubscribeForListSwitchingEvents();
            this.SubscribeForContactListEvents();
            this.SubscribeForSearchResultListEvents();
        }

        /// <summary>
        /// Attaches the structure handler to the host pane, the main window's direct child with
        /// class NativeHWNDHost. OnStructureChange uses it to notice when the contact list or
        /// search list is added to that pane.
        /// </summary>
        private void SubscribeForListSwitchingEvents()
        {
            try
            {
                AutomationElement root = FindNativeMainWindowPane();
                if (root != null)
                {
                    // The null check keeps a second call from wrapping the host pane twice and
                    // adding a second handler.
                    if (this.hostItem == null)
                    {
                        this.hostItem = new WindowAutomationItem(root, "NativeHWNDHost");
                        this.hostItem.AutomationItemAddStructureChangeEventHandler(this.StructureHandler);
                    }
                }
                Logger.UpdateLogFile(LOGTAG + "Subscribe For List SwitchingEvents.");
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "SubscribeForListSwitchingEvents exception", e);
            }
        }

        /// <summary>
        /// Searches the whole window for the contact list. It subscribes the list's selection and
        /// structure changes, the shadow-bar button, the list's scroll bar and the radio and
        /// display-option buttons. Errors other than out-of-memory are logged and leave the flags
        /// unset, so a later structure change can try again.
        /// </summary>
        private void SubscribeForContactListEvents()
        {
            try
            {
                AutomationElement rootElement = this.FindContactList(this.mocWinElement, TreeScope.Subtree);
                if (rootElement != null)
                {
                    // Only runs after the host pane was wrapped; the show-option button search
                    // below starts from hostItem's element.
                    if (this.hostItem != null)
                    {
                        if (this.contactListItem == null)
                        {
                            this.contactListItem = new WindowAutomationItem(rootElement, "BuddyListView");

                            // Subscribe for contact list change
                            this.contactListItem.AutomationItemAddSeletionChangeEventHandler(this.UIAeventHandler);
                            // Subscribe for automation show button invoked event
                            this.SubscribeForContactListShowOptionButtonInvoke(this.hostItem.AutomationItem);
                            // Subscribe for comtact list scroll bar automation element event.
                            this.SubscribeForContactListScrollBarValuePattern(rootElement);
                            // Subscribe for button invoked event
                            AutomationElement pane = this.FindNativeMainWindowPane();
                            // The buttons are searched in the host pane's subtree. Any that are
                            // not found yet can be picked up later when the shadow-bar panel is
                            // invoked.
                            this.SubscribeForContactListButtonInvoke(pane);

                            // Subscribe for structure change. This is to take care of switching to IM window etc
                            this.contactListItem.AutomationItemAddStructureChangeEventHandler(this.StructureHandler);

                            // With this flag set, OnStructureChange stops calling back into this
                            // method when the list reappears.
                            contactListSubscribed = true;
                            Logger.UpdateLogFile(LOGTAG + "Subscribe For Contact List Events.");
                        }
                    }
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "SubscribeForContactListEvents exception ", e);
            }
        }

        /// <summary>
        /// Same pattern as the contact list: selection changes feed OnUIAutomationEvent, scroll bar
        /// property changes hide the button, and structure changes feed OnStructureChange.
        /// </summary>
        private void SubscribeForSearchResultListEvents()
        {
            try
            {
                // Subscribe for search result list >>>
                AutomationElement searchList = this.FindSearchResultList(this.mocWinElement, TreeScope.Subtree);
                if (searchList != null)
                {
                    // The guard tests the wrapper, not searchResultSubscribed, so a second call
                    // after a successful one does nothing even if the flag was reset.
                    if (null == this.searchResultListItem)
                    {
                        this.searchResultListItem = new WindowAutomationItem(searchList, "SearchResults");

                        this.searchResultListItem.AutomationItemAddSeletionChangeEventHandler(this.UIAeventHandler);
                        // Only one scroll bar is ever tracked. scrollbarItem is filled by the
                        // first list whose scroll bar is found, and later calls leave it as it is.
                        this.SubscribeForContactListScrollBarValuePattern(searchList);
                        this.searchResultListItem.AutomationItemAddStructureChangeEventHandler(this.StructureHandler);
                        this.searchResultSubscribed = true;
                        Logger.UpdateLogFile(LOGTAG + "Subscribe For Search Result List Events.");
                    }
                }
                // <<< Subscribe for search result list
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "SubscribeForContactListEvents exception ", e);
            }
        }

        /// <summary>
        /// Subtree scope includes rootElement itself and all its descendants; the first element in
        /// that search whose AutomationId matches is returned, or null.
        /// </summary>
        private AutomationElement FindChildElmentByAutomationID(string controlName, AutomationElement rootElement)
        {
            System.Windows.Automation.Condition condition = new PropertyCondition(AutomationElement.AutomationIdProperty, controlName);
            return rootElement.FindFirst(TreeScope.Subtree, condition);
        }

        /// <summary>
        /// Both the AutomationId and the class name must match, so another element reusing one of
        /// them is not taken for the contact list.
        /// </summary>
        private AutomationElement FindContactList(AutomationElement element, TreeScope scope)
        {
            AndCondition condition = new AndCondition(
                new PropertyCondition(AutomationElement.AutomationIdProperty, "idVirtualList"),
                new PropertyCondition(AutomationElement.ClassNameProperty, "BuddyListView"));

            return FindChildElement(condition, element, scope);
        }

        /// <summary>
        /// Same two-property match as FindContactList, for the search result list.
        /// </summary>
        private AutomationElement FindSearchResultList(AutomationElement element, TreeScope scope)
        {
            AndCondition condition = new AndCondition(
                new PropertyCondition(AutomationElement.AutomationIdProperty, "idSearchResults"),
                new PropertyCondition(AutomationElement.ClassNameProperty, "SearchResults"));

            return FindChildElement(condition, element, scope);
        }

        /// <summary>
        /// Thin wrapper over FindFirst; callers choose the scope, from direct children only up to
        /// the whole subtree.
        /// </summary>
        private AutomationElement FindChildElement(System.Windows.Automation.Condition con, AutomationElement rootElement, TreeScope scope)
        {
            return rootElement.FindFirst(scope, con);
        }

        /// <summary>
        /// Only the main window's direct children are searched, so a NativeHWNDHost nested deeper
        /// is not returned.
        /// </summary>
        private AutomationElement FindNativeMainWindowPane()
        {
            System.Windows.Automation.Condition condition = new PropertyCondition(
                                    AutomationElement.ClassNameProperty,
                                    "NativeHWNDHost");
            return FindChildElement(condition, this.mocWinElement, TreeScope.Children);
        }

        /// <summary>
        /// Any property change on the scroll bar reaches OnPropertyChange, which hides the button
        /// because scrolling moves the contact away from where it was placed.
        /// </summary>
        private void SubscribeForContactListScrollBarValuePattern(AutomationElement rootelement)
        {
            Logger.Debug(LOGTAG + "SubsribeTo ContactListScrollBarValue Pattern");
            System.Windows.Automation.Condition condition = new PropertyCondition(
                AutomationElement.ClassNameProperty,
                "SimpleScrollBar");
            if (rootelement != null)
            {
                AutomationElement scrollbar = this.FindChildElement(condition, rootelement, TreeScope.Children);
                if (scrollbar != null)
                {
                    // Guarded by the shared field, so only the first scroll bar found is wrapped.
                    if (this.scrollbarItem == null)
                    {
                        this.scrollbarItem = new WindowAutomationItem(scrollbar, "SimpleScrollBar");
                        this.scrollbarItem.AutomationItemAddPropertyChangedEventHandler(this.PropertyChangedEventHandler);
                    }
                }
            }
        }

        /// <summary>
        /// Invoking this panel reaches OnUIAutomationEvent, which hides the button and retries the
        /// button subscription if it is not complete.
        /// </summary>
        private void SubscribeForContactListShowOptionButtonInvoke(AutomationElement rootelement)
        {
            Logger.Debug(LOGTAG + "SubsribeTo ContactListShowOption Button Invoke");
            if (rootelement != null)
            {
                // The lookup searches the whole subtree of the host pane, not only its direct
                // children.
                AutomationElement button = this.FindChildElmentByAutomationID("idShadowBarPanel", rootelement);
                if (button != null)
                {
                    if (this.showOptionButtonItem == null)
                    {
                        this.showOptionButtonItem = new WindowAutomationItem(button, "idShadowBarPanel");
                        this.showOptionButtonItem.AutomationItemAddInvokedEventHandler(this.UIAeventHandler);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps each of the five buttons found and passes it the shared invoked handler; any click
        /// on them hides the button. Each button is checked on its own, so the ones found are
        /// subscribed even if others are absent.
        /// </summary>
        private void SubscribeForContactListButtonInvoke(AutomationElement rootelement)
        {
            if (rootelement == null)
            {
                return;
            }

            // A null result leaves that field null, so a later call can still pick the button up.
            AutomationElement contactButton = this.FindChildElmentByAutomationID("idRadioButton0", rootelement);
            if (contactButton != null)
            {
                if (this.contactButtonItem == null)
                {
                    this.contactButtonItem = new WindowAutomationItem(contactButton, "idRadioButton0");
                    this.contactButtonItem.AutomationItemAddInvokedEventHandler(this.UIAeventHandler);
                }
            }

            AutomationElement statusButton = this.FindChildElmentByAutomationID("idRadioButton1", rootelement);
            if (statusButton != null)
            {
                if (this.statusButtonItem == null)
                {
                    this.statusButtonItem = new WindowAutomationItem(statusButton, "idRadioButton1");
                    this.statusButtonItem.AutomationItemAddInvokedEventHandler(this.UIAeventHandler);
                }
            }

            AutomationElement relationshipButton = this.FindChildElmentByAutomationID("idRadioButton2", rootelement);
            if (relationshipButton != null)
            {
                if (this.relationshipButtonItem == null)
                {
                    this.relationshipButtonItem = new WindowAutomationItem(relationshipButton, "idRadioButton2");
                    this.relationshipButtonItem.AutomationItemAddInvokedEventHandler(this.UIAeventHandler);
                }
            }

            AutomationElement LeftButton = this.FindChildElmentByAutomationID("idDisplayOptionsLeftButton", rootelement);
            if (LeftButton != null)
            {
                if (this.displayOptionLeftButtonItem == null)
                {
                    this.displayOptionLeftButtonItem = new WindowAutomationItem(LeftButton, "idDisplayOptionsLeftButton");
                    this.displayOptionLeftButtonItem.AutomationItemAddInvokedEventHandler(this.UIAeventHandler);
                }
            }

            AutomationElement rightButton = this.FindChildElmentByAutomationID("idDisplayOptionsRightButton", rootelement);
            if (rightButton != null)
            {
                if (this.displayOptionRightButtonItem == null)
                {
                    this.displayOptionRightButtonItem = new WindowAutomationItem(rightButton, "idDisplayOptionsRightButton");
                    this.displayOptionRightButtonItem.AutomationItemAddInvokedEventHandler(this.UIAeventHandler);
                    // The completion flag depends only on the right display-option button; the
                    // other four may still be null when it is set.
                    this.contactListButtonsSubscribed = true;
                    Logger.UpdateLogFile(LOGTAG + "SubscribeForContactListButtonInvoke.");
                }
            }
        }

        /// <summary>
        /// Handles both invoked events and selection events. An ElementNotAvailableException means
        /// the element went away during the read and is only logged.
        /// </summary>
        private void OnUIAutomationEvent(object src, AutomationEventArgs e)
        {
            try
            {
                AutomationElement element = src as AutomationElement;

                // Every invoked event, from any subscribed button, hides the button first.
                if (e.EventId == InvokePattern.InvokedEvent)
                {
                    this.HidePhoneNumberListButton();
                    // After a shadow-bar click the button subscription is tried again, unless the
                    // right display-option button is already wrapped.
                    if (element.Current.AutomationId == "idShadowBarPanel")
                    {
                        if (!this.contactListButtonsSubscribed)
                        {
                            AutomationElement pane = this.FindNativeMainWindowPane();
                            this.SubscribeForContactListButtonInvoke(pane);
                        }
                    }
                }
                else if (e.EventId == SelectionItemPattern.ElementSelectedEvent)
                {
                    // A contact row became selected. Its HelpText is parsed in
                    // BeginGetSelectedContact to find the contact.
                    if (element.Current.AutomationId == "idContactView")
                    {
                        Logger.Debug(LOGTAG + ".OnUIAutomationEvent: Received contact selected event for contact " + element.Current.HelpText);

                        // Without small-button mode pos is always the contact's own rectangle;
                        // with it, pos is the add or call button's rectangle when one is found.
                        Rect pos = this.GetAddContactOrCallButtonPosition(element);

                        // In small-button mode pos equals the contact rectangle only when no add
                        // or call button is found, and then no lookup is made; otherwise the
                        // lookup always runs.
                        if ((this.enableSmallPhoneButton == false) || (pos != element.Current.BoundingRectangle))
                        {
                            String contactString = element.Current.HelpText;
                            this.HandleSelectedContact(pos, contactString);
                        }
                    }
                    else if (element.Current.AutomationId == "idMlGroupView") 
                    {
                        // Selecting a group row rather than a contact row hides the button.
                        this.HidePhoneNumberListButton();
                    }
                }
            }
            catch (ElementNotAvailableException)
            {
                Logger.Debug(LOGTAG + "OnUIAutomationEvent - element out of bounds");
            }
        }

        /// <summary>
        /// Keeps the two lists and their positions current as the host pane's children change.
        /// Hides the button when a list's contents change, then restarts the debounce timer.
        /// ElementNotAvailableException is swallowed because the element can vanish while its
        /// properties are read.
        /// </summary>
        private void OnStructureChange(object src, StructureChangedEventArgs e)
        {
            try
            {
                AutomationElement element = src as AutomationElement;

                // A child added to the host pane can be either list; only the pane's direct
                // children are checked, and both checks run, since they are independent.
                if ((e.StructureChangeType == StructureChangeType.ChildAdded)
                    && (element.Current.ClassName == "NativeHWNDHost"))
                {
                    // conList is overwritten even with null, so a list that is no longer a direct
                    // child of the host stops being checked.
                    this.conList = this.FindContactList(element, TreeScope.Children);
                    if (this.conList != null)
                    {
                        // Here the position comes from the host pane, not from the list itself.
                        this.contactListPos = element.Current.BoundingRectangle;
                        if (this.contactListSubscribed == false)
                        {
                            this.SubscribeForContactListEvents();
                        }
                    }
                    // Same as for the contact list; a missing search list clears searchList, so
                    // the timer stops handling it.
                    this.searchList = this.FindSearchResultList(element, TreeScope.Children);
                    if (this.searchList != null)
                    {
                        this.contactListPos = element.Current.BoundingRectangle;
                        // Tells the next timer tick that this is a switch into the search list, so
                        // it places the button without hiding it first.
                        this.switchingToSearchList = true;
                        if (this.searchResultSubscribed == false)
                        {
                            this.SubscribeForSearchResultListEvents();
                        }
                    }
                }
                else if ((element.Current.AutomationId == "idVirtualList")
                    || (element.Current.AutomationId == "idSearchResults"))
                {
                    // Reordering alone leaves the button as it is; any other change inside a list
                    // hides it.
                    if (e.StructureChangeType != StructureChangeType.ChildrenReordered)
                    {
                        if (this.optionPane != null)
                        {
                            this.HidePhoneNumberListButton();
                        }
                    }
                }

                // A change reported by a list itself records that list's rectangle as the position
                // sent with the next show request.
                if ((element.Current.AutomationId == "idVirtualList")
                    || (element.Current.AutomationId == "idSearchResults"))
                {
                    this.contactListPos = element.Current.BoundingRectangle;
                }
                else
                {
                    // A child removed from the host pane hides the button, but only if no hide has
                    // been sent since the last contact lookup started.
                    if (e.StructureChangeType == StructureChangeType.ChildRemoved)
                    {
                        if (element.Current.ClassName == "NativeHWNDHost")
                        {
                            if (this.optionPane != null)
                            {
                                if (!this.sentHidePhoneNumberListButton)
                                {
                                    this.HidePhoneNumberListButton();
                                }
                            }
                        }
                    }
                }

                // Stopping and starting again resets the 250 ms countdown. For example, changes at
                // 0, 100 and 200 ms lead to one update near 450 ms.
                try
                {
                    if (this.UpdateCallButtonPositionTimer.Enabled)
                    {
                        this.UpdateCallButtonPositionTimer.Stop();
                    }
                    this.UpdateCallButtonPositionTimer.Start();
                }
                catch (System.NullReferenceException)
                {
                    // UnsubscribeUIAutomation sets the timer field to null; events still arriving
                    // after that land here and are ignored.
                    Logger.Debug(LOGTAG + "MSI-3483 case happened: Automation.RemoveStructureChangedEventHandler failed, \r\n                    thus just ignore these events until old LyncNativeWindowMonitor eventually gets consumed by Garbage Collector");
                    return;
                }
            }
            catch (ElementNotAvailableException)
            {
            }
        }

        /// <summary>
        /// Queries the live automation tree on every read, so the result reflects the current
        /// keyboard focus.
        /// </summary>
        public Boolean IsAnyContactSelected
        {
            get
            {
                return this.CheckSelectedContact();
            }
        }

        /// <summary>
        /// A contact counts as selected when a contact row inside an on-screen list has keyboard
        /// focus. Both lists are checked, and either one is enough.
        /// </summary>
        private bool CheckSelectedContact()
        {
            bool result = false;
            AutomationElement selectedContact;
            // An off-screen list is skipped even if a row in it still holds focus.
            if (conList != null)
            {
                if (!conList.Current.IsOffscreen)
                {
                    selectedContact = this.FindSelectedContact(conList, TreeScope.Subtree);
                    if (selectedContact != null)
                    {
                        result = true;
                    }
                }
            }
            // Check search list
            if (searchList != null)
            {
                // Same test for the search list; result stays true if the contact list already
                // matched.
                if (!searchList.Current.IsOffscreen)
                {
                    selectedContact = this.FindSelectedContact(searchList, TreeScope.Subtree);
                    if (selectedContact != null)
                    {
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Matches a contact row that has keyboard focus. With Subtree scope, the list element
        /// itself is tested too but has a different AutomationId.
        /// </summary>
        private AutomationElement FindSelectedContact(AutomationElement element, TreeScope scope)
        {
            AndCondition condition = new AndCondition(
                new PropertyCondition(AutomationElement.AutomationIdProperty, "idContactView"),
                new PropertyCondition(AutomationElement.HasKeyboardFocusProperty, true));

            return FindChildElement(condition, element, scope);
        }

        /// <summary>
        /// Automation and timer callbacks do not run on the UI thread, so the pane call is queued
        /// on the application dispatcher at Send, the highest priority. The flag is set right away,
        /// before the queued call runs.
        /// </summary>
        private void HidePhoneNumberListButton()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.optionPane.HidePhoneNumberListButton();
            }), DispatcherPriority.Send);
            this.sentHidePhoneNumberListButton = true;
        }

        /// <summary>
        /// Falls back to the contact row's own rectangle, which is the only result when
        /// small-button mode is off. In that mode the add button, found in the raw view, wins over
        /// a call button found among the control-view children.
        /// </summary>
        private Rect GetAddContactOrCallButtonPosition(AutomationElement selectedContact)
        {
            Rect pos = selectedContact.Current.BoundingRectangle;

            if (this.enableSmallPhoneButton == true)
            {
                // The raw view is used because it can contain children that a control-view search
                // does not return.
                AutomationElement addButton = FindRawViewChildElement(selectedContact, AutomationElement.AutomationIdProperty, "idAdd2Contacts");

                if (addButton != null)
                {
                    pos = addButton.Current.BoundingRectangle;
                }
                else // check for a call button
                {
                    // A call button is recognised by either its AutomationId or its class name;
                    // the first direct child matching either one is used.
                    OrCondition condition = new OrCondition(
                        new PropertyCondition(AutomationElement.AutomationIdProperty, "idPhoneIconAndLabel"),
                        new PropertyCondition(AutomationElement.ClassNameProperty, "ContactClick2Call"));

                    AutomationElement callButton = FindChildElement(condition, selectedContact, TreeScope.Children);
                    if (callButton != null)
                    {
                        pos = callButton.Current.BoundingRectangle;
                    }
                }
            }
            return pos;
        }

        /// <summary>
        /// Walks only the first level of children in the raw view and returns the first whose
        /// property equals the value, or null. The cast assumes the property returns a string, as
        /// AutomationId does.
        /// </summary>
        private AutomationElement FindRawViewChildElement(AutomationElement automationElement, AutomationProperty property, string propertyValue)
        {
            TreeWalker walker = TreeWalker.RawViewWalker;
            AutomationElement elementNode = walker.GetFirstChild(automationElement);
            while (elementNode != null)
            {
                if (((string)elementNode.GetCurrentPropertyValue(property)).Equals(propertyValue))
                {
                    return elementNode;
                }
                elementNode = walker.GetNextSibling(elementNode);
            }
            return null;
        }

        /// <summary>
        /// Records pos before the lookup starts so that ContactorGroupCallback can tell whether its
        /// result is still for the current selection. Parse or lookup errors are logged with the
        /// contact string and stack trace.
        /// </summary>
        private void HandleSelectedContact(Rect pos, String contactString)
        {
            try
            {
                this.selectedContactPos = pos;
                this.BeginGetSelectedContact(pos, contactString);
                // Once a lookup has started, the next removal of a host child may send a hide
                // again.
                this.sentHidePhoneNumberListButton = false;
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + ".HandleSelectedContact failed for contact " + contactString + ". Log the exception " + e.StackTrace);
            }
        }

        /// <summary>
        /// HelpText lines are separated by newlines. A second line containing '@' is used as a URI;
        /// otherwise a first line with any letter is used as a display name; otherwise the first
        /// line is used as a URI. Each path hands pos to the manager as the async state.
        /// </summary>
        private void BeginGetSelectedContact(Rect pos, String contactString)
        {
            String[] ss = {""};
            object id = null;
            char[] delimiterChars = { '\n' };
            ss = contactString.Split(delimiterChars);
            if ((ss.Length > 1) && ss[1].Contains('@'))
            {
                id = AddinURI.Create(ss[1]);
                this.myContactManager.BeginGetContact(id, "Uri", new AsyncCallback(this.ContactorGroupCallback), pos);
            }
            else if (Regex.IsMatch(ss[0], "[a-zA-Z]"))
            {
                // Example: "Ann Lee (Away)" has "(" at index 8, and Substring(0, 7) gives "Ann
                // Lee". The character just before the bracket is dropped as well, so the name
                // loses its trailing space.
                int a = ss[0].IndexOf("(");
                String temp = ss[0];
                if (a > 0)
                {
                    temp = temp.Substring(0, a - 1);
                    id = temp;
                }
                // When there is no "(" or it is the first character, the whole first line is used
                // as the display name.
                this.myContactManager.BeginGetContact(temp, "DisplayName", new AsyncCallback(this.ContactorGroupCallback), pos);
            }
            else
            {
                // Reached when the first line has no letters at all, for example only digits and
                // symbols; that line is used as the URI.
                if (ss.Any())
                {
                    id = AddinURI.Create(ss[0]);
                    this.myContactManager.BeginGetContact(id, "Uri", new AsyncCallback(this.ContactorGroupCallback), pos);
                }
            }
        }

        private void ContactorGroupCallback(IAsyncResult ar)
        {
            // The cast holds only if the contact manager starts the lookup through a delegate's
            // BeginInvoke; EndInvoke rethrows any exception from the lookup here, on the callback
            // thread, so it is caught and logged and the result is dropped.
            IContact con = null;
            try
            {
                AsyncGetContact d = (AsyncGetContact)(((System.Runtime.Remoting.Messaging.AsyncResult)ar).AsyncDelegate);
                con = d.EndInvoke(ar);
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "ContactorGroupCallback exception ", e);
                return;
            }
            // The position passed to BeginGetContact comes back as the async state.
            Rect pos = (Rect)ar.AsyncState;

            // A lookup whose position no longer equals the latest selected position is stale,
            // because another contact was selected since, and its result is not shown.
            if (pos.Equals(this.selectedContactPos))
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.optionPane.ShowPhoneNumberListButton(pos, this.contactListPos, con);
                }), DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// Any property change on the tracked scroll bar hides the button, whatever the property
        /// and its value.
        /// </summary>
        private void OnPropertyChange(object src, AutomationPropertyChangedEventArgs e)
        {
            this.HidePhoneNumberListButton();
        }

        /// <summary>
        /// Detaches everything and forgets all elements. The handler delegates and the timer are
        /// cleared as well, so after this call the instance no longer moves the button.
        /// </summary>
        public void UnsubscribeUIAutomation()
        {
            try
            {
                // Handlers are removed first, while the wrappers that hold them are still
                // referenced; clearing the fields first would leave them attached.
                this.RemoveAllAutomationEventHandlers();

                this.StructureHandler = null;
                this.UIAeventHandler = null;
                this.PropertyChangedEventHandler = null;

                // The flags are reset together with the wrappers, so the null checks and the flags
                // agree again.
                this.searchResultSubscribed = false;
                this.contactListSubscribed = false;
                this.contactListButtonsSubscribed = false;

                this.hostItem = null;
                this.contactListItem = null;
                this.searchResultListItem = null;
                this.scrollbarItem = null;
                this.showOptionButtonItem = null;
                this.contactButtonItem = null;
                this.statusButtonItem = null;
                this.displayOptionLeftButtonItem = null;
                this.relationshipButtonItem = null;
                this.displayOptionRightButtonItem = null;

                this.conList = null;
                this.searchList = null;

                // A structure event that still arrives after this reaches the
                // NullReferenceException catch in OnStructureChange.
                this.UpdateCallButtonPositionTimer = null;
                Logger.UpdateLogFile(LOGTAG + "UnsubscribeUIAutomation.");
            }
            catch(OutOfMemoryException)
            {
                throw;
            }
            catch(Exception e)
            {
                Logger.Debug(LOGTAG + "UnsubscribeUIAutomation Exception ", e);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread 250 ms after the last structure change. It finds the
        /// focused contact in each known list again and restarts the lookup, so the button follows
        /// the contact after the layout changes.
        /// </summary>
        private void UpdateCallButtonPosition(Object src, ElapsedEventArgs e)
        {
            try
            {
                // With neither list known, a fresh search of the whole window looks for the
                // contact list; the search list is not searched here.
                if (this.conList == null && this.searchList == null)
                {
                    this.conList = this.FindContactList(this.mocWinElement, TreeScope.Descendants);
                }

                // Both lists are handled when both are known; the later show request then wins,
                // because ContactorGroupCallback compares against the latest selected position.
                if (this.conList != null)
                {
                    this.GetSelectedContact(this.conList);
                }

                if (this.searchList != null)
                {
                    // The button is hidden before the search list is handled, except right after a
                    // switch into it; the flag is cleared so the exception covers only one tick.
                    if (!this.switchingToSearchList)
                    {
                        this.HidePhoneNumberListButton();
                    }
                    this.GetSelectedContact(this.searchList);
                    this.switchingToSearchList = false;
                }
            }
            catch(OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug(LOGTAG + ".UpdateCallButtonPosition failed. Log the exception " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same path as a selection event, except that the contact is found by keyboard focus
        /// rather than taken from the event; when no row has focus, nothing happens.
        /// </summary>
        private void GetSelectedContact(AutomationElement list)
        {
            AutomationElement selectedContact = this.FindSelectedContact(list, TreeScope.Subtree);

            if (selectedContact != null)
            {
                Rect pos = this.GetAddContactOrCallButtonPosition(selectedContact);

                // The same small-button test as in OnUIAutomationEvent: with no add or call button
                // found, no lookup is started.
                if ((this.enableSmallPhoneButton == false) || (pos != selectedContact.Current.BoundingRectangle))
                {
                    String contactString = selectedContact.Current.HelpText;
                    this.HandleSelectedContact(pos, contactString);
                }
            }
        }

        /// <summary>
        /// Removes the automation handlers
        /// </summary>
        private void RemoveAllAutomationEventHandlers()
        {
            // Each wrapper is checked for null because it is only created when its element was
            // found.
            if (null != this.scrollbarItem)
            {
                this.scrollbarItem.RemoveAutomationHandlers();
            }
            if (null != this.showOptionButtonItem)
            {
                this.showOptionButtonItem.RemoveAutomationHandlers();
            }
            if (null != this.statusButtonItem)
            {
                this.statusButtonItem.RemoveAutomationHandlers();
            }
            if (null != this.contactButtonItem)
            {
                this.contactButtonItem.RemoveAutomationHandlers();
            }
            if (null != this.displayOptionLeftButtonItem)
            {
                this.displayOptionLeftButtonItem.RemoveAutomationHandlers();
            }
            if (null != this.relationshipButtonItem)
            {
                this.relationshipButtonItem.RemoveAutomationHandlers();
            }
            if (null != this.displayOptionRightButtonItem)
            {
                this.displayOptionRightButtonItem.RemoveAutomationHandlers();
            }
            if (null != this.hostItem)
            {
                this.hostItem.RemoveAutomationHandlers();
            }
            if (null != this.searchResultListItem)
            {
                this.searchResultListItem.RemoveAutomationHandlers();
            }
            if (null != this.contactListItem)
            {
                this.contactListItem.RemoveAutomationHandlers();
            }
            if (null != UpdateCallButtonPositionTimer)
            {
                // A new delegate for the same instance and method compares equal to the one added
                // in the constructor, so this removes it.
                this.UpdateCallButtonPositionTimer.Elapsed -= new ElapsedEventHandler(UpdateCallButtonPosition);
            }
        }
    }
}
